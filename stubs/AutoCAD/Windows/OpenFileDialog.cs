// Stand-in for the AutoCAD .NET API (host not available here).
using System;

namespace Autodesk.AutoCAD.Windows;

/// <summary>The host's file-open dialog, shown through WPF's own dialog.</summary>
public class OpenFileDialog
{
    [Flags]
    public enum OpenFileDialogFlags
    {
        AllowMultiple = 1
    }

    private readonly Microsoft.Win32.OpenFileDialog _dialog;

    /// <param name="extension">Semicolon-separated extensions, e.g. "dwg" or "dwg;dxf".</param>
    public OpenFileDialog(string title, string defaultName, string extension, string dialogName, OpenFileDialogFlags flags)
    {
        var patterns = string.Join(";", Array.ConvertAll(extension.Split(';', StringSplitOptions.RemoveEmptyEntries), e => "*." + e.Trim()));
        _dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = title,
            FileName = defaultName,
            Filter = patterns.Length == 0 ? "All files|*.*" : $"{patterns}|{patterns}",
            Multiselect = flags.HasFlag(OpenFileDialogFlags.AllowMultiple)
        };
    }

    public bool? ShowModal() => _dialog.ShowDialog();

    public string[] GetFilenames() => _dialog.FileNames;
}
