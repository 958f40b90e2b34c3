/*
 * Builds the folder layout under the user's Documents folder where license files are kept, and
 * hands out their paths. RootFolder fixes the shared root folders once through static
 * initializers, and LicenseFolders derives from it to build per-appId folders and file paths
 * beneath About.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace LanvoRo.About;

/// <summary>
/// The static initializers create the Documents, QuateVikRevit and About folders on first use, and
/// CreateDirectory leaves folders that already exist unchanged.
/// </summary>
public class RootFolder
{
    protected static readonly string DocumentFolder =
        System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

    protected static readonly DirectoryInfo QuateVikFolder =
        Directory.CreateDirectory(Path.Combine(DocumentFolder, "QuateVikRevit"));

    public static DirectoryInfo AboutDirectoryInfo =
        Directory.CreateDirectory(Path.Combine(QuateVikFolder.FullName, "About"));

    protected static string AppName = Assembly.GetCallingAssembly().GetName().Name;
}

public class LicenseFolders : RootFolder
{
    /// <summary>
    /// Calls CreateDirectory on every use, so the appId folder is created if missing and returned
    /// unchanged if present.
    /// </summary>
    public static DirectoryInfo AppIdFolder(string appId)
    {
        return Directory.CreateDirectory(Path.Combine(AboutDirectoryInfo.FullName, appId));
    }

    /// <summary>
    /// Getting the path also creates the appId folder but not the file itself. For appId "X" the
    /// result is Documents\QuateVikRevit\About\X\VNkey.json.
    /// </summary>
    public static string AppLicenseFile(string appId)
    {
        return Path.Combine(AppIdFolder(appId).FullName, "VNkey.json");
    }

    /// <summary>
    /// Points to one appId.json placed directly in About, outside any appId folder.
    /// </summary>
    public static string GeneralLicense = Path.Combine(AboutDirectoryInfo.FullName, "appId.json");
}
