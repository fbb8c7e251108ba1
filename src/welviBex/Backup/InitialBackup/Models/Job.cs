namespace welviBex.Backup.InitialBackup.Models
{
    using Caliburn.Micro;

    /// <summary>
    /// A backup job of the agent, with the choices the user makes for its initial backup.
    /// </summary>
    public class Job : PropertyChangedBase
    {
        private string name;
        private string backupPath = string.Empty;
        private bool isChecked;
        private bool isFtpUploadChecked;
        private FtpServer ftpCredentials;
        private long totalDiskSpaceOfBackupDrive;
        private long usedDiskSpaceOfBackupDrive;
        private string safeset;

        /// <summary>
        /// The job's name in the agent.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
                this.NotifyOfPropertyChange(() => this.Name);
            }
        }

        /// <summary>
        /// The folder the initial backup is written to.
        /// </summary>
        public string BackupPath
        {
            get
            {
                return this.backupPath;
            }

            set
            {
                this.backupPath = value;
                this.NotifyOfPropertyChange(() => this.BackupPath);
            }
        }

        /// <summary>
        /// Whether the job is backed up.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }

            set
            {
                this.isChecked = value;
                this.NotifyOfPropertyChange(() => this.IsChecked);
            }
        }

        /// <summary>
        /// Whether the safeset is uploaded after the backup.
        /// </summary>
        public bool IsFtpUploadChecked
        {
            get
            {
                return this.isFtpUploadChecked;
            }

            set
            {
                this.isFtpUploadChecked = value;
                this.NotifyOfPropertyChange(() => this.IsFtpUploadChecked);
            }
        }

        /// <summary>
        /// The FTPS server and credentials for the upload; null while none were tested.
        /// </summary>
        public FtpServer FtpCredentials
        {
            get
            {
                return this.ftpCredentials;
            }

            set
            {
                this.ftpCredentials = value;
                this.NotifyOfPropertyChange(() => this.FtpCredentials);
            }
        }

        /// <summary>
        /// The size of the backup drive in bytes.
        /// </summary>
        public long TotalDiskSpaceOfBackupDrive
        {
            get
            {
                return this.totalDiskSpaceOfBackupDrive;
            }

            set
            {
                this.totalDiskSpaceOfBackupDrive = value;
                this.NotifyOfPropertyChange(() => this.TotalDiskSpaceOfBackupDrive);
            }
        }

        /// <summary>
        /// The used space of the backup drive in bytes.
        /// </summary>
        public long UsedDiskSpaceOfBackupDrive
        {
            get
            {
                return this.usedDiskSpaceOfBackupDrive;
            }

            set
            {
                this.usedDiskSpaceOfBackupDrive = value;
                this.NotifyOfPropertyChange(() => this.UsedDiskSpaceOfBackupDrive);
            }
        }

        /// <summary>
        /// The number of the safeset the backup writes.
        /// </summary>
        public string Safeset
        {
            get
            {
                return this.safeset;
            }

            set
            {
                this.safeset = value;
                this.NotifyOfPropertyChange(() => this.Safeset);
            }
        }
    }
}
