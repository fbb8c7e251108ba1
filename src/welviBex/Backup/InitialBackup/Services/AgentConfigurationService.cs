/*
 * Reads the agent's settings from its directory and starts its program there. The directory is
 * read from Settings.Default.AgentInstallDirectory again on every call, so a changed setting
 * applies from the next call. Global.vvc gives the vault details, each other .vvc file names a
 * job, and RunSynch and RunBackup each start VV.exe once and complete when it exits.
 */
namespace welviBex.Backup.InitialBackup.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Models;
    using Properties;

    /// <summary>
    /// Reads the agent's configuration files in its directory and runs its program there.
    /// </summary>
    public class AgentConfigurationService : IAgentConfigurationService
    {
        private const string AGENT_PROGRAM = "VV.exe";
        private const string GLOBAL_CONFIGURATION = "Global.vvc";
        private const string JOB_FILE_PATTERN = "*.vvc";
        private const string BACKUP_SUBDIRECTORY = "TERRA Cloud Backup";

        private static string AgentDirectory => Settings.Default.AgentInstallDirectory;

        /// <inheritdoc />
        public Server GetServer()
        {
            var values = new Dictionary<string, string>();
            // With the default empty directory the path is just Global.vvc, relative to the
            // current directory.
            foreach (var line in File.ReadAllLines(Path.Combine(AgentDirectory, GLOBAL_CONFIGURATION)))
            {
                // Splitting at the first '=' only keeps later ones in the value, so "Address=a=b"
                // gives "Address" and "a=b"; lines without '=' are skipped, and a repeated name
                // keeps its last value.
                var nameAndValue = line.Split(new[] { '=' }, 2);
                if (nameAndValue.Length == 2)
                {
                    values[nameAndValue[0].Trim()] = nameAndValue[1].Trim();
                }
            }

            // A missing key throws KeyNotFoundException from the dictionary indexer.
            return new Server
            {
                VaultName = values["Vault"],
                Account = values["Account"],
                ComputerName = values["Computer"],
                NetAddress = values["Address"],
            };
        }

        /// <inheritdoc />
        public IEnumerable<Job> GetAvailableJobs()
        {
            // Job1.vvc becomes the job Job1; Global.vvc is left out whatever its case.
            return Directory.GetFiles(AgentDirectory, JOB_FILE_PATTERN)
                .Where(f => !string.Equals(Path.GetFileName(f), GLOBAL_CONFIGURATION, StringComparison.OrdinalIgnoreCase))
                .Select(f => new Job { Name = Path.GetFileNameWithoutExtension(f) })
                .ToList();
        }

        /// <inheritdoc />
        public string GetBackupSubdirectory()
        {
            return BACKUP_SUBDIRECTORY;
        }

        /// <inheritdoc />
        public Task RunSynch(Server server, Job job)
        {
            return this.RunAgent($"\"{job.Name}\" synch");
        }

        /// <inheritdoc />
        public Task RunBackup(Server server, Job job, bool metadata)
        {
            // For Job1, path C:\T and metadata this gives: "Job1" backup "C:\T" metadata.
            return this.RunAgent($"\"{job.Name}\" backup \"{job.BackupPath}\"" + (metadata ? " metadata" : string.Empty));
        }

        private Task RunAgent(string arguments)
        {
            // The agent reads Global.vvc and its job folders by relative path, so it must run with
            // its own directory as the working directory.
            var startInfo = new ProcessStartInfo(Path.Combine(AgentDirectory, AGENT_PROGRAM), arguments)
            {
                WorkingDirectory = AgentDirectory,
                UseShellExecute = false,
                CreateNoWindow = true,
            };

            return Task.Run(() =>
            {
                using (var process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                }
            });
        }
    }
}
