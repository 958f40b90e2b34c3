/*
 * MsSettingsMla records "General Options" as its command name and opens GeneralSettingWd
 * modelessly, with no loading window or licence check.
 */
using LanvoRo.Auth;
using LanvoRo.Commands;
using LanvoRo.SettingWindow;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;

namespace LanvoRo.Commands;

public class GeneralSettings : ICadCommand
{
    [CommandMethod("MsSettingsMla")]
    public override void Execute()
    {
        GetWebContent.CommandName = "General Options";
        var settingsWd = new GeneralSettingWd();
        Application.ShowModelessWindow(Application.MainWindow.Handle, settingsWd);
    }
}
