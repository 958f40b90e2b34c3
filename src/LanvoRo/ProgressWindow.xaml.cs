using System.Windows;

namespace LanvoRo;

/// <summary>
///     Interaction logic for ProgressWindow.xaml
/// </summary>
public partial class ProgressWindow : Window
{
    /// <summary>
    /// Callers fill TbProgress and ProgressBar by name; the bar runs from 0 to 100.
    /// </summary>
    public ProgressWindow()
    {
        InitializeComponent();
    }
}
