// Stand-in for Ookii.Dialogs.Wpf (not served by this machine's registry): the folder picker,
// handing on to WPF's own OpenFolderDialog. See README.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public bool Multiselect { get; set; }

        public string[] SelectedPaths { get; private set; } = [];

        public bool? ShowDialog()
        {
            var dialog = new OpenFolderDialog { Multiselect = Multiselect };
            var result = dialog.ShowDialog();
            if (result == true) SelectedPaths = dialog.FolderNames;
            return result;
        }
    }
}
