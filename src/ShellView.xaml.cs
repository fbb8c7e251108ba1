using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace welviBex.Backup.InitialBackup.Views
{
    /// <summary>
    /// Interaction logic for ShellView.xaml
    /// </summary>
    public partial class ShellView : UserControl
    {
        /// <summary>
        /// The navigation buttons share one group, so only one stays checked.
        /// </summary>
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
