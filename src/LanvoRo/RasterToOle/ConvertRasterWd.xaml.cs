/*
 * Settings window for raster conversion that shares one RasterToOLE object with its bindings and
 * keeps three of its flags in a JSON file. The constructor binds the object and then loads saved
 * flags into it. OK calls BindRaster, saves the flags and closes. The Closed handler saves as
 * well, so any close that keeps that handler writes the file, and Cancel removes it before
 * closing.
 */
using System;
using System.IO;
using LanvoRo.Resources;
using Newtonsoft.Json;

namespace LanvoRo.RasterToOle
{
    public partial class ConvertRasterWd
    {
        private RasterToOLE _ole;

        public ConvertRasterWd(RasterToOLE ole)
        {
            InitializeComponent();

            DataContext = ole;
            _ole = ole;

            MainWindow.Title = "CONVERT IMAGES TO OLD OBJECTS";
            // Runs after DataContext is set, so the loaded flags go into the object the window is
            // bound to.
            ReadJson();
        }

        /// <summary>
        /// The Closed handler writes again, so OK saves twice. Closing the window by its own
        /// button also saves the current values; Cancel does not.
        /// </summary>
        private void SaveSettingsClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _ole.BindRaster();
            WriteJSon();
            Close();
        }

        private void GeneralSettingsWD_OnClosed(object sender, EventArgs e)
        {
            WriteJSon();
        }

        public void ReadJson()
        {
            // A missing, unreadable or malformed file (including JSON "null", which makes settings
            // null) is swallowed, and _ole keeps the flags it already had.
            try
            {
                var json = File.ReadAllText(AcadAppFolder.OleCmd);
                var settings = JsonConvert.DeserializeObject<GarvoRio>(json);

                _ole.ConvertInLayout = settings.ConvertInLayout;
                _ole.ConvertInModel = settings.ConvertInModel;
                _ole.Explode = settings.Explode;
            }
            catch (Exception)
            {
            }
        }

        public void WriteJSon()
        {
            var settings = new GarvoRio
            {
                ConvertInLayout = _ole.ConvertInLayout,
                ConvertInModel = _ole.ConvertInModel,
                Explode = _ole.Explode,
            };
            var json = JsonConvert.SerializeObject(settings, Formatting.Indented);
            // Overwrites the whole file with only these three flags.
            File.WriteAllText(AcadAppFolder.OleCmd, json);
        }

        private void Cancel_btn(object sender, System.Windows.RoutedEventArgs e)
        {
            // The handler must be removed before Close; otherwise the Closed event would save the
            // flags on Cancel too.
            Closed -= GeneralSettingsWD_OnClosed;
            Close();
        }

        /// <summary>
        /// Json.NET maps these public fields to JSON keys of the same names, and a key missing from
        /// the file leaves its field false.
        /// </summary>
        public class GarvoRio
        {
            public bool ConvertInLayout;
            public bool ConvertInModel;
            public bool Explode;
        }
    }
}
