/*
 * Code-behind for the EloadMode panel. Changes in the RegMode and ProgType selectors are not
 * handled here. Instead, each change is sent as an empty message on WeakReferenceMessenger, and
 * recipients read the new selection themselves.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using System.Windows.Controls;

namespace DCRegen.Views.SubViews.SteadyState
{
    /// <summary>
    /// Interaction logic for EloadMode.xaml
    /// </summary>
    public partial class EloadMode : UserControl
    {
        public EloadMode()
        {
            InitializeComponent();
        }

        private void RegMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WeakReferenceMessenger.Default.Send(new UpdateRegModeListBoxMessageItem
            {
            });
        }

        private void ProgType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WeakReferenceMessenger.Default.Send(new UpdateProgrammingTypeListBoxMessageItem
            {
            });
        }
    }
}
