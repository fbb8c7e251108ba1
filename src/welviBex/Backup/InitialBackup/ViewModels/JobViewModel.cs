/*
 * Runs a four-step wizard for a first local backup: choose a backup folder for the agent's jobs,
 * tick jobs, optionally enter FTP credentials, then run. Server and job data come from
 * IAgentConfigurationService on activation and again whenever an application setting changes. Each
 * loaded job's PropertyChanged re-raises every step property, so bindings re-read values that are
 * computed fresh on every read. RunBackup walks the ticked jobs in grid order and calls the
 * service's RunBackup, RunSynch and RunBackup again. It then writes an XML manifest holding an MD5
 * hash per chunk file, and can upload the set over explicit FTPS, reporting through one static
 * ProgressDialogController. Background tasks read the agent's data folder from the registry and
 * poll it until a job file appears, then reload server and jobs.
 */
namespace welviBex.Backup.InitialBackup.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Security.Authentication;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using Caliburn.Micro;
    using FluentFTP;
    using Microsoft.Win32;
    using Models;
    using Properties;
    using Services;
    using WPFFolderBrowser;
    using Extensions;
    using Views;
    using System.Xml;
    using System.Security.Cryptography;
    using System.Windows.Controls;
    using MahApps.Metro.Controls.Dialogs;
    using FtpServer = Models.FtpServer;

    /// <summary>
    /// Caliburn Screen whose step properties hold no state of their own: each read recomputes them
    /// from Jobs and the backupCompleted flag.
    /// </summary>
    public class JobViewModel : Screen
    {
        /// <summary>
        /// Extension of the files RetrieveNextSafeset scans in the agent's job folder; it is
        /// matched case-insensitively and stripped from the file name before parsing.
        /// </summary>
        private const string SAFESET_FILE_EXTENSION = ".cat";
        /// <summary>
        /// Numeric format for safeset names: eight digits with leading zeros, so 42 becomes
        /// "00000042", which RunBackup uses as the prefix of chunk and manifest files.
        /// </summary>
        private const string SAFESET_FILE_FORMAT = "D8";

        private readonly IAgentConfigurationService agentConfigurationService;
        private readonly IDialogCoordinator dialogCoordinator;

        /// <summary>
        /// Static, so every instance shares one controller; each RunBackup overwrites it, and the
        /// file watcher callback and UploadSafeset report through whichever controller was set
        /// last.
        /// </summary>
        private static ProgressDialogController ProgressDialogController;

        private Server server;
        private IObservableCollection<Job> jobs;

        // job is copleted-flag used for step 4
        private bool backupCompleted;

        public JobViewModel(
            IAgentConfigurationService agentConfigurationService,
            IDialogCoordinator dialogCoordinator)
        {
            this.agentConfigurationService = agentConfigurationService;
            this.dialogCoordinator = dialogCoordinator;

            // A change to any application setting reruns OnActivatedAsync, which reloads the server and
            // replaces Jobs with new objects.
            Settings.Default.PropertyChanged += Default_PropertyChanged;
            
        }

        /// <summary>
        /// The returned task is discarded; OnActivatedAsync does its own work synchronously and
        /// only starts background tasks that it doesn't await.
        /// </summary>
        private void Default_PropertyChanged (object sender, PropertyChangedEventArgs e)
        {
            OnActivatedAsync(CancellationToken.None);
        }

        /// <summary>
        /// Null when the service threw while loading, because GetServerFromAgent swallows the
        /// exception.
        /// </summary>
        public Server Server
        {
            get
            {
                return this.server;
            }

            set
            {
                this.server = value;
                this.NotifyOfPropertyChange(() => this.Server);
            }
        }

        public IObservableCollection<Job> Jobs
        {
            get
            {
                // Created on first read, so the getter never returns null, even before activation
                // or after the setter was given null.
                if (this.jobs == null)
                    this.jobs = new BindableCollection<Job>();

                return this.jobs;
            }

            set
            {
                // Raises only Jobs; the step properties are re-raised by the handlers each job
                // gets in OnActivatedAsync or TestVisible, not by this setter.
                this.jobs = value;
                this.NotifyOfPropertyChange(() => this.Jobs);
            }
        }

        /// <summary>
        /// Setp 1
        /// Indicates whether step one is completed.
        /// HINT: It is possible to add a various number of jobs
        /// and edit the backup paths separately. At least one job needs
        /// a backup path outside the system drive that is not a network drive.
        /// </summary>
        /// <value><c>true</c> if [step one completed]; otherwise, <c>false</c>.</value>
        public bool StepOneCompleted
        {
            get
            {
                // Root of the Windows system folder, for example "C:\", used as the marker for
                // paths on the system drive.
                string systemRoot = Path.GetPathRoot(Environment.SystemDirectory);
                // Any path containing the system root (e.g. "C:\") is rejected. The drive type is
                // taken from the first character, so the path must start with a drive letter:
                // "D:\Backup" is checked as drive D. An unset path and a network share (UNC path,
                // "\\server\share") are rejected before that.
                return this.Jobs.Any(j => !String.IsNullOrEmpty(j.BackupPath) && !j.BackupPath.Contains(systemRoot) && !j.BackupPath.StartsWith(@"\\") && new DriveInfo(j.BackupPath.Substring(0, 1)).DriveType != DriveType.Network);
            }
        }

        /// <summary>
        /// Indicates whether step one is enabled.
        /// </summary>
        /// <value><c>true</c> if [step one enabled]; otherwise, <c>false</c>.</value>
        public bool StepOneEnabled
        {
            get
            {
                // Step one stays editable only until some job has a folder that passes the
                // StepOneCompleted checks.
                return !this.StepOneCompleted;
            }
        }

        public string StepOneForeground
        {
            get
            {
                // One of two color strings, switching as soon as step one completes.
                return this.StepOneCompleted ? "#FFCCCCCC" : "#FFFFFFFF";
            }
        }

        /// <summary>
        /// Step 2
        /// Indicates if step two is completed.
        /// HINT: It is possible to add a various number of jobs
        /// and evaluate separately. Just proof if one job ist checked.
        /// </summary>
        /// <value><c>true</c> if [step two completed]; otherwise, <c>false</c>.</value>
        public bool StepTwoCompleted
        {
            get
            {
                // Needs step one plus at least one ticked job; the ticked job doesn't have to be
                // the job that has the valid folder.
                return this.StepOneCompleted && this.Jobs.Any(j => j.IsChecked);
            }
        }

        /// <summary>
        /// Gets the step two foreground.
        /// </summary>
        /// <value>The step two foreground.</value>
        public string StepTwoForeground
        {
            get
            {
                // Both inner branches give "#211614" whenever step one is complete, so the result
                // depends only on StepOneCompleted: "#211614" once it holds, "#cec7c6" otherwise.
                return this.StepOneCompleted && this.StepTwoCompleted ? "#211614" : (this.StepOneCompleted && !this.StepTwoCompleted ? "#211614" : "#cec7c6");
            }
        }

        /// <summary>
        /// Step 3
        /// Indicates if the step three to insert FTP credentials is completed.
        /// HINT: It is possible to add a various number of jobs
        /// and evaluate separately. At least one job has to have FTP credentials.
        /// </summary>
        /// <value><c>true</c> if [step three completed]; otherwise, <c>false</c>.</value>
        public bool StepThreeCompleted
        {
            get
            {
                // Reads the jobs field directly; this is reached only after StepOneCompleted went
                // through the Jobs getter, which has already created the collection.
                return this.StepOneCompleted && this.StepTwoCompleted && this.jobs.Any(j => j.FtpCredentials != null);
            }
        }

        public string StepThreeForeground
        {
            get
            {
                // Traced case by case: "#211614" once steps one and two hold and some job has
                // credentials or wants an FTP upload, otherwise "#cec7c6".
                return this.StepOneCompleted && this.StepTwoCompleted && this.StepThreeCompleted ? "#211614" : (this.StepOneCompleted && this.StepTwoCompleted && (this.Jobs.Any(j => j.IsFtpUploadChecked) && !StepThreeCompleted) ? "#211614" : "#cec7c6");
            }
        }

        public string StepThreeTitleText
        {
            get
            {
                // The title switches to the optional wording while no job has its FTP upload
                // ticked.
                return this.Jobs.Any(j => j.IsFtpUploadChecked) ? Resources.MainWindowBackupFlyoutStepThree : Resources.MainWindowBackupFlyoutStepThreeOptional;
            }
        }

        public bool StepThreeEnabled
        {
            get
            {
                // StepFourEnabled already needs credentials when an upload is ticked, so this
                // reduces to: steps one and two done, an upload ticked, and either no credentials
                // yet or the backup already completed.
                return this.StepOneCompleted && this.StepTwoCompleted && this.jobs.Any(j => j.IsFtpUploadChecked) && !this.StepFourEnabled;
            }
        }

        /// <summary>
        /// This property is used to determine if BackupCompleted-Icon (step 4) will be shown in primary or secondary color.
        /// The value is true after the run-button ("Backup") is clicked.
        /// </summary>
        /// <value><c>true</c> if [backup complationed]; otherwise, <c>false</c>.</value>
        public bool BackupCompleted
        {
            get
            {
                return this.backupCompleted;
            }

            set
            {
                // The step-four properties read this flag, so they are re-raised here;
                // OnIsCheckedPropertyChanged clears it and a successful RunBackup sets it.
                this.backupCompleted = value;
                this.NotifyOfPropertyChange(() => this.BackupCompleted);
                this.NotifyOfPropertyChange(() => this.StepFourForeground);
                this.NotifyOfPropertyChange(() => this.StepFourEnabled);
            }
        }

        /// <summary>
        /// Step 4
        /// Indicates if the step four to start backup is completed.
        /// </summary>
        /// <value><c>true</c> if [step four completed]; otherwise, <c>false</c>.</value>
        public bool StepFourCompleted
        {
            get
            {
                // Holds when steps one and two are done, credentials exist whenever any job wants
                // an upload, and a backup has finished.
                return this.StepOneCompleted && this.StepTwoCompleted && ((this.Jobs.Any(j => j.IsFtpUploadChecked) && this.StepThreeCompleted) || (!this.Jobs.Any(j => j.IsFtpUploadChecked))) && this.BackupCompleted;
            }
        }

        public string StepFourForeground
        {
            get
            {
                // Traced with steps one and two done: "#211614" except in two cases, an upload
                // ticked with credentials and the backup completed, or an upload ticked without
                // credentials and the backup not completed, which give "#cec7c6". Without steps
                // one and two it is always "#cec7c6".
                return !this.StepOneCompleted || !this.StepTwoCompleted || ((!this.Jobs.Any(j => j.IsFtpUploadChecked) || this.StepThreeCompleted) && this.Jobs.Any(j => j.IsFtpUploadChecked)) || !this.BackupCompleted
                    ? (!this.StepOneCompleted || !this.StepTwoCompleted || ((!this.Jobs.Any(j => j.IsFtpUploadChecked) || !this.StepThreeCompleted) && this.Jobs.Any(j => j.IsFtpUploadChecked)) || this.BackupCompleted ? "#cec7c6" : "#211614")
                    : "#211614";
            }
        }

        public bool StepFourEnabled
        {
            get
            {
                // The first parenthesis is always true when !BackupCompleted holds, so this
                // reduces to: steps one and two done, credentials present if any upload is ticked,
                // and no backup completed yet.
                return (!this.StepOneCompleted || !this.StepTwoCompleted || ((!this.Jobs.Any(j => j.IsFtpUploadChecked) || this.StepThreeCompleted) && this.Jobs.Any(j => j.IsFtpUploadChecked)) || !this.BackupCompleted) && this.StepOneCompleted && this.StepTwoCompleted && ((this.Jobs.Any(j => j.IsFtpUploadChecked) && this.StepThreeCompleted) || !this.Jobs.Any(j => j.IsFtpUploadChecked)) && !this.BackupCompleted;
            }
        }

        /// <summary>
        /// The currently selected job in the search datagrid.
        /// </summary>
        public Job SelectedJob { get; set; }

        /// <summary>
        /// Called when the view activated.
        /// </summary>
        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            // GetInstallPfad and TestVisible each start a thread-pool task and return at once;
            // neither is awaited, so activation finishes before their results arrive.
            GetInstallPfad();

            TestVisible();

            // Written after TestVisible has started its task, so what that task's loop sees
            // depends on which runs first.
            JobAngelegtVisible = "Hidden";

            // A failed load leaves Server null and Jobs empty rather than throwing out of
            // activation.
            this.Server = this.GetServerFromAgent();
            // A new collection of new job objects each time, so the handlers below have to be
            // attached again on every activation.
            this.Jobs = new BindableCollection<Job>(this.GetJobsFromAgent());
            // Null when the agent reported no jobs.
            this.SelectedJob = this.Jobs.FirstOrDefault();
            foreach (var job in this.Jobs)
            {
                // Any property change on any job re-raises all step properties, since each of them
                // may depend on every job's values.
                job.PropertyChanged += (s, e) =>
                {
                    this.NotifyOfPropertyChange("StepOneCompleted");
                    this.NotifyOfPropertyChange("StepOneForeground");
                    this.NotifyOfPropertyChange("StepOneEnabled");

                    this.NotifyOfPropertyChange("StepTwoCompleted");
                    this.NotifyOfPropertyChange("StepTwoForeground");

                    this.NotifyOfPropertyChange("StepThreeCompleted");
                    this.NotifyOfPropertyChange("StepThreeForeground");
                    this.NotifyOfPropertyChange("StepThreeTitleText");
                    this.NotifyOfPropertyChange("StepThreeEnabled");

                    this.NotifyOfPropertyChange("StepFourCompleted");
                    this.NotifyOfPropertyChange("StepFourForeground");
                    this.NotifyOfPropertyChange("StepFourEnabled");
                    this.NotifyOfPropertyChange("BackupCompleted");
                };
                // Second handler on the same event: it clears BackupCompleted when a tick box
                // changes.
                job.PropertyChanged += this.OnIsCheckedPropertyChanged;
            }

            return Task.CompletedTask;
        }

        private Server GetServerFromAgent()
        {
            Server server = null;
            try
            {
                // Any exception from the service is swallowed and null returned.
                server = this.agentConfigurationService.GetServer();
            }
            catch
            {
            }

            return server;
        }

        private IEnumerable<Job> GetJobsFromAgent()
        {
            try
            {
                // On failure the wizard shows an empty job list instead of an error.
                return this.agentConfigurationService.GetAvailableJobs();
            }
            catch (System.Exception)
            {
                return new List<Job>();
            }
        }

        /// <summary>
        /// Opens the browse folder dialog.
        /// </summary>
        public void OpenBrowseFolderDialog(Job job)
        {
            // Nothing happens when the view passes no job.
            if (job == null)
            {
                return;
            }

            // Starts from the job's current folder, or from the system root when none is set yet.
            string currentPath = String.IsNullOrEmpty(job.BackupPath) ? Path.GetPathRoot(Environment.SystemDirectory) : job.BackupPath;

            var browseFolderDialog = new WPFFolderBrowserDialog();
            // Only the root is used, so "D:\Backup\Jobs" opens the dialog at "D:\".
            browseFolderDialog.InitialDirectory = Directory.GetDirectoryRoot(currentPath);

            if (browseFolderDialog.ShowDialog() == true)
            {
                // The drive letter is the first character of the chosen path; a UNC path yields no
                // DriveInfo.
                DriveInfo di = browseFolderDialog.FileName.StartsWith(@"\\") ? null : new DriveInfo(browseFolderDialog.FileName.Substring(0, 1));
                // The disk figures change only when the drive is ready; otherwise the previous
                // values stay. A network share (UNC path) has no drive, so there are no figures.
                if (di?.IsReady == true)
                {
                    job.TotalDiskSpaceOfBackupDrive = di.TotalSize;
                    // Used space is derived, not read: 500 GB total with 120 GB free gives 380 GB
                    // used.
                    job.UsedDiskSpaceOfBackupDrive = di.TotalSize - di.AvailableFreeSpace;
                }

                // The service's backup subfolder is appended to the chosen folder, so choosing
                // "E:\Data" stores "E:\Data\" plus that subfolder name.
                job.BackupPath = Path.Combine(browseFolderDialog.FileName, this.agentConfigurationService.GetBackupSubdirectory());
            }
        }

        /// <summary>
        /// Opens the FTP credentials dialog.
        /// </summary>
        public void OpenFtpCredentialsDialog(BindableCollection<Job> jobs)
        {
            // The dialog is prefilled from the first job that already has credentials, or opens
            // empty when none does.
            var credentialsJob = jobs.Where(j => j.FtpCredentials != null).FirstOrDefault();
            FtpCredentialsDialog ftpCredentialsDialog;
            if (credentialsJob == null)
            {
                ftpCredentialsDialog = new FtpCredentialsDialog();
            }
            else
            {
                ftpCredentialsDialog = new FtpCredentialsDialog(credentialsJob.FtpCredentials.Username, credentialsJob.FtpCredentials.Password);
            }

            ftpCredentialsDialog.Title = Resources.FtpCredentialsWindowTitle;

            if (ftpCredentialsDialog.ShowDialog() == true)
            {
                // Host and port come from a new FtpServer's own values; the dialog supplies only
                // user name and password.
                var ftpServer = new FtpServer();
                var ftpClient = new FtpClient(ftpServer.Uri, ftpServer.Port, ftpCredentialsDialog.Username, ftpCredentialsDialog.Password);
                // Explicit FTPS: the connection starts in plain FTP and is upgraded to TLS 1.1 or
                // 1.2 before login.
                ftpClient.EncryptionMode = FtpEncryptionMode.Explicit;
                ftpClient.SslProtocols = SslProtocols.Tls11 | SslProtocols.Tls12;

                try
                {
                    // Connecting and disconnecting at once serves as the credential test; any
                    // exception counts as a failed login.
                    ftpClient.Connect();
                    ftpClient.Disconnect();

                    foreach (var job in jobs)
                    {
                        // Each job gets its own FtpServer object carrying the same user name and
                        // password.
                        job.FtpCredentials = new FtpServer();
                        job.FtpCredentials.Username = ftpCredentialsDialog.Username;
                        job.FtpCredentials.Password = ftpCredentialsDialog.Password;
                    }

                    MessageBox.Show(Resources.Message_CredentialsSuccess, Resources.Information, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch
                {
                    foreach (var job in jobs)
                    {
                        // A failed test clears credentials on every job, so step three no longer
                        // counts as completed.
                        job.FtpCredentials = null;
                    }

                    MessageBox.Show(Resources.Message_CredentialsFailure, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                // no credentials were entered, set the credentials to null so that any previous ones are removed.
                foreach (var job in jobs)
                {
                    job.FtpCredentials = null;
                }
            }
        }

        public void OpenBrowseFolderDialogStepOne(BindableCollection<Job> jobs)
        {
            var browseFolderDialog = new WPFFolderBrowserDialog();
            // Always starts at the system root, regardless of any folder the jobs already have.
            browseFolderDialog.InitialDirectory = Path.GetPathRoot(Environment.SystemDirectory);

            if (browseFolderDialog.ShowDialog() == true)
            {
                // One folder is applied to every job. The drive is read once, but IsReady is
                // queried per job. A network share (UNC path) has no drive and no figures.
                DriveInfo di = browseFolderDialog.FileName.StartsWith(@"\\") ? null : new DriveInfo(browseFolderDialog.FileName.Substring(0, 1));

                foreach (var job in jobs)
                {
                    if (di?.IsReady == true)
                    {
                        job.TotalDiskSpaceOfBackupDrive = di.TotalSize;
                        job.UsedDiskSpaceOfBackupDrive = di.TotalSize - di.AvailableFreeSpace;
                    }

                    job.BackupPath = Path.Combine(browseFolderDialog.FileName, this.agentConfigurationService.GetBackupSubdirectory());
                }
            }
        }

        /// <summary>
        /// Runs the backup.
        /// </summary>
        public async void RunBackup(ItemCollection dataGridItems)
        {
            // Shows the progress dialog before any work starts and keeps it in the static field
            // for the callbacks below.
            ProgressDialogController = await this.dialogCoordinator.ShowProgressAsync(this, Resources.Message_PleaseWait, Resources.Message_PrepareBackup);
            ProgressDialogController.SetIndeterminate();

            // Captures the grid's current row order; the ticked jobs are sorted by their index in
            // it, and a job missing from the grid gets -1 and runs first.
            IList<Job> sortedItems = dataGridItems.OfType<Job>().ToList();

            // HINT: It is possible to add a various number of jobs
            // and evaluate separately. All checked jobs are processed.
            IList<Job> jobs = this.Jobs.Where(j => j.IsChecked).OrderBy(j => sortedItems.IndexOf(j)).ToList();
            int jobCount = jobs.Count;

            Random random = new Random();
            // Waits a random 500 to 3000 ms, because Random.Next excludes its upper bound.
            await Task.Delay(random.Next(500, 3001));

            int i = 0;

            try
            {
                // Fetched again here, not taken from the Server property; an exception jumps to
                // the catch below and ends the run.
                var server = this.agentConfigurationService.GetServer();

                foreach (var job in jobs)
                {
                    i++;
                    // For example backup path "E:\Data\Sub", vault V, account A, computer PC and
                    // job J give "E:\Data\Sub\V\A\PC\J".
                    var fullBackupPath = Path.Combine(job.BackupPath, server.VaultName, server.Account, server.ComputerName, job.Name);
                    // Creates every missing level of that path and does nothing if it already
                    // exists.
                    Directory.CreateDirectory(fullBackupPath);

                    // The counter appears only for several jobs, for example "(2/3)" on the second
                    // of three.
                    string jobProgress = (jobCount > 1) ? $"({i}/{jobCount})" : "";
                    ProgressDialogController.SetTitle("Job: " + job.Name + " " + jobProgress);
                    ProgressDialogController.SetMessage($"{Resources.Message_CreateMetaData}: {server.NetAddress}");
                    // First service call with true; its completion is awaited before the synch.
                    await this.agentConfigurationService.RunBackup(server, job, true);

                    ProgressDialogController.SetMessage($"{Resources.Message_SynchSafesetData}");
                    await this.agentConfigurationService.RunSynch(server, job);

                    // Numbered after the synch, from the .cat files in the agent's folder for this
                    // job; this name becomes the prefix of the chunk files and the manifest.
                    job.Safeset = this.RetrieveNextSafeset(job.Name);

                    ProgressDialogController.SetMessage($"{Resources.Message_PleaseWaitForStart}");

                    // Watches only file-name events in the job's backup folder, so each new file
                    // the next call creates updates the dialog message.
                    var fileSystemWatcher = new FileSystemWatcher(fullBackupPath, "*.*");
                    fileSystemWatcher.NotifyFilter = NotifyFilters.FileName;
                    fileSystemWatcher.EnableRaisingEvents = true;
                    fileSystemWatcher.Created += (sender, e) =>
                    {
                        ProgressDialogController.SetMessage($"{Resources.Message_ProcessingChunk1} {e.Name} {Resources.Message_ProcessingChunk2}");
                    };
                    try
                    {
                        // Second service call, with false, while the watcher is active.
                        await this.agentConfigurationService.RunBackup(server, job, false);

                        await Task.Delay(random.Next(500, 2001));
                    }
                    finally
                    {
                        // Disposed only after the second backup call and a further delay, so late
                        // file events can still update the message, or when that call throws.
                        fileSystemWatcher.Dispose();
                    }

                    // The manifest and upload are skipped when the job folder no longer exists.
                    if (Directory.Exists(fullBackupPath))
                    {
                        ProgressDialogController.SetMessage($"{Resources.Message_PleaseWaitForHash}");
                        // Waits a random 5 to 10 seconds before hashing.
                        await Task.Delay(random.Next(5000, 10001));
                        // The manifest takes vault, account and computer from the server fetched
                        // above, which also named the backup folder.
                        XmlDocument xml = this.CreateJobXmlFile(job, server);

                        // GetFiles returns a snapshot taken before the manifest is saved, so
                        // "00000042.xml" is not listed in its own Chunks element.
                        foreach (string file in Directory.GetFiles(fullBackupPath, job.Safeset + ".*"))
                        {
                            // The path must match the element names CreateJobXmlFile writes, or
                            // SelectSingleNode returns null.
                            XmlNode xmlChunksNode = xml.SelectSingleNode("/InitialBackup/Chunks");

                            XmlElement xmlElement = xml.CreateElement(string.Empty, "Chunk", string.Empty);
                            XmlText xmlText = xml.CreateTextNode(Path.GetFileName(file));
                            XmlAttribute xmlAttribute = xml.CreateAttribute(string.Empty, "Hash", string.Empty);

                            try
                            {
                                using (var stream = File.OpenRead(file))
                                {
                                    ProgressDialogController.SetMessage($"{Resources.Message_PleaseWaitForHash}: {Path.GetFileName(file)}");
                                    // MD5 of the whole file from the GetHashAsync extension, then
                                    // upper-cased so every entry has the same case.
                                    xmlAttribute.Value = await stream.GetHashAsync<MD5CryptoServiceProvider>();
                                    xmlAttribute.Value = xmlAttribute.Value.ToUpperInvariant();
                                }
                            }
                            catch
                            {
                                // An unreadable file still gets a Chunk entry, with this text in
                                // place of the hash.
                                xmlAttribute.Value = "Could not read file hash.";
                            }

                            xmlElement.SetAttributeNode(xmlAttribute);
                            xmlElement.AppendChild(xmlText);
                            xmlChunksNode.AppendChild(xmlElement);
                        }

                        // Saved next to the chunks as the safeset number plus ".xml".
                        xml.Save(Path.Combine(fullBackupPath, job.Safeset + ".xml"));

                        // Uploads only jobs that both ask for it and have tested credentials; a
                        // job with the tick but no credentials is backed up locally only.
                        if (job.IsFtpUploadChecked && job.FtpCredentials != null)
                        {
                            ProgressDialogController.SetMessage($"{Resources.Message_PleaseWaitForUpload}: {job.FtpCredentials.Uri}");
                            await this.UploadSafeset(job.FtpCredentials, fullBackupPath, job.Safeset);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // A step that throws ends the run: the progress dialog closes and the error is
                // shown. BackupCompleted stays false, so step four can run again.
                await ProgressDialogController.CloseAsync();
                // Shows only the exception message; jobs processed before the failure keep their
                // files and manifests.
                await this.dialogCoordinator.ShowMessageAsync(this, Resources.Warning, exception.Message);
                return;
            }

            await ProgressDialogController.CloseAsync();
            // Set only after every ticked job went through without an exception, which moves the
            // wizard to its finished state.
            this.BackupCompleted = true;

            // The closing message mentions uploads only when at least one processed job had an
            // upload with credentials.
            if (jobs.Any(j => j.FtpCredentials != null && j.IsFtpUploadChecked))
            {
                await this.dialogCoordinator.ShowMessageAsync(this, Resources.Message_ProcessFinished, Resources.Message_YourBackupsAndUploadFinished);
            }
            else
            {
                await this.dialogCoordinator.ShowMessageAsync(this, Resources.Message_ProcessFinished, Resources.Message_YourBackupsFinished);
            }
        }

        private void OnIsCheckedPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changing which jobs are ticked or uploaded invalidates a finished run, so step four
            // becomes runnable again.
            switch (e.PropertyName)
            {
                case "IsChecked":
                case "IsFtpUploadChecked":
                    this.BackupCompleted = false;
                    break;
            }
        }

        private XmlDocument CreateJobXmlFile(Job job, Server server)
        {
            var document = new XmlDocument();

            // DocumentElement is still null here, so InsertBefore adds the declaration as the
            // first node, ahead of the root appended next.
            XmlDeclaration xmlDeclaration = document.CreateXmlDeclaration("1.0", "UTF-8", null);
            XmlElement documentElement = document.DocumentElement;
            document.InsertBefore(xmlDeclaration, documentElement);

            // Root element name and the Chunks child below are what RunBackup's XPath
            // "/InitialBackup/Chunks" depends on.
            documentElement = document.CreateElement(string.Empty, "InitialBackup", string.Empty);
            document.AppendChild(documentElement);

            XmlElement vaultElement = document.CreateElement(string.Empty, "Vault", string.Empty);
            XmlText vaultText = document.CreateTextNode(server.VaultName);
            vaultElement.AppendChild(vaultText);
            documentElement.AppendChild(vaultElement);

            XmlElement accountElement = document.CreateElement(string.Empty, "Account", string.Empty);
            XmlText accountText = document.CreateTextNode(server.Account);
            accountElement.AppendChild(accountText);
            documentElement.AppendChild(accountElement);

            XmlElement computerElement = document.CreateElement(string.Empty, "Computer", string.Empty);
            XmlText computerText = document.CreateTextNode(server.ComputerName);
            computerElement.AppendChild(computerText);
            documentElement.AppendChild(computerElement);

            XmlElement jobElement = document.CreateElement(string.Empty, "Job", string.Empty);
            XmlText jobText = document.CreateTextNode(job.Name);
            jobElement.AppendChild(jobText);
            documentElement.AppendChild(jobElement);

            XmlElement safesetElement = document.CreateElement(string.Empty, "Safeset", string.Empty);
            XmlText safesetText = document.CreateTextNode(job.Safeset);
            safesetElement.AppendChild(safesetText);
            documentElement.AppendChild(safesetElement);

            // Left empty here; RunBackup appends one Chunk per file, with the file name as text
            // and a Hash attribute.
            XmlElement chunksElement = document.CreateElement(string.Empty, "Chunks", string.Empty);
            documentElement.AppendChild(chunksElement);

            return document;
        }

        /// <summary>
        /// Sets the name of the safeset.
        /// </summary>
        /// <returns>The safeset name</returns>
        private string RetrieveNextSafeset(string job)
        {
            // An unset setting throws ArgumentNullException, which RunBackup's catch turns into a
            // warning.
            string agentInstallDirectory = Settings.Default.AgentInstallDirectory;
            if (string.IsNullOrEmpty(agentInstallDirectory))
            {
                throw new ArgumentNullException(nameof(agentInstallDirectory));
            }

            long currentSafeSetNumber = 0;

            // The folder is the install directory combined with the job name; a missing folder
            // makes EnumerateFiles throw, and the last .cat file in enumeration order is taken.
            var lastSafeset = Directory.EnumerateFiles(Path.Combine(agentInstallDirectory, job)).LastOrDefault(f => f.EndsWith(SAFESET_FILE_EXTENSION, StringComparison.OrdinalIgnoreCase));

            if (!string.IsNullOrEmpty(lastSafeset))
            {
                // Example: "00000041.CAT" is lowered to "00000041.cat", stripped to "00000041" and
                // parsed as 41; an unparsable name leaves 0.
                long.TryParse(Path.GetFileName(lastSafeset).ToLowerInvariant().Replace(SAFESET_FILE_EXTENSION, string.Empty), out currentSafeSetNumber);
            }

            // No .cat file or a failed parse gives 1, so the first safeset is "00000001";
            // otherwise 41 becomes 42.
            currentSafeSetNumber++;

            return currentSafeSetNumber.ToString(SAFESET_FILE_FORMAT);
        }

        /// <summary>
        /// Uploads the safeset.
        /// </summary>
        /// <param name="ftpInformation">The FTP information.</param>
        /// <param name="uploadPath">The upload path.</param>
        /// <param name="safeset">The safeset.</param>
        private async Task UploadSafeset(FtpServer ftpInformation, string uploadPath, string safeset)
        {
            // Uses the same explicit FTPS settings as the credential test, with the host, port and
            // login stored on the job.
            var ftpClient = new FtpClient(ftpInformation.Uri, ftpInformation.Port, ftpInformation.Username, ftpInformation.Password);
            ftpClient.EncryptionMode = FtpEncryptionMode.Explicit;
            ftpClient.SslProtocols = SslProtocols.Tls11 | SslProtocols.Tls12;

            // After ConfigureAwait(false) the rest of the method can run on a thread-pool thread.
            await ftpClient.ConnectAsync().ConfigureAwait(false);

            // Listed after RunBackup saved the manifest, so the upload includes the .xml file
            // along with the chunks.
            List<string> filesToUpload = Directory.GetFiles(uploadPath, safeset + ".*").ToList();

            // The remote folder is the part of the local path after a fixed folder name; a path
            // without it leaves no element 1, and the exception ends the run in RunBackup's catch.
            var ftpPath = uploadPath.Split(new[] { "TERRA Cloud Backup" }, StringSplitOptions.None)[1];

            foreach (string file in filesToUpload)
            {
                var progress = new Progress<FtpProgress>(x =>
                {
                    // FluentFTP reports a negative progress when the total size is unknown, so the
                    // bar becomes indeterminate.
                    if (x.Progress < 0)
                    {
                        ProgressDialogController.SetIndeterminate();
                    }
                    else
                    {
                        // FluentFTP reports percent, while the dialog takes a fraction: 45 becomes
                        // 0.45.
                        ProgressDialogController.SetProgress(x.Progress / 100);
                    }

                    // The ETA is shown as hours, minutes and seconds, for example 00:03:15.
                    ProgressDialogController.SetMessage($"{Resources.Message_PleaseWaitForFileUpload}: {Path.GetFileName(file)}\r\n\r\n{Resources.UploadSpeed}: {x.TransferSpeedToString()}\r\n{Resources.ETA}: {x.ETA.ToString("hh\\:mm\\:ss")}");
                });

                string safesetFile = Path.GetFileName(file); //for ftp subdirectory, multiple directories separated by backslash
                ProgressDialogController.SetMessage($"{Resources.Message_PleaseWaitForFileUpload}: {Path.GetFileName(file)}");
                // The remote name is the remote folder, a backslash and the local file name;
                // existing remote files are overwritten, missing folders are created, and the
                // transfer is verified by checksum.
                await ftpClient.UploadFileAsync(file, ftpPath + "\\" + safesetFile, FtpRemoteExists.Overwrite, true, FtpVerify.OnlyChecksum, progress).ConfigureAwait(false);
            }

            // Disconnects only if the client is still connected after the loop.
            if (ftpClient.IsConnected)
            {
                await ftpClient.DisconnectAsync().ConfigureAwait(false);
            }
        }


        private string _agentInstallPfad;

        public string AgentInstallPfad
        {
            get
            {
                return this._agentInstallPfad;
            }

            set
            {
                this._agentInstallPfad = value;
                this.NotifyOfPropertyChange(() => this.AgentInstallPfad);
            }
        }

        public void GetInstallPfad()
        {
            // Runs on a thread-pool task, so the folder becomes known some time after activation
            // returns.
            Task.Run(() =>
            {
                // Opens the 64-bit view explicitly, so the agent's key is found even when this
                // process runs as 32-bit.
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey subKey = localKey.OpenSubKey(@"SOFTWARE\EVault\InfoStage\Agent"))
                    {
                        // OpenSubKey returns null for a missing key; the null-conditional covers
                        // that and a missing value alike.
                        if (subKey?.GetValue("ClientDataDir") != null)
                        {
                            AgentInstallPfad = subKey.GetValue("ClientDataDir").ToString();
                        }
                        else
                        {
                            // Fixed text for a missing entry; it names no existing folder, so the
                            // scans below find no files in it.
                            AgentInstallPfad = @"nicht da";
                        }
                    }
                }

                // Runs only after the folder value is set, inside the same task.
                getVVCDateien();
            });
        }

        private string _jobAngelegtVisible;

        public string JobAngelegtVisible
        {
            get
            {
                return this._jobAngelegtVisible;
            }

            set
            {
                this._jobAngelegtVisible = value;
                this.NotifyOfPropertyChange(() => this.JobAngelegtVisible);
            }
        }

        public void TestVisible()
        {
            Task.Run(() =>
            {
                // Polls every five seconds while no job file exists; if the value isn't "Visible"
                // when checked, the loop is skipped and the reload below runs at once.
                while (JobAngelegtVisible == "Visible")
                {
                    System.Threading.Thread.Sleep(5000);
                    // Read anew on each pass, so a folder that appears later is picked up.
                    DirectoryInfo di = new DirectoryInfo(AgentInstallPfad);
                    int VVCDatein = 0;

                    foreach (FileInfo fiTemp in di.Exists ? di.GetFiles() : new FileInfo[0])
                    {
                        // Counts names containing "vvc" in lowercase, so "Job1.vvc" counts,
                        // "Global.vvc" is excluded and "Job1.VVC" doesn't count.
                        if (fiTemp.Name.Contains("vvc"))
                        {
                            if (!fiTemp.Name.Contains("Global.vvc"))
                            {
                                VVCDatein++;
                            }
                        }
                    }

                    if (VVCDatein < 1)
                    {
                        // Writing "Visible" keeps the loop running; the first pass that finds a
                        // job file writes "Hidden" and ends it.
                        JobAngelegtVisible = "Visible";
                    }
                    else
                    {
                        JobAngelegtVisible = "Hidden";
                    }
                }

                // Once a job file exists, server and jobs are loaded again from the service, on
                // this background task.
                this.Server = this.GetServerFromAgent();
                this.Jobs = new BindableCollection<Job>(this.GetJobsFromAgent());
                this.SelectedJob = this.Jobs.FirstOrDefault();
                foreach (var job in this.Jobs)
                {
                    // Same wiring as OnActivatedAsync, because the jobs here are new objects.
                    job.PropertyChanged += (s, e) =>
                    {
                        this.NotifyOfPropertyChange("StepOneCompleted");
                        this.NotifyOfPropertyChange("StepOneForeground");
                        this.NotifyOfPropertyChange("StepOneEnabled");

                        this.NotifyOfPropertyChange("StepTwoCompleted");
                        this.NotifyOfPropertyChange("StepTwoForeground");

                        this.NotifyOfPropertyChange("StepThreeCompleted");
                        this.NotifyOfPropertyChange("StepThreeForeground");
                        this.NotifyOfPropertyChange("StepThreeTitleText");
                        this.NotifyOfPropertyChange("StepThreeEnabled");

                        this.NotifyOfPropertyChange("StepFourCompleted");
                        this.NotifyOfPropertyChange("StepFourForeground");
                        this.NotifyOfPropertyChange("StepFourEnabled");
                        this.NotifyOfPropertyChange("BackupCompleted");
                    };
                    job.PropertyChanged += this.OnIsCheckedPropertyChanged;
                }
            });
        }

        public void getVVCDateien()
        {
            // Each scan counts in its own variable, so scans running at the same time don't mix.
            int VVCDatein = 0;

            // A single scan on a thread-pool task, using the folder value current when the task
            // starts.
            Task.Run(() =>
            {
                DirectoryInfo di = new DirectoryInfo(AgentInstallPfad);

                // A missing folder, as with no agent installed ("nicht da"), holds no job file.
                foreach (FileInfo fiTemp in di.Exists ? di.GetFiles() : new FileInfo[0])
                {
                    if (fiTemp.Name.Contains("vvc"))
                    {
                        if (!fiTemp.Name.Contains("Global.vvc"))
                        {
                            VVCDatein++;
                        }
                    }
                }

                if (VVCDatein < 1)
                {
                    // Set before TestVisible starts, so its loop condition holds and polling
                    // begins.
                    JobAngelegtVisible = "Visible";
                    this.TestVisible();
                }
                else
                {
                    JobAngelegtVisible = "Hidden";
                }
            });
        }
    }
}
