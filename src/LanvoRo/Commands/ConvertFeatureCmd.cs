/*
 * MsConvertFeature shows a loading window, runs the licence check and closes the window whatever
 * the result. On success it opens ConvertFeaturesWd modelessly, so the command ends while that
 * window stays open.
 */
using LanvoRo.Auth;
using LanvoRo.ConvertEntity;
using LanvoRo.Windows;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;

namespace LanvoRo.Commands;

public class ConvertFeatureCmd : ICadCommand
{
    [CommandMethod("MsConvertFeature")]
    public override void Execute()
    {
        var loading = new LoadingWpf();
        Application.ShowModelessWindow(Application.MainWindow.Handle, loading);
        
        var utils = new InitializeUtils();
        var validate = utils.Authentication();
        if (!validate)
        {
            loading.Close();
            return;
        }
        loading.Close();
        
        var configWd = new ConvertFeaturesWd();
        Application.ShowModelessWindow(Application.MainWindow.Handle, configWd);
    }
}
