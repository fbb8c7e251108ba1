/*
 * Drives the shell the way its navigation does. Each test activates the shell, opens the initial
 * backup screen, points Settings.Default.AgentInstallDirectory at a test directory and reads back
 * the active JobViewModel. One test checks that the vault details and job names come from that
 * directory and are cleared when it changes to an empty one. The other checks that choosing a job
 * or its upload resets BackupCompleted, and that the step-three title drops "(optional)" once
 * upload is chosen.
 */
namespace welviBex.Backup.InitialBackup.Tests
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Caliburn.Micro;
    using Properties;
    using ViewModels;
    using Xunit;

    public class ShellViewModelTests
    {
        private static async Task<JobViewModel> OpenInitialBackup(string agentDirectory)
        {
            var shellViewModel = new ShellViewModel();
            await ((IActivate)shellViewModel).ActivateAsync();
            await shellViewModel.InitialBackupToolNaviGate();
            // The directory is set only after navigation, so the screen must pick up a change of
            // the setting while it is active.
            Settings.Default.AgentInstallDirectory = agentDirectory;
            // The activation's background reload ends shortly after.
            Thread.Sleep(1000);
            return (JobViewModel)shellViewModel.ActiveItem;
        }

        [Fact]
        public async Task LoadsServerAndJobsOfTheAgentDirectory()
        {
            var jobViewModel = await OpenInitialBackup(AgentDirectory.Create());

            Assert.True(jobViewModel.IsActive);
            Assert.Equal("Vault1", jobViewModel.Server.VaultName);
            Assert.Equal("Account1", jobViewModel.Server.Account);
            Assert.Equal("Computer1", jobViewModel.Server.ComputerName);
            Assert.Equal("localhost", jobViewModel.Server.NetAddress);
            // Sorted because the file listing's order is not fixed; Global.vvc is not a job.
            Assert.Equal(new[] { "Job1", "Job2" }, jobViewModel.Jobs.Select(j => j.Name).OrderBy(n => n));

            // The asserts follow with no wait, so the change itself must clear Server and Jobs.
            Settings.Default.AgentInstallDirectory = AgentDirectory.CreateEmpty();

            Assert.Null(jobViewModel.Server);
            Assert.Empty(jobViewModel.Jobs);
        }

        [Fact]
        public async Task JobChoicesClearBackupCompletedAndTitleStepThree()
        {
            var jobViewModel = await OpenInitialBackup(AgentDirectory.Create());
            var job = jobViewModel.Jobs.First();

            jobViewModel.BackupCompleted = true;
            job.IsChecked = true;
            Assert.False(jobViewModel.BackupCompleted);

            Assert.Equal("3. FTP-Zugangsdaten eingeben (optional)", jobViewModel.StepThreeTitleText);
            jobViewModel.BackupCompleted = true;
            job.IsFtpUploadChecked = true;
            Assert.False(jobViewModel.BackupCompleted);
            Assert.Equal("3. FTP-Zugangsdaten eingeben", jobViewModel.StepThreeTitleText);
        }
    }
}
