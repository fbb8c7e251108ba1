namespace welviBex.Backup.InitialBackup.Services
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Models;

    /// <summary>
    /// The link to the backup agent on this machine.
    /// </summary>
    public interface IAgentConfigurationService
    {
        /// <summary>
        /// The vault the agent is registered with.
        /// </summary>
        Server GetServer();

        /// <summary>
        /// The agent's jobs.
        /// </summary>
        IEnumerable<Job> GetAvailableJobs();

        /// <summary>
        /// The folder below the chosen backup folder that the safesets are written to.
        /// </summary>
        string GetBackupSubdirectory();

        /// <summary>
        /// Synchronises the job's safesets with the vault; ends when the agent exits.
        /// </summary>
        Task RunSynch(Server server, Job job);

        /// <summary>
        /// Backs the job up to its backup path, or only its metadata; ends when the agent exits.
        /// </summary>
        Task RunBackup(Server server, Job job, bool metadata);
    }
}
