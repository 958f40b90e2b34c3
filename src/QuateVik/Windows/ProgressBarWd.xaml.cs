/*
 * Code-behind for a progress window that stretches to the primary screen's width; the sheet name
 * lives in a static field, so every instance reads the value last set by any of them.
 */
using System.ComponentModel;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;

namespace QuateVik.Windows
{
    public partial class ProgressBarWd
    {
        private static string _getSheetName;

        public string GetSheetName
        {
            get => _getSheetName;
            set => _getSheetName = value;
        }

        public ProgressBarWd()
        {
            InitializeComponent();
            // PrimaryScreenWidth is in device-independent units, the same units WPF uses for
            // Width.
            var monitorWidth = SystemParameters.PrimaryScreenWidth;
            ProgressWindow.Width = monitorWidth;
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
        }
    }
}
