/*
 * Code-behind for the job list. It forwards the step buttons to the JobViewModel held in
 * DataContext and handles keyboard use of the Jobs grid. Space toggles the selected job's check
 * mark. The element that last had focus is remembered so that focus can return to it when the
 * backup flyout opens or closes.
 */
#region using
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using MahApps.Metro.Controls;
using welviBex.Backup.InitialBackup.Models;
using welviBex.Backup.InitialBackup.ViewModels;
#endregion

namespace welviBex.Backup.InitialBackup.Views
{
    /// <summary>
    /// Interaction logic for JobView.xaml
    /// </summary>
    public partial class JobView
    {
        bool backupFlyoutIsOpen;
        /// <summary>
        /// Filled when the jobs grid previews losing focus; used by BackupFlyoutIsOpenChanged to
        /// restore focus.
        /// </summary>
        IInputElement lastFocusedElement;

        public JobView()
        {
            InitializeComponent();
            // Moving focus to the next element in tab order once the view has loaded lets the
            // keyboard work without a first click.
            this.Loaded += (sender, e) => this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        void JobsPreviewKeyUp(object sender, KeyEventArgs e)
        {
            var _vm = this.DataContext as JobViewModel;
            // Handled keeps the Space key-up from being processed any further after the check mark
            // has been toggled.
            if (_vm != null && _vm.SelectedJob != null && (e.Key == Key.Space)) {
              _vm.SelectedJob.IsChecked = !_vm.SelectedJob.IsChecked;
              e.Handled = true;
            }
        }

        void JobsPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The preview event fires before focus moves, so FocusedElement is still the element
            // that is losing focus.
            lastFocusedElement = Keyboard.FocusedElement;
        }

        void BackupFlyoutIsOpenChanged(object sender, System.Windows.RoutedEventArgs e)
        {
          var fly = sender as Flyout;
          backupFlyoutIsOpen = fly.IsOpen;
          // Focus is restored on both opening and closing, because the same handler receives every
          // IsOpen change.
          Keyboard.Focus(lastFocusedElement);
      }

        private void Jobs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        void OpenBrowseFolderDialogClick(object sender, RoutedEventArgs e)
        {
            // A direct cast throws if DataContext is not a JobViewModel, unlike the "as" check in
            // JobsPreviewKeyUp.
            var _vm = (JobViewModel)this.DataContext;
            _vm.OpenBrowseFolderDialog(_vm.SelectedJob);
        }

        void StepOneClick(object sender, RoutedEventArgs e)
        {
            var _vm = (JobViewModel)this.DataContext;
            // This cast requires Jobs to actually be a BindableCollection<Job> at runtime;
            // otherwise it throws InvalidCastException.
            _vm.OpenBrowseFolderDialogStepOne((BindableCollection<Job>)_vm.Jobs);
        }

        void StepThreeClick(object sender, RoutedEventArgs e)
        {
            var _vm = (JobViewModel)this.DataContext;
            _vm.OpenFtpCredentialsDialog((BindableCollection<Job>)_vm.Jobs);
        }

        /// <summary>
        /// Runs the backup of the checked jobs in the grid's row order.
        /// </summary>
        void StepFourClick(object sender, RoutedEventArgs e)
        {
            ((JobViewModel)this.DataContext).RunBackup(this.Jobs.Items);
        }

    }
}
