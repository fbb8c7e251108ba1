// The tests share Settings.Default and the registry, so they run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace welviBex.Backup.InitialBackup.Tests
{
    using System;
    using System.IO;

    /// <summary>
    /// Makes temporary agent directories.
    /// </summary>
    internal static class AgentDirectory
    {
        /// <summary>
        /// An empty directory.
        /// </summary>
        public static string CreateEmpty()
        {
            string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(directory);
            return directory;
        }

        /// <summary>
        /// A directory with Global.vvc, the jobs Job1 and Job2, and the agent's stand-in.
        /// </summary>
        public static string Create()
        {
            string directory = CreateEmpty();
            File.WriteAllText(Path.Combine(directory, "Global.vvc"), "Vault=Vault1\r\nAccount=Account1\r\nComputer=Computer1\r\nAddress=localhost\r\n");
            File.WriteAllText(Path.Combine(directory, "Job1.vvc"), "Job1");
            File.WriteAllText(Path.Combine(directory, "Job2.vvc"), "Job2");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VV.exe"), Path.Combine(directory, "VV.exe"));
            return directory;
        }
    }
}
