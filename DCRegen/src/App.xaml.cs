using System.Windows;
using DCRegen.Models;
using DCRegen.ViewModel;

namespace DCRegen
{
    /// <summary>
    /// The program's start: the main view model is created and made known through
    /// ApplicationContext before the main window, and so before any device view, exists.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            MainViewViewModel mainViewViewModel = new MainViewViewModel();
            ApplicationContext.Instance.MainViewViewModel = mainViewViewModel;

            MainWindow mainWindow = new MainWindow();
            mainWindow.DataContext = mainViewViewModel;
            this.MainWindow = mainWindow;
            mainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Every device is disconnected before the program ends.
            ApplicationContext.Instance.MainViewViewModel?.OnAllDeviceClose();
            base.OnExit(e);
        }
    }
}
