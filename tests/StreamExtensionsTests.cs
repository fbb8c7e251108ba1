/*
 * Checks that the stream hashing extension digests only the bytes after the stream's current
 * position, using MD5 over an in-memory ASCII sentence.
 */
namespace welviBex.Backup.InitialBackup.Tests
{
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;
    using Extensions;
    using Xunit;

    public class StreamExtensionsTests
    {
        [Fact]
        public async Task GivesTheMd5DigestOfTheRestOfTheStream()
        {
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes("xThe quick brown fox jumps over the lazy dog")))
            {
                // Consuming the leading "x" makes the expected digest that of the sentence alone,
                // which shows hashing starts at the current position, not at the stream's
                // beginning.
                stream.ReadByte();
                Assert.Equal("9e107d9d372bb6826bd81d3542a419d6", await stream.GetHashAsync<MD5CryptoServiceProvider>());
            }
        }
    }
}
