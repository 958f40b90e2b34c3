/*
 * Wraps WPF file and folder dialogs that pick paths for family, DST, layer text, drawing and image
 * files, with each method returning true only when the user confirms. Chosen paths are not
 * returned but written to static properties, so every instance and caller shares the last result.
 * PathX takes single files, PathXs multiple images, FolderPathXs folders and ExportFileTxt the
 * layer export. A cancelled dialog leaves these properties unchanged, so callers should check the
 * boolean before reading them.
 */
using System.IO;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;

namespace LanvoRo.About;

public class BrownSavePath
{
    /// <summary>
    /// Holds the last single path confirmed by BrownSavePathX, BrownDstFile, BrownOpenDwg,
    /// BrownOpenFolder or single-file BrownOpenImg, and each of these overwrites the value the
    /// others left.
    /// </summary>
    public static string PathX { get; set; }

    /// <summary>
    /// Starts as an empty array so it can be read before any multi-select image dialog succeeds.
    /// </summary>
    public static string[] PathXs { get; set; } = [];

    public static string FolderPathX { get; set; }

    /// <summary>
    /// Stays null until BrownFolder succeeds.
    /// </summary>
    public static string[] FolderPathXs { get; set; }

    public static string ExportFileTxt { get; set; }

    /// <summary>
    /// checkExist is passed to CheckFileExists, so passing true limits this save dialog to files
    /// that already exist. fileName prefills the name box.
    /// </summary>
    public bool BrownSavePathX(bool checkExist, string fileName)
    {
        SaveFileDialog saveFileDialog = new()
        {
            InitialDirectory = Path.GetFullPath(Path.GetTempPath() + "\\FQUL"),
            Title = "Shared Family File",
            CheckFileExists = checkExist,
            OverwritePrompt = true,
            CheckPathExists = true,
            DefaultExt = "rfa",
            Filter = "Family files (*.rfa)|*.rfa|All files (*.*)|*.*",
            FilterIndex = 1,
            RestoreDirectory = true,
            FileName = fileName
        };
        // ShowDialog returns a nullable bool, so comparing with true treats both a cancel and a
        // null result as failure.
        if (saveFileDialog.ShowDialog() == true)
        {
            PathX = saveFileDialog.FileName;
            return true;
        }

        return false;
    }

    public bool BrownFolder()
    {
        // With Multiselect on, SelectedPaths holds every folder the user chose, not just the
        // first.
        var folderBrowserDialog = new VistaFolderBrowserDialog
        {
            Multiselect = true
        };
        if (folderBrowserDialog.ShowDialog() == true)
        {
            FolderPathXs = folderBrowserDialog.SelectedPaths;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike BrownSavePathX, the filter offers only .dst files, and CheckFileExists keeps its
    /// default.
    /// </summary>
    public bool BrownDstFile(string fileName)
    {
        SaveFileDialog saveFileDialog = new()
        {
            InitialDirectory = Path.GetFullPath(Path.GetTempPath() + "\\FQUL"),
            Title = "Create dst File",
            OverwritePrompt = true,
            CheckPathExists = true,
            DefaultExt = "dst",
            Filter = "DST files (*.dst)|*.dst",
            FilterIndex = 1,
            RestoreDirectory = true,
            FileName = fileName
        };

        if (saveFileDialog.ShowDialog() == true)
        {
            PathX = saveFileDialog.FileName;
            return true;
        }

        return false;
    }

    /// <summary>
    /// The file name is fixed rather than passed in, and the result goes to ExportFileTxt instead
    /// of PathX.
    /// </summary>
    public bool BrownSaveLayerFile()
    {
        SaveFileDialog saveFileDialog = new()
        {
            InitialDirectory = Path.GetFullPath(Path.GetTempPath() + "\\FQUL"),
            Title = "Export Layer File",
            CheckFileExists = false,
            OverwritePrompt = true,
            CheckPathExists = true,
            DefaultExt = "txt",
            Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*",
            FilterIndex = 1,
            RestoreDirectory = true,
            FileName = "ValneRia"
        };

        if (saveFileDialog.ShowDialog() == true)
        {
            ExportFileTxt = saveFileDialog.FileName;
            return true;
        }

        return false;
    }


    public bool BrownOpenDwg()
    {
        OpenFileDialog openFileDialog = new()
        {
            InitialDirectory = Path.GetFullPath(Path.GetTempPath() + "\\FQUL"),
            Title = "AutoCAD Drawing",
            Filter = "ACAD files (*.dwg)|*.dwg",
            FilterIndex = 1,
            RestoreDirectory = true
        };

        if (openFileDialog.ShowDialog() == true)
        {
            PathX = openFileDialog.FileName;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Opens a single-selection .dwg file dialog and stores the chosen file in PathX.
    /// </summary>
    public bool BrownOpenFolder()
    {
        OpenFileDialog openFileDialog = new()
        {
            InitialDirectory = Path.GetFullPath(Path.GetTempPath() + "\\FQUL"),
            Title = "AutoCAD Drawing",
            Filter = "ACAD files (*.dwg)|*.dwg",
            FilterIndex = 1,
            RestoreDirectory = true
        };

        if (openFileDialog.ShowDialog() == true)
        {
            PathX = openFileDialog.FileName;
            return true;
        }

        return false;
    }

    public bool BrownOpenImg(bool multiFiles)
    {
        OpenFileDialog openFileDialog = new()
        {
            InitialDirectory = Path.GetFullPath(Path.GetTempPath() + "\\FQUL"),
            Title = "Image Files",
            Filter = "Image Files|*.jpg;*.jpeg;*.png;*.bmp",
            FilterIndex = 1,
            RestoreDirectory = true
        };


        // Multiselect is set only on request, and the result then goes to PathXs. The single-file
        // branch writes PathX instead, so whichever property is not written keeps its earlier
        // value.
        if (multiFiles)
        {
            openFileDialog.Multiselect = multiFiles;
            if (openFileDialog.ShowDialog() == true)
            {
                PathXs = openFileDialog.FileNames;
                return true;
            }
        }
        else
        {
            if (openFileDialog.ShowDialog() == true)
            {
                PathX = openFileDialog.FileName;
                return true;
            }
        }

        return false;
    }
}
