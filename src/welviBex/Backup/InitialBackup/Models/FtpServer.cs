namespace welviBex.Backup.InitialBackup.Models
{
    using Properties;

    /// <summary>
    /// The FTPS server a safeset is uploaded to, with the user's credentials. Host and port come
    /// from the settings FtpUri and FtpPort.
    /// </summary>
    public class FtpServer
    {
        /// <summary>
        /// The server's host.
        /// </summary>
        public string Uri { get; set; } = Settings.Default.FtpUri;

        /// <summary>
        /// The server's port.
        /// </summary>
        public int Port { get; set; } = Settings.Default.FtpPort;

        /// <summary>
        /// The user name.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// The password.
        /// </summary>
        public string Password { get; set; }
    }
}
