// Stand-in for MahApps.Metro's ProgressDialogController, which is not served: a small window with
// title, message and progress bar, updated from any thread.
namespace MahApps.Metro.Controls.Dialogs
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Controls an open progress dialog.
    /// </summary>
    public class ProgressDialogController
    {
        private readonly Window window;
        private readonly TextBlock messageText;
        private readonly ProgressBar progressBar;

        internal ProgressDialogController(string title, string message)
        {
            this.messageText = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10) };
            this.progressBar = new ProgressBar { Maximum = 1, Height = 16, Margin = new Thickness(10) };
            var panel = new StackPanel();
            panel.Children.Add(this.messageText);
            panel.Children.Add(this.progressBar);
            this.window = new Window
            {
                Title = title,
                Content = panel,
                Width = 450,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            this.window.Show();
        }

        /// <summary>
        /// Sets the dialog's title.
        /// </summary>
        public void SetTitle(string title)
        {
            this.Invoke(() => this.window.Title = title);
        }

        /// <summary>
        /// Sets the dialog's message.
        /// </summary>
        public void SetMessage(string message)
        {
            this.Invoke(() => this.messageText.Text = message);
        }

        /// <summary>
        /// Shows a progress from 0 to 1.
        /// </summary>
        public void SetProgress(double value)
        {
            this.Invoke(() =>
            {
                this.progressBar.IsIndeterminate = false;
                this.progressBar.Value = value;
            });
        }

        /// <summary>
        /// Shows a progress whose end is unknown.
        /// </summary>
        public void SetIndeterminate()
        {
            this.Invoke(() => this.progressBar.IsIndeterminate = true);
        }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        public Task CloseAsync()
        {
            return this.window.Dispatcher.InvokeAsync(this.window.Close).Task;
        }

        private void Invoke(Action action)
        {
            this.window.Dispatcher.BeginInvoke(action);
        }
    }
}
