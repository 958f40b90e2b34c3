/*
 * A WPF launcher for the conversion tools. Each tool button closes this window, writes the chosen
 * command name to the static GetWebContent.CommandName, then opens the matching conversion window
 * as a modeless child of the AutoCAD main window. Cancel only closes the window.
 */
using Autodesk.AutoCAD.Runtime;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.UserInterface;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LanvoRo.Auth;
using LanvoRo.Properties;
using LanvoRo.Resources;
using ConvertText = RvtSheetsToDWG.ConvertEntity.ConvertText;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using TextBox = System.Windows.Controls.TextBox;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.ConvertEntity;

/// <summary>
/// Interaction logic for ConvertFeaturesWd.xaml
/// </summary>
public partial class ConvertFeaturesWd : INotifyPropertyChanged
{
    /// <summary>
    /// Supplies the window icon assigned in the constructor.
    /// </summary>
    readonly MNConstraint mlaConstraint = new MNConstraint();

    public ConvertFeaturesWd()
    {
        InitializeComponent();

        // Depth0 turns off the Material Design shadow on this window.
        MaterialDesignThemes.Wpf.ShadowAssist.SetShadowDepth(this, MaterialDesignThemes.Wpf.ShadowDepth.Depth0);

        Icon = mlaConstraint.IconWindow;
    }

    private void btnLayer_Click(object sender, RoutedEventArgs e)
    {
        // Closing first means this launcher is gone before the chosen tool window opens.
        Close();

        // CommandName is shared static state, and each tool button overwrites it with the name of
        // the conversion it opens.
        GetWebContent.CommandName = "ConvertLayers";
        
        var window = new ConvertLayers();

        // A modeless window leaves the AutoCAD editor usable while the tool window stays open.
        // Parenting it to the main window keeps it tied to AutoCAD.
        Application.ShowModelessWindow(Application.MainWindow.Handle, window);
    }

    private void btnDim_Click(object sender, RoutedEventArgs e)
    {
        Close();

        GetWebContent.CommandName = "ConvertDims";

        var window = new ConvertDims();

        Application.ShowModelessWindow(Application.MainWindow.Handle, window);
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void btnText_Click(object sender, RoutedEventArgs e)
    {
        Close();

        GetWebContent.CommandName = "ConvertText";

        var window = new ConvertText();

        Application.ShowModelessWindow(Application.MainWindow.Handle, window);
    }

    private void btnHatch_Click(object sender, RoutedEventArgs e)
    {
        Close();

        GetWebContent.CommandName = "ConvertHatch";

        var window = new ConvertHatch();

        Application.ShowModelessWindow(Application.MainWindow.Handle, window);
    }

    public event PropertyChangedEventHandler PropertyChanged;
    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        // When no name is passed, CallerMemberName fills in the calling member's name. The
        // null-conditional call skips raising the event when nothing is subscribed.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
