/*
 * WPF dialog for choosing an AutoCAD plot device and paper size, saved as indented JSON to a
 * settings file. The constructor fills the device list from PlotConfigManager and then restores
 * the printer, size and media from any saved JSON. Changing the printer refills two parallel
 * lists: locale paper names for display and canonical media names at the same indexes. The OK
 * button and the window's closing both write the current choice back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using QuateVik.Lib;
using CustomMn = QuateVik.Lib.CustomMn;
using Newtonsoft.Json;
using RvtSheetsToDWG.Language;
using Exception = System.Exception;


namespace RvtSheetsToDWG.Windows
{
    /// <summary>
    /// Interaction logic for PrinterSettingsWd.xaml
    /// </summary>
    public partial class PrinterSettingsWd
    {
        /// <summary>
        /// Canonical media name restored from the saved file; nothing in this window updates it
        /// when the selection changes.
        /// </summary>
        public string SeMedia;
        /// <summary>
        /// Label that replaces the first device name in PrinterList; choosing it leaves the paper
        /// size list empty.
        /// </summary>
        public static string ByDefault = "By default";
        private CustomAppLanguage _setLanguage;
        private List<string> _printerList = new List<string>();
        private List<string> _paperSizeList = new List<string>();
        private List<string> _mediaList = new List<string>();

        /// <summary>
        /// Shape of the JSON file: Newtonsoft maps these public fields by name, so renaming one
        /// changes the file format and older files leave that field at its default on read.
        /// </summary>
        private class AcadPrinters
        {
            public List<string> Printers;          
            public string SePrinter;
            public List<string> PaperSizeList;
            public List<string> MediaList;
            public string SeSize;
            public string SeMedia;
            public bool TurnOnPrinterSettings;
        }

        public PrinterSettingsWd()
        {
            InitializeComponent();
            DataContext = this;
            MainWindow.Title = @"AUTOCAD PRINTER SETTINGS";

            _setLanguage = new CustomAppLanguage();
            _setLanguage.SetLanguageDictionary(Resources);
            // The device list must exist before ReadPrinterSettings, which checks the saved
            // printer against it.
            ListPlotDevices();
            ReadPrinterSettings();


        }

        void ListPlotDevices()
        {
            PlotConfigInfoCollection plotterList = PlotConfigManager.Devices;
            foreach (PlotConfigInfo plotter in plotterList)
            {
                PrinterList.Add(plotter.DeviceName);
            }
            // Replaces the first reported device name with the ByDefault label, which then becomes
            // the initial selection.
            PrinterList[0] = ByDefault;
            SePrinter = PrinterList.First();
        }

        /// <summary>
        /// The setter notifies bindings; calling Add on the existing list, as ListPlotDevices does,
        /// raises no notification.
        /// </summary>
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
        /// Static, so the chosen size is shared by every instance of this window within the
        /// process.
        /// </summary>
        public static string SeSize { get; set; }

        private void PrinterSets_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // New lists on each change; assigning PaperSizeList notifies bindings, while
            // _mediaList is only a field.
            PaperSizeList = new List<string>();
            _mediaList = new List<string>();
            PlotSettingsValidator psv = PlotSettingsValidator.Current;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // With ByDefault selected, both lists stay empty and the size combo shows the empty
            // list.
            if (SePrinter == ByDefault)
            {
                PrinterSize.ItemsSource = PaperSizeList;
                return;
            }

            using (PlotSettings ps = new PlotSettings(true))
            {
                PlotSettingsValidator plotSetVal = PlotSettingsValidator.Current;

                // Points the temporary PlotSettings at the selected device so the media queries
                // below return that device's sizes.
                plotSetVal.SetPlotConfigurationName(ps, SePrinter, null);

                // i keeps each locale name at the index of its canonical name, e.g. canonical
                // entry 2 yields locale name 2, keeping PaperSizeList and _mediaList parallel.
                int i = 0;
                foreach (string name in plotSetVal.GetCanonicalMediaNameList(ps))
                {
                    PaperSizeList.Add(plotSetVal.GetLocaleMediaName(ps, i));
                    _mediaList.Add(name);
                    i++;
                }
                PrinterSize.ItemsSource = PaperSizeList;
            }

            // An earlier size survives a printer change (SeSize is static) only when the new
            // printer has it too.
            if (string.IsNullOrEmpty(SeSize) || !PaperSizeList.Contains(SeSize))
            {
                SeSize = PaperSizeList.FirstOrDefault();
                PrinterSize.SelectedItem = SeSize;
            }
        }
        
        

        void WritePrinterSettings()
        {
            AcadPrinters printers = new AcadPrinters();
            printers.Printers = PrinterList;
            printers.SePrinter = SePrinter;
            printers.PaperSizeList = PaperSizeList;
            printers.SeSize = SeSize;
            printers.MediaList = _mediaList;
            printers.TurnOnPrinterSettings = false;
            // The chosen size's index picks the canonical name from the parallel list; if the size
            // is absent, SeMedia stays null in the JSON.
            if (!string.IsNullOrEmpty(SeSize) && PaperSizeList.IndexOf(SeSize) >= 0)
            {
                printers.SeMedia = _mediaList[PaperSizeList.IndexOf(SeSize)];
            }
            var json = JsonConvert.SerializeObject(printers, Formatting.Indented);
            // Overwrites the whole file on every save.
            File.WriteAllText(CustomMn.AcadAppFolder.PrinterSettings, json);
        }
        
        private void ReadPrinterSettings()
        {
            try
            {
                // A missing file, unreadable text or JSON that deserializes to null ends in the
                // catch, leaving the values set by ListPlotDevices.
                string jsonSettings = File.ReadAllText(CustomMn.AcadAppFolder.PrinterSettings);
                AcadPrinters settings = JsonConvert.DeserializeObject<AcadPrinters>(jsonSettings);
                SePrinter = settings.SePrinter;
                // A saved printer that is no longer listed falls back to the first entry, and size
                // and media take the first entries of the lists as they stand at this point.
                if (PrinterList.Contains(SePrinter))
                {
                    SeSize = settings.SeSize;
                    SeMedia = settings.SeMedia;
                }
                else
                {
                    SePrinter = PrinterList.First();
                    SeSize = PaperSizeList.FirstOrDefault();
                    SeMedia = _mediaList.FirstOrDefault();
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Saves, then sets DialogResult; on a dialog this closes it, which also runs the Closing
        /// handler below.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            WritePrinterSettings();
            DialogResult = true;
        }

        /// <summary>
        /// Saves on every close, including the title-bar button, so the current choice is kept even
        /// without OK.
        /// </summary>
        private void PrinterSettingsWd_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WritePrinterSettings();
        }
    }
}
