using System.Windows;
using Caliburn.Micro;
using welviBex.Backup.InitialBackup.ViewModels;
using welviBex.Backup.InitialBackup.Views;

namespace welviBex.Backup.InitialBackup
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shows the shell in the main window and activates its view model, so that the
        /// conductor activates the screens it shows.
        /// </summary>
        private async void ApplicationStartup(object sender, StartupEventArgs e)
        {
            var shellViewModel = new ShellViewModel();
            new Window
            {
                Title = "Initial Backup",
                Width = 1000,
                Height = 650,
                Content = new ShellView { DataContext = shellViewModel },
            }.Show();
            await ((IActivate)shellViewModel).ActivateAsync();
        }
    }
}
