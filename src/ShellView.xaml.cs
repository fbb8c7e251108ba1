/*
 * Code-behind for the shell, whose three navigation buttons each await the matching navigation
 * method of the ShellViewModel in DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using welviBex.Backup.InitialBackup.ViewModels;

namespace welviBex.Backup.InitialBackup.Views
{
    /// <summary>
    /// Interaction logic for ShellView.xaml
    /// </summary>
    public partial class ShellView : UserControl
    {
        public ShellView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// async void is needed for an event handler. Any exception from the awaited navigation is
        /// raised on the UI dispatcher, because no caller can observe it.
        /// </summary>
        private async void HomeNaviGateClick(object sender, RoutedEventArgs e)
        {
            // A DataContext that is not a ShellViewModel makes the cast throw.
            await ((ShellViewModel)this.DataContext).HomeNaviGate();
        }

        private async void AgentInstallerNaviGateClick(object sender, RoutedEventArgs e)
        {
            await ((ShellViewModel)this.DataContext).AgentInstallerNaviGate();
        }

        private async void InitialBackupToolNaviGateClick(object sender, RoutedEventArgs e)
        {
            await ((ShellViewModel)this.DataContext).InitialBackupToolNaviGate();
        }
    }
}
