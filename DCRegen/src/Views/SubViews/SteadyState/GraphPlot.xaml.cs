/*
 * Drives one graph panel whose DataContext is a GraphPlotViewModel built from the device list and
 * this control. Checking or unchecking a parameter rebuilds two lists from the view model's
 * UIGraphParams: AxisParameters in the view model and newParameters on this control. At most four
 * parameters can be checked. Each parameter's slot (PlotNo) comes from its list position and gets
 * a fixed colour. Axis check boxes switch slots 1 to 3 between the shared axis and their own Y
 * axis. Colour pickers set series strokes for the slot given by their TabIndex.
 */
using DCRegen.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using DCRegen.Models;

namespace DCRegen.Views.SubViews.SteadyState
{
    /// <summary>
    /// Interaction logic for GraphPlot.xaml
    /// </summary>
    public partial class GraphPlot : UserControl
    {
        /// <summary>
        /// Set once in the constructor and read by every handler, so no handler works before
        /// construction ends.
        /// </summary>
        public GraphPlotViewModel ViewModel = null;
        /// <summary>
        /// Separate list for the CheckedParameters grid, which binds to this control rather than
        /// the view model. It is rebuilt in CheckBox_Checked and CheckBox_Unchecked.
        /// </summary>
        public ObservableCollection<AxisParams> newParameters { get; set; }

        public GraphPlot(ObservableCollection<DCRegenDevice> Device, int graphNo)
        {
            InitializeComponent();
            // The view model is given this control as well as the devices.
            this.DataContext = ViewModel = new GraphPlotViewModel(Device, this);
            // The graph number is also stored as this control's TabIndex.
            this.TabIndex = graphNo;
            ViewModel.GraphNo = graphNo;
            this.newParameters = new ObservableCollection<AxisParams>();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var selItems = ViewModel.UIGraphParams;
            // Up to four checked parameters are accepted. With more, an alert is shown and the
            // sender is unchecked, which raises its Unchecked event.
            if (selItems.Where(x => x.IsChecked).Count() <= 4)
            {
                // Both lists are rebuilt from scratch. Their order follows UIGraphParams, not the
                // order in which boxes were checked.
                ViewModel.AxisParameters.Clear();
                this.newParameters.Clear();
                foreach (SCPIParams item in selItems)
                {
                    if (item.IsChecked)
                    {
                        ViewModel.AxisParameters.Add(new AxisParams { CommandName = item.CommandName, DeviceNo=item.DeviceNo  });
                        this.newParameters.Add(new AxisParams { CommandName = item.CommandName, DeviceNo = item.DeviceNo, IsChecked = item.IsChecked });
                    }
                }
                // PlotNo is the item's position in AxisParameters. If UIGraphParams entries 2 and
                // 5 are checked, they get slots 0 and 1, coloured orange and light sky blue.
                foreach (AxisParams item1 in ViewModel.AxisParameters)
                {
                    var index = ViewModel.AxisParameters.IndexOf(item1);
                    item1.PlotNo = index;
                    if (item1.PlotNo == 0)
                    { 
                        item1.ColorPicker = Colors.Orange;
                    }
                   else if (item1.PlotNo == 1)
                    {
                       item1.ColorPicker = Colors.LightSkyBlue;
                    }
                    else if (item1.PlotNo == 2)
                    {
                       item1.ColorPicker = Colors.Yellow;
                    }
                    else if (item1.PlotNo == 3)
                    {
                        item1.ColorPicker = Colors.Green;
                    }
                }
            }
            else
            {
                Telerik.Windows.Controls.RadWindow.Alert(new DialogParameters { Content = "User cannot select more than 4 parameters" });
                (sender as CheckBox).IsChecked = false;
            }

        }

        /// <summary>
        /// Rebuilds both lists and slot colours the same way as CheckBox_Checked, without the limit
        /// check, since unchecking only lowers the count.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var selItems = ViewModel.UIGraphParams;
            ViewModel.AxisParameters.Clear();
            this.newParameters.Clear();
            foreach (SCPIParams item in selItems)
            {
                int index = selItems.IndexOf(item);
                if (item.IsChecked)
                {
                    ViewModel.AxisParameters.Add(new AxisParams { CommandName = item.CommandName, DeviceNo = item.DeviceNo  });
                    this.newParameters.Add(new AxisParams { CommandName = item.CommandName, DeviceNo = item.DeviceNo, IsChecked = item.IsChecked });
                }
            }
            foreach (AxisParams item1 in ViewModel.AxisParameters)
            {
                var index = ViewModel.AxisParameters.IndexOf(item1);
                item1.PlotNo = index;
                if (item1.PlotNo == 0)
                {
                    item1.ColorPicker = Colors.Orange;
                }
                else if (item1.PlotNo == 1)
                {
                    item1.ColorPicker = Colors.LightSkyBlue;
                }
                else if (item1.PlotNo == 2)
                {
                    item1.ColorPicker = Colors.Yellow;
                }
                else if (item1.PlotNo == 3)
                {
                    item1.ColorPicker = Colors.Green;
                }
            }
           
        }

        /// <summary>
        /// Rescans every axis parameter, not just the sender's row. Each checked item in slot 1, 2
        /// or 3 gets its own visible Y axis, its line series is hidden and skipped, and its legend
        /// title is set to "NA". Slot 0 has no case, so the first parameter always stays on the
        /// main axis.
        /// </summary>
        private void AxisCheckBox_Checked(object sender, RoutedEventArgs e)
        {
           
            foreach (AxisParams item in ViewModel.AxisParameters)
            {
                var index = ViewModel.AxisParameters.IndexOf(item);
                item.PlotNo = index;
                if (item.IsChecked)
                {
                    if (item.PlotNo == 1)
                    {
                        ViewModel.SkipLineSeries = true;
                        ViewModel.YAxis2_IsVisible = true;
                        ViewModel.LineSeries2_IsVisible = false;
                        ViewModel.LegendTitle2 = "NA";
                    }
                    else if (item.PlotNo == 2)
                    {
                        ViewModel.SkipLineSeries3 = true;
                        ViewModel.YAxis3_IsVisible = true;
                        ViewModel.LineSeries3_IsVisible = false;
                        ViewModel.LegendTitle3 = "NA";
                    }
                    else if (item.PlotNo == 3)
                    {
                        ViewModel.SkipLineSeries4 = true;
                        ViewModel.YAxis4_IsVisible = true;
                        ViewModel.LineSeries4_IsVisible = false;
                        ViewModel.LegendTitle4 = "NA";
                    }
                }
            }
        }

        /// <summary>
        /// Undoes AxisCheckBox_Checked for every unchecked item in slots 1 to 3. The legend titles
        /// set to "NA" there are not changed here.
        /// </summary>
        private void AxisCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (AxisParams item in ViewModel.AxisParameters)
            {
                var index = ViewModel.AxisParameters.IndexOf(item);
                item.PlotNo = index;
                if (!item.IsChecked)
                {
                    if (item.PlotNo == 1)
                    {
                        ViewModel.SkipLineSeries = false;
                        ViewModel.YAxis2_IsVisible = false;
                        ViewModel.LineSeries2_IsVisible = true;
                    }
                    else if (item.PlotNo == 2)
                    {
                        ViewModel.SkipLineSeries3 = false;
                        ViewModel.YAxis3_IsVisible = false;
                        ViewModel.LineSeries3_IsVisible = true;
                    }
                    else if (item.PlotNo == 3)
                    {
                        ViewModel.SkipLineSeries4 = false;
                        ViewModel.YAxis4_IsVisible = false;
                        ViewModel.LineSeries4_IsVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// The picker's TabIndex gives the slot. Slot 0 colours only Axis1Series, while slots 1 to
        /// 3 colour both the line series and the matching separate Y-axis series, so both views of
        /// a parameter match.
        /// </summary>
        private void ColorPicker_SelectedColorChanged(object sender, EventArgs e)
        {
            string[] param = new string[] { };
            System.Windows.Media.Color Color = (sender as RadColorPicker).SelectedColor;
            var currentTabIndex = (sender as RadColorPicker).TabIndex;
            SolidColorBrush solidColorBrush = new SolidColorBrush(Color);


            // A picker with TabIndex 2 recolours Axis3Series and YAxis3Series. Indexes outside 0
            // to 3 change nothing.
            if (currentTabIndex == 0)
            {
                Axis1Series.Stroke = solidColorBrush;
            }
            else if (currentTabIndex == 1)
            {
                Axis2Series.Stroke = solidColorBrush;
                YAxis2Series.Stroke = solidColorBrush;
            }
            else if (currentTabIndex == 2)
            {
                Axis3Series.Stroke = solidColorBrush;
                YAxis3Series.Stroke = solidColorBrush;
            }
            else if (currentTabIndex == 3)
            {
                Axis4Series.Stroke = solidColorBrush;
                YAxis4Series.Stroke = solidColorBrush;
            }
        }

        /// <summary>
        /// Applies the picked colour to Axis1Series only, whichever picker raised the event.
        /// </summary>
        private void AxisColorPicker_SelectedColorChanged(object sender, EventArgs e)
        {
            var fitler = GraphParametersControl1.Columns[4];
            SolidColorBrush solidColorBrush = new SolidColorBrush(((sender as RadColorPicker).SelectedColor));
            Axis1Series.Stroke = solidColorBrush;
            var name = (sender as RadColorPicker).Name;
        }
    }
}
