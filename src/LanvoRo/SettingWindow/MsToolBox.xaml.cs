/*
 * A toolbox window in which each button runs one drawing tool and then closes the window.
 */
using System;
using LanvoRo.Commands;
using RvtSheetsToDWG.OtherTools;
using LanvoRo.Resources;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using MaterialDesignThemes.Wpf;

namespace LanvoRo.SettingWindow;

public partial class MsToolBox
{
    private readonly MNConstraint mlaConstraint = new ();
    public MsToolBox(bool auth)
    {
        InitializeComponent();
        ShadowAssist.SetShadowDepth(this, ShadowDepth.Depth0);
        DataContext = this;
        Icon = new BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, "About.ico")));
        MainWindow.Title = "TOOLBOX - VER: " + Auth.InitializeUtils.AssemVersion;
    }

    private void SetLayout_btn(object sender, RoutedEventArgs e)
    {
        // The tool runs to completion before Close, so the window stays open while it works.
        new ExtentsLayout().SetExtentsLayouts();
        Close();
    }

    private void ExportLayerInfo_btn(object sender, RoutedEventArgs e)
    {
        // The ExportLayers object is created and not kept.
        new ExportLayers();
        Close();
    }

    private void ChangeObjectColor_btn(object sender, RoutedEventArgs e)
    {
        new ChangeEntityColor().ChangeEntityColorToLayerColor();
        Close();
    }
}
