/*
 * Shows fault details for the selected device in a window whose DataContext must be a
 * SteadyStateViewModel, since every handler casts it to that type. Choosing the "Debug Fault
 * Status" tab tells the view model through OnFaultTabChanged. Each fault grid selects its first
 * row when its data loads, and the SelectionChanged handlers copy the selected item's name, hex
 * value, explanation and actions into text blocks. For some fault names, the explanation is
 * replaced by a list built from the device's regulation or module over-temperature fault
 * collections.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DCRegen.Models;
using DCRegen.ViewModel;
using Telerik.Windows.Controls.GridView;

namespace DCRegen.Views.SubViews.SteadyState
{
    public partial class FaultWindow : Window
    {
        public FaultWindow()
        {
            this.InitializeComponent();
        }

        private void RadTabControl_SelectionChanged(object sender, Telerik.Windows.Controls.RadSelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so it can arrive from nested selectors; the
            // OriginalSource check acts only on the tab control named "Fault". The header
            // comparison ignores case.
            if ((e as RoutedEventArgs).OriginalSource is Telerik.Windows.Controls.RadTabControl tabControlSource && tabControlSource.Name.Equals("Fault")
                && (sender as Telerik.Windows.Controls.RadTabControl).SelectedItem is Telerik.Windows.Controls.RadTabItem selTabItem
                && selTabItem.Header.ToString().ToLowerInvariant().Equals("Debug Fault Status".ToLowerInvariant()))
            {
                (DataContext as SteadyStateViewModel).OnFaultTabChanged();
            }
        }


        private void RadGridView_DataLoaded(object sender, EventArgs e)
        {
            if (sender is Telerik.Windows.Controls.RadGridView gridView)
            {
                if (gridView.Items.Count > 0)
                {
                    // Selecting the first row here means the details panel can show a fault
                    // without a click. An empty grid is left with no selection.
                    gridView.SelectedItem = gridView.Items[0];
                }
            }
        }

        private void Module1GridView_DataLoaded(object sender, EventArgs e)
        {
            if (sender is Telerik.Windows.Controls.RadGridView gridView)
            {
                if (gridView.Items.Count > 0)
                {
                    gridView.SelectedItem = gridView.Items[0];
                }
            }

        }



        /// <summary>
        /// Fills the general fault detail panel from the selected FaultItem; any other kind of
        /// selected item, or no selection, leaves the text blocks as they were.
        /// </summary>
        private void RadGridView_SelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            var viewModel = (SteadyStateViewModel)DataContext;

            if ((sender as Telerik.Windows.Controls.RadGridView).SelectedItem is FaultItem selectedFaultItem)
            {
                var faultname = selectedFaultItem.Name;
                var hex = selectedFaultItem.HexValue;
                var explanation = selectedFaultItem.Explanation;
                // Actions holds literal backslash-n pairs, and these become real line breaks so
                // the text block shows one action per line.
                var action = selectedFaultItem.Actions.Replace("\\n", "\n");

                // Name matches are exact and case-sensitive, so a differently spelled name keeps
                // the item's own explanation.
                if (selectedFaultItem.Name == "Foldback Fault")
                {
                    string message = "";

                    // With no regulation faults, the foldback item keeps its own explanation.
                    if (viewModel.SelectedDevice.Module.DeviceFault.Regulation_Faults.Count() > 0)
                    {
                        foreach (FaultItem item in viewModel.SelectedDevice.Module.DeviceFault.Regulation_Faults)
                        {
                            // The first entry stands alone and later ones get " , " and a newline
                            // in front, so entries A and B give "A : a , " then "B : b" on the
                            // next line.
                            if (string.IsNullOrEmpty(message))
                                message = item.Name + " : " + item.Explanation;
                            else
                                message = message + " , " + Environment.NewLine + item.Name + " : " + item.Explanation;

                        }
                        explanation = message;
                    }
                }

                if (selectedFaultItem.Name == "Module 1 Over temperature fault")
                {
                    string module_message = "";
                    // There is no count check here, so an empty collection sets the explanation to
                    // an empty string.
                    foreach (ModuleFaultNewItem item in viewModel.SelectedDevice.Module.DeviceFault.Module_OTP_Faults_1)
                    {
                        if (string.IsNullOrEmpty(module_message))
                            module_message = item.Name;
                        else
                            module_message = module_message + " , " + Environment.NewLine + item.Name;

                    }
                    explanation = module_message;
                }

                if (selectedFaultItem.Name == "Module 2 Over temperature fault")
                {
                    string module_message = "";
                    foreach (ModuleFaultNewItem item in viewModel.SelectedDevice.Module.DeviceFault.Module_OTP_Faults_2)
                    {
                        if (string.IsNullOrEmpty(module_message))
                            module_message = item.Name;
                        else
                            module_message = module_message + " , " + Environment.NewLine + item.Name;

                    }
                    explanation = module_message;
                }
                if (selectedFaultItem.Name == "Module 3 Over temperature fault")
                {
                    string module_message = "";
                    foreach (ModuleFaultNewItem item in viewModel.SelectedDevice.Module.DeviceFault.Module_OTP_Faults_3)
                    {
                        if (string.IsNullOrEmpty(module_message))
                            module_message = item.Name;
                        else
                            module_message = module_message + " , " + Environment.NewLine + item.Name;

                    }
                    explanation = module_message;
                }
                // Name "X" with hex "1F" shows as "X ( 1F ) ".
                FaultNameTextBlock.Text = faultname + " ( " + hex + " ) ";
                ExplanationTextBlock.Text = explanation;
                ActionTextBlock.Text = action;
            }
        }

        /// <summary>
        /// Fills the separate module fault panel from the selected ModuleFaultNewItem, putting the
        /// module name in front of the fault name.
        /// </summary>
        private void ModuleFaultsGridView_SelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            _ = (SteadyStateViewModel)DataContext;

            if ((sender as Telerik.Windows.Controls.RadGridView).SelectedItem is ModuleFaultNewItem selectedModuleItem)
            {
                var module = selectedModuleItem.Module;
                var faultname = selectedModuleItem.Name;
                var hex = selectedModuleItem.HexValue;
                var explanation = selectedModuleItem.Explanation;
                var action = selectedModuleItem.Actions.Replace("\\n", "\n");

                // Module "M1", fault "X" and hex "1F" give "M1 : X ( 1F ) ".
                Module_FaultNameTextBlock.Text = module + " : " + faultname + " ( " + hex + " ) ";
                Module_ExplanationTextBlock.Text = explanation; 
                Module_ActionTextBlock.Text = action;
            }
        }


    }
}
