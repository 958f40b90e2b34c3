/*
 * MsPlotDevices shows a loading window and closes it at once, then opens PrinterSettingsWd as a
 * modal dialog. No licence check or command name is involved.
 */
using LanvoRo.Windows;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;

namespace LanvoRo.Commands;

public class ListPlotDevices : ICadCommand
{
    [CommandMethod("MsPlotDevices")]
    public override void Execute()
    {
        var loading = new LoadingWpf { GuideText = { Text = "Setup Printer/Plotter" } };
        Application.ShowModelessWindow(Application.MainWindow.Handle, loading);
        loading.Close();
        var printerSettingsWd = new PrinterSettingsWd();
        printerSettingsWd.ShowDialog();
    }
}
