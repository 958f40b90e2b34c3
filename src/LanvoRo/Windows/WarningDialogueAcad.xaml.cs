/*
 * Shows a modal warning with four buttons. Three of them close it with DialogResult true and
 * record which was pressed in the static WarningResultNumber: 1 for restart, 2 for continue, 3 for
 * model. Cancel closes with false and leaves WarningResultNumber unchanged. Because of that,
 * callers must check DialogResult before trusting the number.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using MaterialDesignThemes.Wpf;
using LanvoRo.Properties;
using LanvoRo.Resources;

namespace LanvoRo.Windows;

/// <summary>
///     Interaction logic for WarningDialogueAcad.xaml
/// </summary>
public partial class WarningDialogueAcad : Window, INotifyPropertyChanged
{
    public static int WarningResultNumber;
    private readonly MNConstraint mlaConstraint = new();

    public WarningDialogueAcad()
    {
        InitializeComponent();
        // Depth0 removes the MaterialDesign drop shadow from the window.
        ShadowAssist.SetShadowDepth(this, ShadowDepth.Depth0);
        Icon = mlaConstraint.IconWindow;
    }

    private void btnRestart_Click(object sender, RoutedEventArgs e)
    {
        WarningResultNumber = 1;
        DialogResult = true;
    }

    private void btnModel_Click(object sender, RoutedEventArgs e)
    {
        WarningResultNumber = 3;
        DialogResult = true;
    }

    private void btnContinue_Click(object sender, RoutedEventArgs e)
    {
        WarningResultNumber = 2;
        DialogResult = true;
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
