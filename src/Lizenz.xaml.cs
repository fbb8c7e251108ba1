using MahApps.Metro.Controls;
using System.Windows;

namespace welviBex.Backup.InitialBackup.Views
{
    /// <summary>
    /// Interaction logic for Lizenz.xaml
    /// </summary>
    public partial class Lizenz : Window
    {
        /// <summary>
        /// A fixed 600 by 400 window centred on its owner.
        /// </summary>
        public Lizenz()
        {
            InitializeComponent();
        }

    }
}
