/*
 * MsBindRaster runs the licence check behind a loading window and records "BindRaster" as its
 * command name. It then opens ConvertRasterWd as a modal dialog with a new RasterToOLE instance,
 * so the command waits until the dialog closes.
 */
using LanvoRo.Auth;
using LanvoRo.RasterToOle;
using LanvoRo.Windows;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;

namespace LanvoRo.Commands;

public class RasterToOleCmd : ICadCommand
{
    [CommandMethod("MsBindRaster")]
    public override void Execute()
    {
        var loading = new LoadingWpf { GuideText = { Text = "Convert raster images to OLE" } };
        Application.ShowModelessWindow(Application.MainWindow.Handle, loading);
        
        var utils = new InitializeUtils();
        var validate = utils.Authentication();
        if (!validate)
        {
            loading.Close();
            return;
        }
        
        loading.Close();

        GetWebContent.CommandName = "BindRaster";
        
        var convertWd = new ConvertRasterWd(new RasterToOLE());
        convertWd.ShowDialog();
    }
}
