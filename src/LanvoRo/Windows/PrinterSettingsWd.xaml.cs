/*
 * Lets the user pick an AutoCAD plot device and paper size, then saves the choice as indented JSON
 * to AcadAppFolder.PrinterSettings. The constructor lists the installed plot devices and restores
 * the saved printer, size and media. Picking a printer fills two parallel lists. One holds the
 * localized paper names shown to the user and the other holds the canonical media names. The
 * position of a size in the first list gives its media name in the second. Both the OK button and
 * the closing event write the file, so the choice is saved even when the window is closed another
 * way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.PlottingServices;
using LanvoRo.Language;
using LanvoRo.Resources;
using Newtonsoft.Json;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Windows;

/// <summary>
///     Interaction logic for PrinterSettingsWd.xaml
/// </summary>
public partial class PrinterSettingsWd : Window
{
    private readonly CustomAppLanguage _setLanguage;
    public static string ByDefault = "By default";
    private List<string> _paperSizeList = new();
    private List<string> _printerList = new();
    private readonly List<string> _mediaList = new();
    public string SeMedia;

    public PrinterSettingsWd()
    {
        InitializeComponent();
        // Bindings in the XAML resolve against this window's own properties.
        DataContext = this;
        MainWindow.Title = "AUTOCAD PRINTER SETTINGS";

        _setLanguage = new CustomAppLanguage();
        // Merges the translated strings into this window's resources so the XAML can look them up.
        _setLanguage.SetLanguageDictionary(Resources);

        ListPlotDevices();
        ReadPrinterSettings();
    }

    private void ListPlotDevices()
    {
        var plotConfigs = PlotConfigManager.Devices;
        foreach (PlotConfigInfo item in plotConfigs) PrinterList.Add(item.DeviceName);

        // The first device entry is replaced by the "By default" label, which also becomes the
        // initial selection.
        PrinterList[0] = ByDefault;
        SePrinter = PrinterList.First();
    }

    private void PrinterSets_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        PaperSizeList = new List<string>();
        _mediaList.Clear();

        var doc = Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;
        // With "By default" selected, the paper and media lists stay empty and no sizes are
        // offered.
        if (SePrinter == ByDefault) return;
        // PlotSettings(true) creates model-space settings that serve only as a scratch object for
        // querying the selected device's media.
        using (var ps = new PlotSettings(true))
        {
            var psv = PlotSettingsValidator.Current;
            // Sets properties of the PlotSettings
            psv.SetPlotConfigurationName(ps, SePrinter, null);
            // i tracks the position so each localized name lands at the same index as its
            // canonical name. For example, entry 2 of PaperSizeList pairs with entry 2 of
            // _mediaList.
            var i = 0;
            foreach (var item in psv.GetCanonicalMediaNameList(ps))
            {
                PaperSizeList.Add(psv.GetLocaleMediaName(ps, i));
                _mediaList.Add(item);
                i++;
            }

            PrinterSize.ItemsSource = PaperSizeList;
        }

        // SeSize is static, so a size chosen in an earlier window is kept. Only when none exists
        // is the first paper of the new device chosen.
        if (string.IsNullOrEmpty(SeSize)) PrinterSize.SelectedItem = SeSize = PaperSizeList.FirstOrDefault();
    }

    private void WritePrinterSettings()
    {
        var printers = new AcadPrinters();
        printers.Printers = PrinterList;
        printers.SePrinter = SePrinter;
        printers.PaperSizeList = PaperSizeList;
        printers.SeSize = SeSize;
        printers.MediaList = _mediaList;
        printers.TurnOnPrinterSettings = false;
        // The media name is looked up by the size's index in the parallel list. If the size is not
        // in the current list, SeMedia stays unset in the saved data.
        if (!string.IsNullOrEmpty(SeSize) && PaperSizeList.IndexOf(SeSize) >= 0)
            printers.SeMedia = _mediaList[PaperSizeList.IndexOf(SeSize)];

        var data = JsonConvert.SerializeObject(printers, Formatting.Indented);
        File.WriteAllText(AcadAppFolder.PrinterSettings, data);
    }

    private void ReadPrinterSettings()
    {
        try
        {
            var jsonData = File.ReadAllText(AcadAppFolder.PrinterSettings);
            var printers = JsonConvert.DeserializeObject<AcadPrinters>(jsonData);
            SePrinter = printers.SePrinter;
            // The saved size and media are kept only if the saved printer is still installed.
            // Otherwise the code falls back to the first entries.
            if (PrinterList.Contains(SePrinter))
            {
                SeSize = printers.SeSize;
                SeMedia = printers.SeMedia;
            }
            else
            {
                SePrinter = PrinterList.First();
                SeSize = PaperSizeList.First();
                SeMedia = _mediaList.First();
            }
        }
        catch (Exception)
        {
        }
    }

    #region Properties

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public List<string> PrinterList
    {
        get => _printerList;
        set
        {
            _printerList = value;
            OnPropertyChanged("PrinterList");
        }
    }

    public string SePrinter { get; set; }

    public List<string> PaperSizeList
    {
        get => _paperSizeList;
        set
        {
            _paperSizeList = value;
            OnPropertyChanged("PaperSizeList");
        }
    }

    /// <summary>
    /// Static, so the value is shared by every instance and survives between openings of the
    /// window.
    /// </summary>
    public static string SeSize { get; set; }

    #endregion

    #region DataModel

    /// <summary>
    /// Shape of the JSON file. Field names become the JSON keys, so renaming one changes the stored
    /// format.
    /// </summary>
    private sealed class AcadPrinters
    {
        public List<string> MediaList;
        public List<string> PaperSizeList;
        public List<string> Printers;
        public string SeMedia;
        public string SePrinter;
        public string SeSize;
        public bool TurnOnPrinterSettings;
    }

    #endregion

    #region Events

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
        WritePrinterSettings();
        DialogResult = true;
    }

    private void PrinterSettingsWd_OnClosing(object sender, CancelEventArgs e)
    {
        WritePrinterSettings();
    }

    #endregion
}
