using System.Windows.Controls;

namespace welviBex.Backup.InitialBackup.Views
{
    /// <summary>
    /// Interaction logic for HomeView.xaml
    /// </summary>
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// Layout only; the buttons have no Click handlers here.
        /// </summary>
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
