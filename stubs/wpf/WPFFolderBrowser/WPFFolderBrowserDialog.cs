// Stand-in for WPFFolderBrowser's dialog, which is not served: it hands on to Windows Forms'
// FolderBrowserDialog.
namespace WPFFolderBrowser
{
    using System.Windows.Forms;

    /// <summary>
    /// Lets the user choose a folder.
    /// </summary>
    public class WPFFolderBrowserDialog
    {
        /// <summary>
        /// The folder the dialog starts in.
        /// </summary>
        public string InitialDirectory { get; set; }

        /// <summary>
        /// The chosen folder.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Shows the dialog; true when a folder was chosen.
        /// </summary>
        public bool? ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = this.InitialDirectory })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }

                this.FileName = dialog.SelectedPath;
                return true;
            }
        }
    }
}
