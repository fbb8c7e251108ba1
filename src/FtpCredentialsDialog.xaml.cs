/*
 * A modal dialog that collects a username and password. Its two properties read and write the
 * input controls directly, so they always reflect what is currently typed. Callers can pre-fill
 * both fields, show the dialog, and then read the values back.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace welviBex.Backup.InitialBackup.Views
{
  /// <summary>
  /// Interaction logic for FtpCredentialsDialog.xaml
  /// </summary>
  public partial class FtpCredentialsDialog : Window
  {
      protected const string IllegalPropertyChangeString = " cannot be changed while dialog is showing";

      public FtpCredentialsDialog()
      {
          InitializeComponent();
      }

      /// <summary>
      /// The chained this() call runs InitializeComponent first, so the text and password controls
      /// exist before the properties write into them.
      /// </summary>
      public FtpCredentialsDialog(string username, string password)
          : this()
      {
          this.Username = username;
          this.Password = password;
      }

      private void DialogOkClick(object sender, RoutedEventArgs e)
      {
          // A blank or whitespace-only field gives false and a filled pair gives true. Setting
          // DialogResult also closes the window, which works only if it was opened with
          // ShowDialog.
          if (string.IsNullOrWhiteSpace(this.UsernameTextBox.Text) || string.IsNullOrWhiteSpace(this.PasswordTextBox.Password))
          {
              this.DialogResult = false;
          }
          else
          {
              this.DialogResult = true;
          }
      }

      private void DialogContentRendered(object sender, EventArgs e)
      {
          // Selecting the text before focusing means typing replaces a pre-filled username instead
          // of appending to it.
          this.UsernameTextBox.SelectAll();
          this.UsernameTextBox.Focus();
      }

      public string Username
      {
          get
          {
              return this.UsernameTextBox.Text;
          }

          set
          {
              this.UsernameTextBox.Text = value;
          }
      }

      public string Password
      {
          get
          {
              return this.PasswordTextBox.Password;
          }

          set
          {
              this.PasswordTextBox.Password = value;
          }
      }
  }
}
