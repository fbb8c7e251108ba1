// Stand-in for MahApps.Metro's IDialogCoordinator, which is not served.
namespace MahApps.Metro.Controls.Dialogs
{
    using System.Threading.Tasks;

    /// <summary>
    /// Shows dialogs for a view model.
    /// </summary>
    public interface IDialogCoordinator
    {
        /// <summary>
        /// Shows a progress dialog that stays until its controller closes it.
        /// </summary>
        Task<ProgressDialogController> ShowProgressAsync(object context, string title, string message);

        /// <summary>
        /// Shows a message and ends when it is confirmed.
        /// </summary>
        Task ShowMessageAsync(object context, string title, string message);
    }
}
