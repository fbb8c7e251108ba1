// Stand-in for the backup agent's program VV.exe, another program that is not here. Like the
// agent it works in its current directory, the agent's directory with Global.vvc and a <job>.vvc
// file for each job:
//   VV.exe <job> synch                      makes the job's safeset folder <job> if it is missing
//   VV.exe <job> backup <path> [metadata]   writes the next safeset: its one chunk <number>.001,
//                                           the job's .vvc text, into
//                                           <path>\<Vault>\<Account>\<Computer>\<job>, and its
//                                           catalog <job>\<number>.cat; with metadata nothing
namespace welviBex.Backup.InitialBackup.Agent
{
    using System;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Runs one command of the agent.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the command; 1 when it is not known.
        /// </summary>
        public static int Main(string[] args)
        {
            string job = args[0];
            switch (args[1])
            {
                case "synch":
                    Directory.CreateDirectory(job);
                    return 0;
                case "backup":
                    if (args.Length < 4 || args[3] != "metadata")
                    {
                        Backup(job, args[2]);
                    }

                    return 0;
                default:
                    Console.Error.WriteLine("VV.exe <job> synch | VV.exe <job> backup <path> [metadata]");
                    return 1;
            }
        }

        private static void Backup(string job, string path)
        {
            var global = File.ReadAllLines("Global.vvc")
                .Select(l => l.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim());
            long lastSafeset = Directory.GetFiles(job, "*.cat")
                .Select(f => long.Parse(Path.GetFileNameWithoutExtension(f)))
                .DefaultIfEmpty(0)
                .Max();
            string safeset = (lastSafeset + 1).ToString("D8");

            string target = Path.Combine(path, global["Vault"], global["Account"], global["Computer"], job);
            Directory.CreateDirectory(target);
            File.Copy(job + ".vvc", Path.Combine(target, safeset + ".001"));
            File.WriteAllText(Path.Combine(job, safeset + ".cat"), safeset + ".001" + Environment.NewLine);
        }
    }
}
