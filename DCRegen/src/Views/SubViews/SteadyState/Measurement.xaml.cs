/*
 * Code-behind for the Measurement view, which only loads its XAML-defined component when
 * constructed.
 */
using DCRegen.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace DCRegen.Views.SubViews.SteadyState
{
    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement : UserControl
    {
        public Measurement()
        {
            InitializeComponent();
        }
    }
}
