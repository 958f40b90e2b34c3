// Stand-in for the AutoCAD .NET API (host not available here).
using System;
using System.Windows.Interop;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices.Core;

/// <summary>The running host: its documents, its main window and its system variables.</summary>
public static class Application
{
    public static DocumentCollection DocumentManager { get; } = new();

    /// <summary>The host's main window; this host is a console program, so it has no native window (handle zero).</summary>
    public static Autodesk.AutoCAD.Windows.Window MainWindow { get; } = new(IntPtr.Zero);

    public static void ShowModelessWindow(IntPtr owner, System.Windows.Window window)
    {
        new WindowInteropHelper(window).Owner = owner;
        window.Show();
    }

    /// <summary>
    /// CVPORT: 2 while model space is current, 1 in paper space.
    /// ONLINEUSERID / ONLINEUSERNAME: the signed-in account; nobody signs in on this host, so both are empty.
    /// </summary>
    public static object GetSystemVariable(string name)
    {
        switch (name.ToUpperInvariant())
        {
            case "CVPORT":
                var database = HostApplicationServices.WorkingDatabase
                               ?? throw Errors.New(ErrorStatus.NoDatabase);
                return (short)(database.TileMode ? 2 : 1);
            case "ONLINEUSERID":
            case "ONLINEUSERNAME":
                return string.Empty;
            default:
                throw Errors.New(ErrorStatus.InvalidInput, $"unknown system variable {name}");
        }
    }
}
