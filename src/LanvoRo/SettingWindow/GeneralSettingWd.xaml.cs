/*
 * A settings window and a static reader share one JSON file at AcadAppFolder.AcadCmd. The
 * constructor sets defaults and then lets ReadJson overwrite them from the file. Any read failure
 * is swallowed, so the defaults stay. Saving calls WriteJSon and then Close, and the close handler
 * calls WriteJSon again.
 */
using System;
using LanvoRo.Resources;
using Newtonsoft.Json;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using MaterialDesignThemes.Wpf;

namespace LanvoRo.SettingWindow;

public partial class GeneralSettingWd
{
    /// <summary>
    /// Serialized by its public field names; a field missing from the JSON comes back as false.
    /// </summary>
    public class GarvoRio
    {
        public bool MergeLayers;
        public bool AutoAudit;
        public bool GenSheetSetManager;
        public bool ShowSettings;
        public bool FreezeVp;
    }

    /// <summary>
    /// Set from the saved settings by JsonSetting.ReadJson; the window has no box for it.
    /// </summary>
    public static bool FreezeVp;

    /// <summary>
    /// Reads the saved settings without opening the window.
    /// </summary>
    public static class JsonSetting
    {
        /// <summary>
        /// Reads only FreezeVp. A missing file, bad JSON or a JSON null ends in the empty catch, so
        /// FreezeVp keeps its previous value.
        /// </summary>
        public static void ReadJson()
        {
            try
            {
                FreezeVp = JsonConvert.DeserializeObject<GarvoRio>(File.ReadAllText(AcadAppFolder.AcadCmd)).FreezeVp;
            }
            catch (Exception)
            {
            }
        }
    }
    public bool MergeLayers { get; set; }
    public bool AutoAudit { get; set; }
    public bool GenSheetSetManager { get; set; }
    public bool ShowSettings { get; set; }
    private readonly MNConstraint mlaConstraint = new ();
    public GeneralSettingWd()
    {
        InitializeComponent();
        ShadowAssist.SetShadowDepth(this, ShadowDepth.Depth0);
        DataContext = this;
        Icon = new BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, "About.ico")));
        MainWindow.Title = "SETTINGS - VER: " + Auth.InitializeUtils.AssemVersion;
        // These defaults are set before ReadJson so they survive when the file cannot be read;
        // ShowSettings defaults to false.
        MergeLayers = true;
        AutoAudit = true;
        GenSheetSetManager = true;
        ReadJson();
    }
    
    private void SaveSettingsClick(object sender, RoutedEventArgs e)
    {
        WriteJSon();
        Close();
    }

    /// <summary>
    /// Persists the current values on close, so a close through the Cancel button also writes the
    /// file.
    /// </summary>
    private void GeneralSettingsWD_OnClosed(object sender, EventArgs e)
    {
        WriteJSon();
    }

   

    private void ResetData_btn(object sender, RoutedEventArgs e)
    {
        var okReset = System.Windows.Forms.MessageBox.Show("Reset plugin data will remove all data!", string.Empty,
            System.Windows.Forms.MessageBoxButtons.YesNo,
            System.Windows.Forms.MessageBoxIcon.Error);
        // Only a Yes answer creates ClearContentSaveFiles; the object is not kept.
        if (okReset == System.Windows.Forms.DialogResult.Yes)
        {
            new ClearContentSaveFiles();
        }
    }

    /// <summary>
    /// Overwrites all four properties at once. A missing file or a JSON null leaves every property
    /// unchanged.
    /// </summary>
    public void ReadJson()
    {
        try
        {
            var jsonString = File.ReadAllText(AcadAppFolder.AcadCmd);
            var settings = JsonConvert.DeserializeObject<GarvoRio>(jsonString);
            MergeLayers = settings.MergeLayers;
            AutoAudit = settings.AutoAudit;
            GenSheetSetManager = settings.GenSheetSetManager;
            ShowSettings = settings.ShowSettings;
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Replaces the whole file and has no exception handling, so a write failure reaches the
    /// calling handler.
    /// </summary>
    public void WriteJSon()
    {
        var settings = new GarvoRio
        {
            MergeLayers = MergeLayers,
            AutoAudit = AutoAudit,
            GenSheetSetManager = GenSheetSetManager,
            ShowSettings = ShowSettings,
        };
        var json = JsonConvert.SerializeObject(settings, Newtonsoft.Json.Formatting.Indented);
        File.WriteAllText(LanvoRo.Resources.AcadAppFolder.AcadCmd, json);
    }

    private void Cancel_btn(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
