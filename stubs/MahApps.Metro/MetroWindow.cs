// Stand-in for MahApps.Metro (not served by this machine's registry): the window and progress bar
// that the add-in's XAML names, as plain WPF controls. See README.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty ShowTitleBarProperty =
            DependencyProperty.Register(nameof(ShowTitleBar), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public bool ShowTitleBar
        {
            get => (bool)GetValue(ShowTitleBarProperty);
            set => SetValue(ShowTitleBarProperty, value);
        }
    }

    public class MetroProgressBar : ProgressBar
    {
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    // Imported by the add-in, which uses no type from it; a namespace stands in metadata only
    // through a type.
    internal static class NamespaceMarker
    {
    }
}
