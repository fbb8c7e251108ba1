// Stand-in for MahApps.Metro's DialogCoordinator, which is not served: the progress dialog is a
// small window, the message a message box, both shown on the application's UI thread.
namespace MahApps.Metro.Controls.Dialogs
{
    using System.Threading.Tasks;
    using System.Windows;

    /// <summary>
    /// Shows dialogs on the application's UI thread, from any thread.
    /// </summary>
    public class DialogCoordinator : IDialogCoordinator
    {
        /// <inheritdoc />
        public Task<ProgressDialogController> ShowProgressAsync(object context, string title, string message)
        {
            return Application.Current.Dispatcher.InvokeAsync(() => new ProgressDialogController(title, message)).Task;
        }

        /// <inheritdoc />
        public Task ShowMessageAsync(object context, string title, string message)
        {
            return Application.Current.Dispatcher.InvokeAsync(() => MessageBox.Show(Application.Current.MainWindow, message, title)).Task;
        }
    }
}
