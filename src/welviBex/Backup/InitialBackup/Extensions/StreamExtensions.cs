namespace welviBex.Backup.InitialBackup.Extensions
{
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Threading.Tasks;

    /// <summary>
    /// Hashes streams.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Gives the hex digest of the rest of the stream, in lower case.
        /// </summary>
        public static Task<string> GetHashAsync<T>(this Stream stream) where T : HashAlgorithm, new()
        {
            return Task.Run(() =>
            {
                using (var algorithm = new T())
                {
                    return string.Concat(algorithm.ComputeHash(stream).Select(b => b.ToString("x2")));
                }
            });
        }
    }
}
