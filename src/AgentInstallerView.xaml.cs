/*
 * Code-behind for a control that copies password entries into text boxes on a button click and
 * opens a licence window.
 */
using System.Windows;
using System.Windows.Controls;

namespace welviBex.Backup.InitialBackup.Views
{
    /// <summary>
    /// Interaction logic for AgentInstallerView.xaml
    /// </summary>
    public partial class AgentInstallerView : UserControl
    {
        public AgentInstallerView()
        {
            InitializeComponent();
        }

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
                // Each text box gets a snapshot taken at click time; later password edits show
                // only after another click.
                this.FakeSchlüssel2.Text = this.DEFAULT.Password;
                this.FakePwBox.Text = this.PasswordBox.Password;
                this.FakeSchlüssel3.Text = this.DEFAULT2.Password;
        }

        /// <summary>
        /// Opens the licence window over this view's window.
        /// </summary>
        private void LizenzShowClick(object sender, RoutedEventArgs e)
        {
            // Show is modeless, so this view stays usable meanwhile.
            new Lizenz { Owner = Window.GetWindow(this) }.Show();
        }
       
    }
}
