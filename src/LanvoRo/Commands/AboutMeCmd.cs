using AboutMe.Lib;
using Autodesk.AutoCAD.ApplicationServices.Core;

namespace LanvoRo.Commands;

/// <summary>
/// Opens the About window with no licence check.
/// </summary>
public class AboutMeCmd : ICadCommand
{
    public override void Execute()
    {
        Application.ShowModelessWindow(Application.MainWindow.Handle, new AboutWPFWindow(new AboutVm()));
    }
}
