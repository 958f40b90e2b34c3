/*
 * MsExportLayers records its command name and constructs an ExportLayers object, without a loading
 * window or licence check.
 */
using LanvoRo.Auth;
using RvtSheetsToDWG.OtherTools;
using Autodesk.AutoCAD.Runtime;

namespace LanvoRo.Commands;

public class ExportLayersCmd : ICadCommand
{
    [CommandMethod("MsExportLayers")]
    public override void Execute()
    {
        
        GetWebContent.CommandName = "ExportLayers";
        new ExportLayers();
        
    }
}
