namespace welviBex.Backup.InitialBackup.Properties
{
    using System.Configuration;

    /// <summary>
    /// The user's settings, with their defaults; App.config carries them so that a user can set
    /// them.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// The settings of this program.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The backup agent's directory, which holds its program and its job files.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string AgentInstallDirectory
        {
            get
            {
                return (string)this[nameof(this.AgentInstallDirectory)];
            }

            set
            {
                this[nameof(this.AgentInstallDirectory)] = value;
            }
        }

        /// <summary>
        /// The host of the FTPS server that safesets are uploaded to.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("localhost")]
        public string FtpUri
        {
            get
            {
                return (string)this[nameof(this.FtpUri)];
            }

            set
            {
                this[nameof(this.FtpUri)] = value;
            }
        }

        /// <summary>
        /// The port of the FTPS server.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("21")]
        public int FtpPort
        {
            get
            {
                return (int)this[nameof(this.FtpPort)];
            }

            set
            {
                this[nameof(this.FtpPort)] = value;
            }
        }
    }
}
