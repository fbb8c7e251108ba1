/*
 * Runs the service against a temporary agent directory holding Global.vvc, Job1, Job2 and VV.exe,
 * and checks the files that the backups leave.
 */
namespace welviBex.Backup.InitialBackup.Tests
{
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Models;
    using Properties;
    using Services;
    using Xunit;

    public class AgentConfigurationServiceTests
    {
        [Fact]
        public async Task BackupsWriteTheNextSafesets()
        {
            string agentDirectory = AgentDirectory.Create();
            Settings.Default.AgentInstallDirectory = agentDirectory;
            var service = new AgentConfigurationService();
            var server = service.GetServer();
            var job = service.GetAvailableJobs().Single(j => j.Name == "Job1");
            job.BackupPath = Path.Combine(agentDirectory, "Target", service.GetBackupSubdirectory());

            // In the order of JobViewModel.RunBackup: metadata, synch, then the backups.
            await service.RunBackup(server, job, true);
            await service.RunSynch(server, job);
            await service.RunBackup(server, job, false);
            await service.RunBackup(server, job, false);

            string chunks = Path.Combine(job.BackupPath, "Vault1", "Account1", "Computer1", "Job1");
            Assert.Equal(new[] { "00000001.001", "00000002.001" }, Directory.GetFiles(chunks).Select(Path.GetFileName).OrderBy(n => n));
            // Each chunk is a copy of the job's .vvc file, whose text is Job1.
            Assert.Equal("Job1", File.ReadAllText(Path.Combine(chunks, "00000002.001")));
            Assert.Equal(new[] { "00000001.cat", "00000002.cat" }, Directory.GetFiles(Path.Combine(agentDirectory, "Job1")).Select(Path.GetFileName).OrderBy(n => n));
        }
    }
}
