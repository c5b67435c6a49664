using System.Windows.Controls;

namespace DCRegen.Views.SubViews.SteadyState
{
    /// <summary>
    /// Interaction logic for DefaultMode.xaml
    /// </summary>
    public partial class DefaultMode : UserControl
    {
        /// <summary>
        /// No logic lives here; the view only loads its XAML.
        /// </summary>
        public DefaultMode()
        {
            InitializeComponent();
        }
    }
}
