using DCRegen.ViewModel;

namespace DCRegen.Models
{
    /// <summary>
    /// The one place the running program keeps its main view model, set by App at start before
    /// any window or device view exists.
    /// </summary>
    public class ApplicationContext
    {
        public static ApplicationContext Instance { get; } = new ApplicationContext();

        public MainViewViewModel MainViewViewModel { get; set; }
    }
}
