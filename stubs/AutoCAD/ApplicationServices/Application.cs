// Stand-in for the AutoCAD .NET API (host not available here).
using System;
using System.IO;
using CoreApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.ApplicationServices;

/// <summary>The host application as the add-in sees it; shares its state with Core.Application.</summary>
public static class Application
{
    public static DocumentCollection DocumentManager => CoreApplication.DocumentManager;

    public static Autodesk.AutoCAD.Windows.Window MainWindow => CoreApplication.MainWindow;

    /// <summary>The host program's automation object.</summary>
    public static object AcadApplication { get; } =
        new HostApplication(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));

    public static void ShowModelessWindow(IntPtr owner, System.Windows.Window window) =>
        CoreApplication.ShowModelessWindow(owner, window);

    public static object GetSystemVariable(string name) => CoreApplication.GetSystemVariable(name);

    /// <summary>The console is this host's only screen, so the alert goes to the command line.</summary>
    public static void ShowAlertDialog(string message) => Console.WriteLine(message);

    /// <summary>Automation object of the host: the folder it runs from.</summary>
    public sealed class HostApplication
    {
        internal HostApplication(string path) => Path = path;

        public string Path { get; }
    }
}
