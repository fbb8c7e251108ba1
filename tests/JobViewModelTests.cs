/*
 * Checks that a JobViewModel takes its agent directory from the agent's ClientDataDir registry
 * value and later notices changes there. JobAngelegtVisible is "Visible" while the directory holds
 * no job file and turns "Hidden" once one is written. The registry key is created before
 * activation and removed afterwards.
 */
namespace welviBex.Backup.InitialBackup.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Caliburn.Micro;
    using MahApps.Metro.Controls.Dialogs;
    using Microsoft.Win32;
    using Services;
    using ViewModels;
    using Xunit;

    public class JobViewModelTests
    {
        private const string AGENT_KEY = @"SOFTWARE\EVault\InfoStage\Agent";

        /// <summary>
        /// Polls every 100 ms until the condition holds or the seconds run out, and never throws,
        /// so the Assert that follows reports a timeout.
        /// </summary>
        private static void WaitFor(Func<bool> condition, int seconds)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition() && stopwatch.Elapsed.TotalSeconds < seconds)
            {
                Thread.Sleep(100);
            }
        }

        [Fact]
        public async Task NoticeShowsUntilTheAgentHasAJob()
        {
            string clientDataDirectory = AgentDirectory.CreateEmpty();
            // Writing under HKLM's 64-bit view needs administrator rights.
            using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (var agentKey = localKey.CreateSubKey(AGENT_KEY))
                {
                    agentKey.SetValue("ClientDataDir", clientDataDirectory);
                }

                try
                {
                    var jobViewModel = new JobViewModel(new AgentConfigurationService(), new DialogCoordinator());
                    await ((IActivate)jobViewModel).ActivateAsync();

                    // The other tests' view models have no agent key, so they poll on pool threads
                    // too, and the scans here may start some seconds late.
                    WaitFor(() => jobViewModel.JobAngelegtVisible == "Visible", 30);
                    Assert.Equal("Visible", jobViewModel.JobAngelegtVisible);
                    // The view model takes its agent directory from the ClientDataDir value.
                    Assert.Equal(clientDataDirectory, jobViewModel.AgentInstallPfad);

                    File.WriteAllText(Path.Combine(clientDataDirectory, "Job1.vvc"), "Job1");
                    WaitFor(() => jobViewModel.JobAngelegtVisible == "Hidden", 30);
                    Assert.Equal("Hidden", jobViewModel.JobAngelegtVisible);
                }
                finally
                {
                    // Deleting the key even after a failed assert keeps it from reaching the other
                    // tests.
                    localKey.DeleteSubKeyTree(AGENT_KEY);
                }
            }
        }
    }
}
