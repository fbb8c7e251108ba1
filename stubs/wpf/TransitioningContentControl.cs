// Stand-in for MahApps.Metro's TransitioningContentControl, which is not served: a plain content
// control, without the transition. The assembly maps MahApps.Metro's XAML namespace here.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// Shows its content.
    /// </summary>
    public class TransitioningContentControl : ContentControl
    {
    }
}
