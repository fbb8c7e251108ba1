namespace welviBex.Backup.InitialBackup.ViewModels
{
    using System.Threading.Tasks;
    using Caliburn.Micro;
    using MahApps.Metro.Controls.Dialogs;
    using Services;
    using Views;

    /// <summary>
    /// The main window's conductor: each navigation button of ShellView names the action that
    /// shows its screen.
    /// </summary>
    public class ShellViewModel : Conductor<object>
    {
        private readonly JobViewModel jobViewModel = new JobViewModel(new AgentConfigurationService(), new DialogCoordinator());

        /// <summary>
        /// Shows the start page.
        /// </summary>
        public Task HomeNaviGate()
        {
            return this.ActivateItemAsync(new HomeView());
        }

        /// <summary>
        /// Shows the agent installer.
        /// </summary>
        public Task AgentInstallerNaviGate()
        {
            return this.ActivateItemAsync(new AgentInstallerView());
        }

        /// <summary>
        /// Shows the initial backup of the agent's jobs.
        /// </summary>
        public Task InitialBackupToolNaviGate()
        {
            return this.ActivateItemAsync(this.jobViewModel);
        }
    }
}
