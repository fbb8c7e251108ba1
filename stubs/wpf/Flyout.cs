// Stand-in for MahApps.Metro's Flyout, which is not served: a content control shown only while
// IsOpen is true, raising IsOpenChanged when IsOpen changes.
namespace MahApps.Metro.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A panel that is shown while IsOpen is true.
    /// </summary>
    public class Flyout : ContentControl
    {
        /// <summary>
        /// Identifies the IsOpen dependency property.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen),
            typeof(bool),
            typeof(Flyout),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        /// <summary>
        /// Identifies the IsOpenChanged routed event.
        /// </summary>
        public static readonly RoutedEvent IsOpenChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(IsOpenChanged),
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(Flyout));

        public Flyout()
        {
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Raised when IsOpen changes.
        /// </summary>
        public event RoutedEventHandler IsOpenChanged
        {
            add
            {
                this.AddHandler(IsOpenChangedEvent, value);
            }

            remove
            {
                this.RemoveHandler(IsOpenChangedEvent, value);
            }
        }

        /// <summary>
        /// Whether the flyout is shown.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return (bool)this.GetValue(IsOpenProperty);
            }

            set
            {
                this.SetValue(IsOpenProperty, value);
            }
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var flyout = (Flyout)d;
            flyout.Visibility = flyout.IsOpen ? Visibility.Visible : Visibility.Collapsed;
            flyout.RaiseEvent(new RoutedEventArgs(IsOpenChangedEvent, flyout));
        }
    }
}
