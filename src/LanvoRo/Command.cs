/*
 * Merges many DWG drawings into the active AutoCAD document and then reworks the result. Each
 * command first loads a JSON settings file into the fields. When that file asks for an automated
 * run, file and folder lists come from it and no prompts appear; otherwise the user picks files or
 * folders and an insertion point. Every drawing goes through a SheetsImportService under a
 * document lock, with a base point passed by ref, while a ProgressWindow shows the count.
 * Afterwards "$" layers can be merged, paper-space layouts get plot settings and re-cloned
 * viewports, and the drawing may be audited, saved and handed follow-up commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using Acap = Autodesk.AutoCAD.ApplicationServices;
using Adt = Autodesk.AutoCAD.DatabaseServices;
using AuBase = Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.About;
using LanvoRo.Auth;
using LanvoRo.Commands;
using LanvoRo.Language;
using LanvoRo.Lib;
using RvtSheetsToDWG.OtherTools;
using LanvoRo.Resources;
using LanvoRo.Services;
using LanvoRo.Windows;
using Newtonsoft.Json;
using Path = System.IO.Path;
using SetLayoutPaper = RvtSheetsToDWG.Lib.SetLayoutPaper;
using MessageBox = System.Windows.Forms.MessageBox;
// ReSharper disable InconsistentNaming

namespace LanvoRo;

public sealed class Command
{
    /// <summary>
    /// Shape of the JSON settings file at AcadAppFolder.AcadCmd. ReadExportSheets copies most
    /// members into the matching fields, and WriteExportSheets serializes a new instance that holds
    /// only the run flags and option switches.
    /// </summary>
    private class GarvoRio
    {
        public bool ChangeColorEntity;
        public List<string> OrientationList;
        /// <summary>
        /// Read together with PaperWidthList: entry n gives the sheet size applied to the n-th
        /// paper-space layout handled in OverrideNewLayouts.
        /// </summary>
        public List<double> PaperHeightList;
        public List<double> PaperWidthList;
        public string PrinterName;
        public bool RasterToOle;
        public bool RunAcadSilent;
        public bool RunAcadVisible;
        public List<string> SheetFiles;
        public List<string> SheetFolder;
        public string FilePath;
        /// <summary>
        /// GetExtraPoint multiplies this by 1000 to get the vertical gap left between stacked
        /// folders.
        /// </summary>
        public double Offset;
        public string ProjectDir;
        public bool HiddenViewport;
        public bool MergeLayers;
        public bool AutoAudit;
        public bool GenSheetSetManager;
        public bool ShowSettings;
    }

    private class AcadPrinters
    {
        public List<string> Printers; //Danh Sách Máy In
        public string SePrinter; //Chọn Máy In
        public List<string> PaperSizeList; //danh sách các khổ giấy của máy in
        public List<string> MediaList; //danh sách các loại giấy của khổ giấy
        public string SeSize; //Chọn Khổ Giấy
        public string SeMedia; //Chọn Loại Giấy
        public bool TurnOnPrinterSettings;
    }

    /// <summary>
    /// Gathers the base name of every file handed to the importer; a retried file is added again on
    /// each attempt, because the Add comes before the import call.
    /// </summary>
    private readonly List<string> _layoutNames = [];
    private List<double> _paperHeightList;
    private List<double> _paperWidthList;
    private List<string> _orientationList = [];
    private string _printerName;
    private CustomAppLanguage _setLanguage; //Variable language
    /// <summary>
    /// Holds how many drawings a merge took in. OverrideNewLayouts deletes its numbered layouts
    /// only after that many paper-space layouts have been handled.
    /// </summary>
    private double _numberDwgs;
    private bool _runAcadVisible;
    private bool _runAcadSilent;
    private bool _changeColorEntity;
    private bool _mergeLayers;
    private bool _autoAudit;
    private bool _genSheetSetManager;
    private bool _rasterToOle;
    private string _filePath;
    private string _projectDir;
    private string _seMedia;
    private string _seSize;
    private string _sePrinter;
    private bool _turnonPrinterSettings;
    private bool _showSettings;
    private double _offset;
    /// <summary>
    /// Error texts gathered during a command; FoldersMergingCommand joins them into
    /// GetWebContent.ReportError at its end.
    /// </summary>
    private List<string> TotalError = [];
    /// <summary>
    /// Overwritten during a run: first with the current file's base name, later with layer-merge
    /// status text. It also titles the warning shown for a skipped file.
    /// </summary>
    private string _quatevik = "LanvoRo";

    /// <summary>
    /// Silent runs show the window on its own, pinned at the screen's top-left corner with red
    /// medium-weight text. Otherwise it opens modeless with AutoCAD's main window as owner, so the
    /// command keeps running while the window is visible.
    /// </summary>
    private void ShowProgressBar(ProgressWindow progressWindow)
    {
        if (_runAcadSilent)
        {
            progressWindow.Topmost = true;
            progressWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            progressWindow.TbProgress.FontSize = 12;
            progressWindow.TbProgress.FontWeight = FontWeights.Medium;
            progressWindow.TbProgress.Foreground = new SolidColorBrush(Colors.Red);
            progressWindow.Top = 0;
            progressWindow.Left = 0;
            progressWindow.Show();
        }
        else
        {
            Acap.Core.Application.ShowModelessWindow(Acap.Core.Application.MainWindow.Handle, progressWindow);
        }
    }

    /// <summary>
    /// Only AutoCAD runtime exceptions from the constructor are swallowed, leaving _setLanguage as
    /// it was; any other exception reaches the command.
    /// </summary>
    private void SetLanguage()
    {
        try
        {
            _setLanguage = new CustomAppLanguage();
        }
        catch (Autodesk.AutoCAD.Runtime.Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Lists only the top level of the folder, in the order Directory.GetFiles returns. Callers
    /// that need an order sort the result themselves.
    /// </summary>
    private string[] GetDwgFiles(string drawingFolder)
    {
        // The extension is compared without regard to case, so files ending in ".DWG" are picked
        // up too.
        return Directory.GetFiles(drawingFolder)
            .Where(s => s.Substring(s.Length - 4).Equals(".dwg", StringComparison.OrdinalIgnoreCase)).ToArray();
    }

    /// <summary>
    /// Returns a point on the Y axis, above maxP by the database's extents height plus the offset
    /// gap. For example, extents from Y 0 to 420 with maxP at the origin and _offset 2 give (0, 420
    /// + 2000) = (0, 2420). X is always 0.
    /// </summary>
    private Autodesk.AutoCAD.Geometry.Point2d GetExtraPoint(Adt.Database db, Autodesk.AutoCAD.Geometry.Point2d maxP)
    {
        var height = db.Extmax.Y - db.Extmin.Y;
        var nextY = maxP.Y + height + _offset * 1000;
        return new Autodesk.AutoCAD.Geometry.Point2d(0, nextY);
    }

    //Merging Folders in Drawings
    private void MergeDrawingInFolders(string[] drawingFolders, ProgressWindow progressWindow)
    {
        
        // Merges each subfolder in turn, importing its drawings in SemiNumericComparer order. The
        // first folder starts at the origin; every later one starts above everything imported so
        // far, because GetExtraPoint measures the whole database's extents.
        Acap.Document doc = Acap.Core.Application.DocumentManager.MdiActiveDocument;

        Adt.Database acCurDb = doc.Database;

        ShowProgressBar(progressWindow);
        progressWindow.ProgressBar.Maximum = drawingFolders.Length;

        // Keeps each folder's file count; their sum becomes _numberDwgs, so folders of 4 and 6
        // files give 10.
        List<int> numbersList = [];

        using (doc.LockDocument())
        {
            // With several folders, step reaches 1 after the first folder, so each later folder
            // gets a raised base point. With a single folder, step counts files instead.
            var step = 0;
            foreach (var drawingFolder in drawingFolders)
            {
                var dwgFiles = GetDwgFiles(drawingFolder);
                numbersList.Add(dwgFiles.Length);

                // The base point is reset for every folder and passed by ref below, so within a
                // folder each import starts from whatever value the previous import left in it.
                Autodesk.AutoCAD.Geometry.Point2d basePoint = Autodesk.AutoCAD.Geometry.Point2d.Origin;

                if (step > 0)
                {
                    basePoint = GetExtraPoint(acCurDb, basePoint);
                }

                // One importer instance serves every file of this folder.
                var sheetsImportService = new SheetsImportService();
                // With more than one folder, progress counts folders; with one, it counts files.
                if (drawingFolders.Length > 1)
                {
                    step++;
                    progressWindow.ProgressBar.Dispatcher.Invoke(() => progressWindow.ProgressBar.Value = step,
                        DispatcherPriority.Background);
                    progressWindow.TbProgress.Text =  $"{_setLanguage.Content5} -> {step}/{drawingFolders.Length}";
                }

                var sortedDwgFiles = dwgFiles.OrderBy(s => s, new SemiNumericComparer()).ToList();
                foreach (var dwgFile in sortedDwgFiles)
                {
                    if (drawingFolders.Length == 1)
                    {
                        step++;
                        progressWindow.ProgressBar.Dispatcher.Invoke(() => progressWindow.ProgressBar.Value = step,
                            DispatcherPriority.Background);
                        progressWindow.TbProgress.Text = $"{_setLanguage.Content5} -> {step}/{sortedDwgFiles.Count}";
                    }

                    _quatevik = Path.GetFileNameWithoutExtension(dwgFile);
                    _layoutNames.Add(_quatevik);
                    sheetsImportService.ImportSheets(dwgFile, AutoRunCmd(), ref basePoint);
                }
            }

            _numberDwgs = numbersList.Sum(i => i);
        }
    }

    // Merging drawings
    private void MergeDrawingsInOneFolder(ProgressWindow progressWindow)

    {
        // Merges a flat list of drawings. In automated runs these are the files of _projectDir,
        // inserted at the origin; otherwise the user picks a point and then the files. A cancelled
        // file dialog throws OperationCanceledException out of here before the progress window
        // appears.
        var basePoint = GetPoint();
        var dwgFiles = SelectMergingFiles().OrderBy(s => s, new SemiNumericComparer()).ToList();

        var sheetsImportService = new SheetsImportService();

        ShowProgressBar(progressWindow);
        _numberDwgs = progressWindow.ProgressBar.Maximum = dwgFiles.Count;

        var doc = Acap.Core.Application.DocumentManager.MdiActiveDocument;
        using (doc.LockDocument())
        {
            var i = 0;
            var passes = 0;

            // The outer loop restarts the file list after a failed import; when the user answers
            // Yes, i is stepped back so the inner loop resumes at the file that failed; with No
            // that file is skipped.
            while (i == 0 || i < dwgFiles.Count)
            {
                foreach (var dwgFile in dwgFiles)
                {
                    // Files whose position is below i were already handled on an earlier pass and
                    // are skipped.
                    var index = dwgFiles.IndexOf(dwgFile);
                    if (index < i)
                    {
                        continue;
                    }

                    i++; //Bắt đầu từ số 1
                    _quatevik = Path.GetFileNameWithoutExtension(dwgFile);
                    _layoutNames.Add(_quatevik);
                    progressWindow.ProgressBar.Dispatcher.Invoke(() => progressWindow.ProgressBar.Value = i,
                        DispatcherPriority.Background);
                    progressWindow.TbProgress.Text =  $"{_setLanguage.Content5} -> {i}/{dwgFiles.Count}";
                    try
                    {
                        sheetsImportService.ImportSheets(dwgFile, AutoRunCmd(), ref basePoint);
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex)
                    {
                        // Only AutoCAD runtime exceptions offer a retry. Answering No leaves i
                        // counted, so the failed file is skipped and the next file follows in the
                        // same pass.
                        var retry = MessageBox.Show($"\"{Path.GetFileName(dwgFile)}\" \n->\n {ex}\n\nTry again?", string.Empty,
                            MessageBoxButtons.YesNo);
                        if (retry == DialogResult.Yes)
                        {
                            i--;
                            break;
                        }
                    }
                }

                // passes counts the passes of the outer loop; after three passes that leave files
                // to do, the merge gives up with an error message so a file that keeps failing
                // cannot loop forever.
                passes++;
                // For three files that all import, the first pass ends with i = 3 and passes = 1,
                // so this continues and the while test i < 3 ends the loop. A file retried every
                // time lets passes 1 and 2 continue and sends the third pass to the message.
                if (passes <= 2 || (i > 0 && i >= dwgFiles.Count))
                {
                    continue;
                }

                MessageBox.Show("The process was broken! Please try again!", string.Empty, MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                break;
            }
        }
    }

    // Merging Manually
    private void MergeDrawingsManually(ProgressWindow progressWindow)

    {
        // Runs the interactive merge, point first and files second. The skip, retry and progress
        // handling match MergeDrawingsInOneFolder, but the pass limit below gives up sooner.
        var basePoint = GetPoint();
        var dwgFiles = SelectMergingFiles().OrderBy(s => s, new SemiNumericComparer()).ToList();
        
        ShowProgressBar(progressWindow);
        var sheetsImportService = new SheetsImportService();
        _numberDwgs = progressWindow.ProgressBar.Maximum = dwgFiles.Count;

        var doc = Acap.Core.Application.DocumentManager.MdiActiveDocument;
        using (doc.LockDocument())
        {
            var i = 0;
            var passes = 0;

            while (i == 0 || i < dwgFiles.Count)
            {
                foreach (var dwgFile in dwgFiles)
                {
                    var index = dwgFiles.IndexOf(dwgFile);
                    if (index < i)
                    {
                        continue;
                    }

                    i++; //Bắt đầu từ số 1
                    _quatevik = Path.GetFileNameWithoutExtension(dwgFile);
                    _layoutNames.Add(_quatevik);
                    progressWindow.ProgressBar.Dispatcher.Invoke(() => progressWindow.ProgressBar.Value = i,
                        DispatcherPriority.Background);
                    progressWindow.TbProgress.Text = $"{_setLanguage.Content5} -> {i}/{dwgFiles.Count}";
                    try
                    {
                        sheetsImportService.ImportSheets(dwgFile, AutoRunCmd(), ref basePoint);
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex)
                    {
                        var retry = MessageBox.Show($"\"{Path.GetFileName(dwgFile)}\" \n->\n {ex}\n\nTry again?", string.Empty,
                            MessageBoxButtons.YesNo);
                        if (retry == DialogResult.Yes)
                        {
                            i--;
                            break;
                        }
                    }
                }

                passes++;
                // Only one retry fits: with files a, b, c where b fails and Yes is chosen, pass 1
                // ends with i = 1 and passes = 1. If any file is retried again on pass 2, i stays
                // below 3 with passes = 2, and the error message ends the run.
                if (passes >= 2 && (i == 0 || i < dwgFiles.Count))
                {
                    MessageBox.Show("The process was broken! Please try again!", string.Empty, MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Entry point for merging sheets. Settings and printer settings are read first, and the
    /// printer dialog may appear, before any drawing is touched. Automated runs merge the
    /// subfolders of _projectDir when it has any, else its loose drawings. Interactive runs must
    /// pass the warning dialog first.
    /// </summary>
    public void SheetsMergingCommand()
    {
        SetLanguage();
        ReadExportSheets();
        SetPrinterSettings();
        var progressWindow = new ProgressWindow();

        Acap.Document doc = Acap.Core.Application.DocumentManager.MdiActiveDocument;
        Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;
        
        try
        {
            if (AutoRunCmd())
            {
                var projectFolders = Directory.GetDirectories(_projectDir);
                if (projectFolders.Length != 0)
                {
                    MergeDrawingInFolders(projectFolders, progressWindow);
                }
                else
                {
                    MergeDrawingsInOneFolder(progressWindow);
                }
            }
            else
            {
                var warningDialogue = new WarningDialogueAcad();
                var dialogResult = warningDialogue.ShowDialog();
                // ShowDialog returns a nullable bool, and only an explicit false cancels, so a
                // null result still continues to the merge. Returning here skips
                // WriteExportSheets, while finally still closes the window.
                if (dialogResult == false)
                {
                    return;
                }
                MergeDrawingsManually(progressWindow);
            }

            // Layer merging and the layout pass run only if the merge raised no exception; an
            // error jumps to a catch and both are skipped.
            if (_mergeLayers)
            {
                MergeLayers(progressWindow);
            }

            OverrideNewLayouts(progressWindow);
        }
        catch (OperationCanceledException)
        {
            // ignored
        }
        catch (Autodesk.AutoCAD.Runtime.Exception ex)
        {
            // A cancelled file dialog ends the command quietly; AutoCAD errors are shown here and
            // kept in TotalError.
            MessageBox.Show(ex.Message);
            TotalError.Add(ex.ToString());
        }
        finally
        {
            progressWindow.Close();
        }

        // Runs after finally for both normal ends and caught errors, so automated runs reset their
        // flags even when the merge failed.
        WriteExportSheets();
    }

    // Clone from Folder
    public void FoldersMergingCommand()
    {
        // Merges whole folders. Automated runs take SheetFolder from the settings; interactive
        // runs pick folders after the warning dialog. Each early return saves the settings first.
        // Layer merging and the layout pass sit in a separate try, so they run even when importing
        // failed.
        SetLanguage();
        var progressWindow = new ProgressWindow();
        Acap.Document doc = Acap.Core.Application.DocumentManager.MdiActiveDocument;
        try
        {
            ReadExportSheets();

            // With more than one folder, the output path becomes Merged_<parent name>.dwg inside
            // the first folder's parent; folders Root\A and Root\B give Root\Merged_Root.dwg.
            if (_sheetFolders.FirstOrDefault() != null && _sheetFolders.Count > 1)
            {
                var parent = new DirectoryInfo(_sheetFolders.FirstOrDefault()!).Parent;
                _filePath = Path.Combine(parent!.FullName, "Merged_" + parent.Name + ".dwg");
            }

            // The point is taken before any dialog, so an interactive user is asked for it first.
            var basePoint = GetPoint();

            // The warning dialog also appears in automated runs when the settings list no folders.
            if (!AutoRunCmd() || !_sheetFolders.Any())
            {
                var warningDialogue = new WarningDialogueAcad();
                var dialogResult = warningDialogue.ShowDialog();
                if (dialogResult == false)
                {
                    WriteExportSheets();
                    return;
                }
            }

            var folders = SelectMergingFolder();
            if (folders == null)
            {
                WriteExportSheets();
                return;
            }

            var nestedList = new List<List<string>>();
            foreach (var folder in folders)
            {
                // Files keep the order GetFiles returns within each folder, and folders keep their
                // given order; unlike the other merges, nothing is sorted here.
                var files = new DirectoryInfo(folder)
                    .GetFiles("*.dwg")
                    .Select(file => file.FullName)
                    .ToList();
                nestedList.Add(files);
            }

            var dwgList = FlattenNestedList(nestedList);

            // An empty folder set stops before the progress window is shown, saving the settings
            // on the way out.
            if (dwgList == null || dwgList.Count == 0)
            {
                WriteExportSheets();
                return;
            }

            ShowProgressBar(progressWindow);
            var sheetsImportService = new SheetsImportService();
            _numberDwgs = progressWindow.ProgressBar.Maximum = dwgList.Count;

            using (doc.LockDocument())
            {
                var i = 0;
                var restart = 0;

                // Unlike the other merge loops, this loop has no pass limit; it ends when i + 1
                // reaches the list count and no failed file waits for a retry (restart > 0), so a
                // file that always fails is retried until the third-failure branch moves past it.
                while (i == 0 || i + 1 < dwgList.Count || restart > 0)
                {
                    foreach (var dwgFile in dwgList)
                    {
                        var index = dwgList.IndexOf(dwgFile);
                        if (index < i)
                        {
                            continue;
                        }

                        i++; //Bắt đầu từ số 1
                        _quatevik = Path.GetFileNameWithoutExtension(dwgFile);
                        _layoutNames.Add(_quatevik);
                        progressWindow.ProgressBar.Dispatcher.Invoke(() => progressWindow.ProgressBar.Value = i,
                            DispatcherPriority.Background);
                        progressWindow.TbProgress.Text = $"{_setLanguage.Content5} -> {i}/{dwgList.Count}";
                        try
                        {
                            sheetsImportService.ImportSheets(dwgFile, AutoRunCmd(), ref basePoint);
                            restart = 0;
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception ex)
                        {
                            // Failures here are counted until a file imports; on the third failure
                            // the file is reported and skipped with continue, otherwise i is
                            // stepped back and the inner loop breaks so the outer loop retries
                            // from the failed file.
                            restart++;
                            // A file that keeps failing is tried three times. The first two
                            // failures set restart to 1 and 2 and retry the file; the third shows
                            // the warning, clears restart and moves on, with i already counting
                            // that file.
                            if (restart > 2)
                            {
                                MessageBox.Show($"\"{Path.GetFileName(dwgFile)}\" {_setLanguage.Content6}\n\n{ex}", _quatevik,
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                restart = 0;
                                continue;
                            }

                            i--;
                            doc.Editor.WriteMessage(ex.Message + " -> \"" + Path.GetFileName(dwgFile) + "\"");
                            break;
                        }
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            // ignored
        }
        catch (Autodesk.AutoCAD.Runtime.Exception ex)
        {
            doc.Editor.WriteMessage(ex.ToString());
            TotalError.Add(ex.ToString());
        }

        try
        {
            if (_mergeLayers)
            {
                MergeLayers(progressWindow);
            }

            // A WarningResultNumber of 3 from the warning dialog skips the layout pass, while
            // layers are still merged.
            if (WarningDialogueAcad.WarningResultNumber != 3)
            {
                OverrideNewLayouts(progressWindow);
            }
        }
        catch (Autodesk.AutoCAD.Runtime.Exception ex)
        {
            doc.Editor.WriteMessage(ex.ToString());
            TotalError.Add(ex.ToString());
        }
        finally
        {
            progressWindow.Close();
            WriteExportSheets();
        }

        // Collected errors are joined with a line of ten dashes between them, so two errors give
        // e1, a dash line, then e2.
        if (TotalError.Any())
        {
            GetWebContent.ReportError = string.Join("\n" + new string('-', 10) + "\n", TotalError);
        }
    }

    /// <summary>
    /// Lazily yields every item of every inner sequence in order: [[a, b], [c]] gives a, b, c, and
    /// empty inner lists add nothing.
    /// </summary>
    private static IEnumerable<T> Flatten<T>(IEnumerable<IEnumerable<T>> nestedList)
    {
        foreach (var sublist in nestedList)
        {
            foreach (var item in sublist)
            {
                yield return item;
            }
        }
    }

    /// <summary>
    /// Materializes Flatten into a new list, so the result is never null.
    /// </summary>
    private static List<string> FlattenNestedList(List<List<string>> nestedList)
    {
        return Flatten(nestedList).ToList();
    }

    //Get Point to Insert
    private Autodesk.AutoCAD.Geometry.Point2d GetPoint()
    {
        // Automated runs always insert at the origin without prompting. Interactively, a cancelled
        // prompt also falls back to the origin. The Z coordinate of a picked point is dropped.
        using (Acap.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
        {
            if (AutoRunCmd())
            {
                return new Autodesk.AutoCAD.Geometry.Point2d(0, 0);
            }

            var doc = Acap.Core.Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            var pPtOpts = new Autodesk.AutoCAD.EditorInput.PromptPointOptions("")
            {
                Message = _setLanguage.Content1
            };
            var pPtRes = ed.GetPoint(pPtOpts);
            if (pPtRes.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.Cancel)
            {
                return new Autodesk.AutoCAD.Geometry.Point2d(0, 0);
            }

            var pt = pPtRes.Value;
            return new Autodesk.AutoCAD.Geometry.Point2d(pt.X, pt.Y);
        }
    }

    /// <summary>
    /// Automated runs return the top-level drawings of _projectDir. Interactively, any dialog
    /// result other than true, and any AutoCAD error, becomes an OperationCanceledException, which
    /// the commands catch to end quietly. The ordinal sort here is followed by each caller's own
    /// SemiNumericComparer sort.
    /// </summary>
    private List<string> SelectMergingFiles()
    {
        try
        {
            if (AutoRunCmd())
            {
                return GetDwgFiles(_projectDir).ToList();
            }

            var openFileDialog = new Autodesk.AutoCAD.Windows.OpenFileDialog("Select DWG files",
                  string.Empty, "dwg", string.Empty,
                Autodesk.AutoCAD.Windows.OpenFileDialog.OpenFileDialogFlags.AllowMultiple);
            var dialogResult = openFileDialog.ShowModal();

            if (dialogResult != true) throw new OperationCanceledException();
            return openFileDialog.GetFilenames().OrderBy(i => i, new OrdinalStringComparer()).ToList();
        }
        catch (Autodesk.AutoCAD.Runtime.Exception)
        {
            throw new OperationCanceledException();
        }
    }

    /// <summary>
    /// Automated runs return the _sheetFolders list itself rather than a copy. A false dialog
    /// result gives null, which the caller treats as a cancel; otherwise the folders in
    /// BrownSavePath's static FolderPathXs are copied into a new list.
    /// </summary>
    private List<string> SelectMergingFolder()
    {
        try
        {
            if (AutoRunCmd())
            {
                return _sheetFolders;
            }
            var brownCmd = new BrownSavePath();
            var dialogResult = brownCmd.BrownFolder();
            if (dialogResult == false)
            {
                return null;
            }

            return BrownSavePath.FolderPathXs.ToList();
        }
        catch (Autodesk.AutoCAD.Runtime.Exception)
        {
            throw new OperationCanceledException();
        }
    }

    /// <summary>
    /// Merges layers whose names start with "$" and hold at least two "$" into one layer per
    /// UniqLayerName group, all in a single transaction committed at the end. Layer "0" is never
    /// considered. Locked layers and the current layer go to the rest list even when their names
    /// match.
    /// </summary>
    private void MergeLayers(ProgressWindow progressWindow)
    {
        Acap.Document doc = Acap.Core.Application.DocumentManager.MdiActiveDocument;
        Adt.Database db = doc.Database;
        Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;

        List<LayerInfo> mergeLayers = [];
        List<LayerInfo> restLayers = [];

        using (doc.LockDocument())
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                //Đưa Layer vào 2 nhóm List
                using (var layerTab = ObjectIdExtensions.OpenAs
                           <Adt.LayerTable>(db.LayerTableId, false, false, true))
                {
                    foreach (Adt.ObjectId id in layerTab)
                    {
                        try
                        {
                            var layer = id.GetObjectAs<Adt.LayerTableRecord>(true, false, true);
                            var layerName = layer.Name;
                            if (layerName == "0")
                            {
                                continue;
                            }

                            // For example, "$X$Y" qualifies with two dollar signs, while "$XY" has
                            // only one and goes to restLayers.
                            if (!layer.IsLocked && db.Clayer != layer.Id && layerName.StartsWith("$") &&
                                layerName.Count(c => c == '$') > 1)
                            {
                                mergeLayers.Add(new LayerInfo(layer));
                            }
                            else
                            {
                                restLayers.Add(new LayerInfo(layer));
                            }
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception exception)
                        {
                            // A layer that cannot be opened is reported on the command line and
                            // left out of both lists.
                            ed.WriteMessage(exception.ToString());
                        }
                    }
                }

                //Gom Nhóm LAYER
                using (var blockTable = ObjectIdExtensions.GetObjectAs<Adt.BlockTable>
                           (db.BlockTableId, false, false, true))
                {
                    // Take layers L1, L2 and L3 sharing key K: L1 is master, entities on L2 and L3
                    // move to it, L2 and L3 are erased, and L1 is renamed K. If an unmerged layer
                    // named K exists, entities on all three move there instead, and all three are
                    // erased.
                    foreach (var layerGroup in mergeLayers.GroupBy(l => l.UniqLayerName))
                    {
                        try
                        {
                            var layers = layerGroup.OrderBy(l => l.FullName).ToList();
                            var layerMaster = layers[0];
                            _quatevik = "MERGE LAYERS... " + layerMaster.UniqLayerName;
                            progressWindow.Dispatcher.Invoke(() => progressWindow.TbProgress.Text = _quatevik,
                                DispatcherPriority.Background);
                            List<string> updateLayers = layers.Skip(1)
                                .Select(l => l.FullName).ToList();
                            // A non-candidate layer that already bears the group's name takes
                            // the group's entities in place of the master layer.
                            LayerInfo layerReplace = restLayers.FirstOrDefault(info =>
                                string.Equals(info.FullName, layerGroup.Key, StringComparison.OrdinalIgnoreCase));
                            // Every block table record is scanned, so entities in model space, in
                            // layouts and inside block definitions are all reassigned.
                            foreach (Adt.ObjectId blockId in blockTable)
                            {
                                var btr = blockId.GetObjectAs<Adt.BlockTableRecord>(false, false, true);
                                foreach (var entity in GetEntities(btr))
                                {
                                    // An entity on one of the group's layers moves to that
                                    // layer when it exists; otherwise only entities on a
                                    // duplicate layer move to the master layer.
                                    if (layerReplace != null && (entity.Layer == layerMaster.FullName ||
                                                                 updateLayers.Contains(entity.Layer)))
                                    {
                                        entity.SetLayerId(layerReplace.Layer.Id, false);
                                    }
                                    else
                                    {
                                        if (!updateLayers.Contains(entity.Layer))
                                        {
                                            continue;
                                        }

                                        entity.SetLayerId(layerMaster.Layer.Id,
                                            false);
                                    }
                                }
                            }

                            //Erase other layer
                            foreach (var otherLayer in layers.Skip(1))
                            {
                                // Duplicates are erased only after every entity on them has been
                                // moved in the scan above.
                                otherLayer.Layer.Erase(true);
                            }

                            //Remane Layermaster from layerList
                            //Chỉ rename nếu không có layer replace
                            if (layerReplace == null)
                            {
                                // The rename comes after the duplicates are erased, giving the
                                // master the group key as its name.
                                layerMaster.Layer.Name = layerMaster.UniqLayerName;
                            }
                            else
                            {
                                layerMaster.Layer.Erase(true);
                            }
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception e)
                        {
                            // An error in one group is reported and the loop moves on; changes
                            // already made for that group stay in the transaction, which is still
                            // committed.
                            ed.WriteMessage(e.ToString());
                        }
                    }
                }

                tr.Commit();
            }
        }
    }

    //Override layouts 
    public void OverrideNewLayouts(ProgressWindow progressWindow)
    {
        // Walks every entry of the layout dictionary in one transaction. Paper-space layouts get a
        // sheet size, extents and scale-to-fit plot settings, and re-cloned viewports; the model
        // layout is made current and zoomed. Afterwards it rewrites block text, may audit and
        // purge, and in automated runs saves to _filePath and queues follow-up commands.
        Acap.Document doc = Acap.Core.Application.DocumentManager.MdiActiveDocument;
        Adt.Database db = doc.Database;
        Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;
        
        var regeneratingLayout = _setLanguage.Content3;
        try
        {
            using (Acap.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (var trans = doc.TransactionManager.StartTransaction())
                {
                    var lanvoro = trans.GetObject(db.LayoutDictionaryId,
                        Adt.OpenMode.ForRead) as Adt.DBDictionary;
                    var totalLayout = lanvoro.Count;
                    // Counts paper-space layouts already set up; it picks the paper size and gates
                    // the deletion below.
                    var i = 0;
                    foreach (Adt.DBDictionaryEntry entry in lanvoro)
                    {
                        try
                        {
                            var objId = entry.Value;
                            using (var obj = trans.GetObject(objId, Adt.OpenMode.ForWrite))
                            {
                                if (obj is Adt.Layout layout)
                                {
                                    // The progress text shows at most as many characters of the
                                    // layout name as the label itself has; a 10-character label
                                    // shortens "A-101 Ground Floor" to "A-101 Grou".
                                    int txtLen = regeneratingLayout.Length;
                                    var importName = layout.LayoutName;
                                    if (layout.LayoutName.Length > txtLen)
                                    {
                                        importName = importName.Substring(0, txtLen);
                                    }

                                    progressWindow.ProgressBar.Dispatcher.Invoke(() => progressWindow.TbProgress.Text =
                                        regeneratingLayout + " -> " + importName + "...",
                                        DispatcherPriority.Background);

                                    //Remove First Layout
                                    if (AutoRunCmd() && i >= _numberDwgs)
                                    {
                                        // Applies only in automated runs once i has reached the
                                        // drawing count. A layout whose name ends in 1 or 2 after
                                        // non-digits is deleted, such as "Layout1" or "Layout2"
                                        // but not "Layout3" or "Layout12". Deleted layouts do not
                                        // advance i.
                                        var numbers = ExtractLastNumbers(layout.LayoutName);
                                        if (int.TryParse(numbers, out var n) && n is > 0 and <= 2)
                                        {
                                            Adt.LayoutManager.Current.DeleteLayout(layout.LayoutName);
                                            totalLayout--;
                                            continue;
                                        }
                                    }

                                    //Override
                                    if (!layout.ModelType)
                                    {
                                        var psv = Adt.PlotSettingsValidator.Current;
                                        // Printer settings are re-read for each paper-space
                                        // layout, so the file's current content decides the
                                        // printer.
                                        ReadPrinterSettings();
                                        // The i-th width and height apply only while i is inside
                                        // the list. Layouts beyond it keep their paper size but
                                        // still get the plot settings below.
                                        if (AutoRunCmd() && i < _paperWidthList.Count)
                                        {
                                            // The chosen printer and media are used only when a
                                            // printer list exists, the chosen printer differs from
                                            // its first entry, and a media is set; otherwise the
                                            // settings file's PrinterName is used.
                                            if (_printerList != null && _printerList.Any() && _sePrinter != _printerList.First()
                                                && !string.IsNullOrEmpty(_seMedia))
                                            {
                                                new SetLayoutPaper().SetPaperSize(psv, _sePrinter, layout,
                                                    _paperWidthList[i], _paperHeightList[i], _seMedia);
                                            }
                                            else
                                            {
                                                new SetLayoutPaper().SetPaperSize(psv, _printerName, layout,
                                                    _paperWidthList[i], _paperHeightList[i], false);
                                            }
                                        }

                                        // Plotting the extents at a centred scale-to-fit standard
                                        // scale makes each sheet fill its paper.
                                        psv.SetPlotType(layout, Adt.PlotType.Extents);
                                        psv.SetUseStandardScale(layout, true);
                                        psv.SetPlotCentered(layout, true);
                                        psv.SetStdScaleType(layout, Adt.StdScaleType.ScaleToFit);
                                        psv.SetZoomToPaperOnUpdate(layout, true);
                                        psv.RefreshLists(layout);
                                        // i is advanced before CloneVp, so the first paper-space
                                        // layout passes 1.
                                        i++;
                                        CloneVp(db, ed, layout, i);
                                    }
                                    else
                                    {
                                        // The model layout is made current and zoomed to its
                                        // extents instead of receiving plot settings.
                                        Adt.LayoutManager.Current.CurrentLayout = layout.LayoutName;
                                        ed.ZoomExtents();
                                    }
                                }
                            }
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception e)
                        {
                            // A failing layout is shown in a message box and the rest still run;
                            // the transaction is committed with whatever succeeded.
                            MessageBox.Show(e.ToString());
                        }
                    }

                    trans.Commit();
                }
            }


            progressWindow.ProgressBar.Dispatcher.Invoke(() => progressWindow.TbProgress.Text = _setLanguage.Content4,
                DispatcherPriority.Background);
            ChangeMTextInBlock.ChangeTextBlockLayout();
            if (_autoAudit)
            {
                new Audit().AuditProject();
                new PurgeLayer().PurgeLayers();
            }

            // The save and both queued commands need an automated run and a non-empty output path.
            // SendStringToExecute only queues the commands, so they run after this command
            // returns.
            if (AutoRunCmd() && !string.IsNullOrEmpty(_filePath))
            {
                doc.Database.SaveAs(_filePath, true,
                    Adt.DwgVersion.Current,
                    null);
                if (_genSheetSetManager)
                {
                    doc.SendStringToExecute("MSCreateSSM ", true, false, false);
                }

                if (_rasterToOle)
                {
                    doc.SendStringToExecute("MsBindRaster ", true, false, false);
                }
            }
        }
        catch (Autodesk.AutoCAD.Runtime.Exception ex)
        {
            ed.WriteMessage(ex.ToString());
            MessageBox.Show(ex.ToString());
            TotalError.Add(ex.ToString());
        }
    }

    /// <summary>
    /// Makes the layout current and zooms it before reading its viewports. Layouts with fewer than
    /// two viewports are left unchanged.
    /// </summary>
    private void CloneVp(Adt.Database db, Autodesk.AutoCAD.EditorInput.Editor ed, Adt.Layout layout, int count)
    {
        Adt.LayoutManager.Current.CurrentLayout = layout.LayoutName;
        ed.ZoomExtents();
        var vpIds = layout.GetViewports();
        if (vpIds.Count < 2)
        {
            return;
        }

        var btrId = layout.BlockTableRecordId;
        var mapping = new Adt.IdMapping();

        try
        {
            // The viewports are deep-cloned into the same layout, then the unlocked ones that were
            // cloned are erased, so the clones take their place; locked ones survive the erase pass.
            // When the clone fails, the viewports are kept as they are.
            db.DeepCloneObjects(vpIds, btrId, mapping, false);
        }
        catch (Autodesk.AutoCAD.Runtime.Exception e)
        {
            MessageBox.Show($"{layout.LayoutName}\n{e}");
            return;
        }

        foreach (Adt.ObjectId vid in vpIds)
        {
            var vp = vid.GetObjectAs<Adt.Viewport>(true, false, true);
            if (vp.Locked)
            {
                continue;
            }

            vp.Erase(true);
        }
    }

    /// <summary>
    /// Returns the digits that end the input after at least one non-digit: "Layout12" gives "12",
    /// while "12" alone or "Layout" give an empty string.
    /// </summary>
    private static string ExtractLastNumbers(string input)
    {
        var match = Regex.Match(input, @"\D+(\d+)$");
        return match.Success ? match.Groups[1].Value : string.Empty;
    }

    /// <summary>
    /// Explodes each block reference owned directly by the given record into that record; a
    /// reference that cannot be opened or exploded is skipped without notice.
    /// </summary>
    private void ExplodeBtr(Adt.Database database, Adt.Transaction transaction, Adt.BlockTableRecord btrs)
    {
        foreach (Adt.ObjectId ids in btrs)
        {
            try
            {
                var obj = transaction.GetObject(ids, Adt.OpenMode.ForWrite);
                if (obj is Adt.BlockReference block)
                {
                    block.ExplodeToOwnerSpace();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                // ignored
            }
        }
    }

    /// <summary>
    /// Appends a new 200 by 200 viewport to the layout's block record and registers it with the
    /// transaction, which must be committed for the viewport to persist.
    /// </summary>
    private void CreateNewVp(Adt.Transaction tran, Adt.Layout layout)
    {
        Adt.BlockTableRecord btr = (Adt.BlockTableRecord)tran.GetObject(layout.BlockTableRecordId,
            Adt.OpenMode.ForWrite);
        var newVp = new Adt.Viewport();
        newVp.Height = 200;
        newVp.Width = 200;


        btr.AppendEntity(newVp);
        tran.AddNewlyCreatedDBObject(newVp, true);
    }

    /// <summary>
    /// Lazily yields the entities of a block record that TryGetObjectAs can open; ids for which it
    /// returns null are skipped.
    /// </summary>
    private IEnumerable<Adt.Entity> GetEntities(Adt.BlockTableRecord btr)
    {
        foreach (Adt.ObjectId objectId in btr)
        {
            var ent = objectId.TryGetObjectAs<Adt.Entity>(true, true);

            if (ent != null)
            {
                yield return ent;
            }
        }
    }

    /// <summary>
    /// A run counts as automated when either run flag from the settings file is set; most steps
    /// check this to skip prompts and dialogs.
    /// </summary>
    private bool AutoRunCmd()
    {
        return _runAcadSilent || _runAcadVisible;
    }

    private void WriteExportSheets()
        {
            if (AutoRunCmd())
            {
                //First Settings
                var settingsJson = new GarvoRio
                {
                    ChangeColorEntity = false,
                    RasterToOle = false,
                    RunAcadSilent = false,
                    RunAcadVisible = false,
                    MergeLayers = _mergeLayers,
                    AutoAudit = _autoAudit,
                    GenSheetSetManager = _genSheetSetManager,
                    ShowSettings = _showSettings
                };

                // Members not set here, such as folders, paper lists, printer name, output path,
                // project folder and offset, are written as null or zero, so those values do not
                // carry over to the next run.
                var json = JsonConvert.SerializeObject(settingsJson, Formatting.Indented);
                File.WriteAllText(AcadAppFolder.AcadCmd, json);

                // Only automated runs write the settings file back; the run flags and the
                // colour and raster options are reset to false so the next start is
                // interactive unless the caller rewrites the file, while the merge, audit,
                // sheet set and show-settings choices are kept.
            }
        }

        /// <summary>
        /// Loads the settings file into the fields. Any failure, including a missing file or a null
        /// result, happens before the first assignment and leaves every field unchanged, so on a
        /// first read the defaults make the run interactive.
        /// </summary>
        private void ReadExportSheets()
        {
            try
            {
                var asText = File.ReadAllText(AcadAppFolder.AcadCmd);
                var settingsJson = JsonConvert.DeserializeObject<GarvoRio>(asText);

                _runAcadSilent = settingsJson.RunAcadSilent;
                _runAcadVisible = settingsJson.RunAcadVisible;
                // A missing SheetFolder becomes an empty list so callers can use Any and
                // FirstOrDefault on it; the other lists stay null when missing.
                _sheetFolders = settingsJson.SheetFolder ?? [];
                _paperWidthList = settingsJson.PaperWidthList;
                _paperHeightList = settingsJson.PaperHeightList;
                _printerName = settingsJson.PrinterName;
                _orientationList = settingsJson.OrientationList;
                _changeColorEntity = settingsJson.ChangeColorEntity;
                _rasterToOle = settingsJson.RasterToOle;
                _filePath = settingsJson.FilePath;
                _projectDir = settingsJson.ProjectDir;
                _offset = settingsJson.Offset;
                _mergeLayers = settingsJson.MergeLayers;
                _autoAudit = settingsJson.AutoAudit;
                _genSheetSetManager = settingsJson.GenSheetSetManager;
                _showSettings = settingsJson.ShowSettings;
            }
            catch
            {
                // ignored
            }
        }
    private List<string> _printerList = [];
    private List<string> _sheetFolders = [];

    /// <summary>
    /// A missing file returns early with the fields unchanged. Only AutoCAD runtime exceptions are
    /// swallowed, so read errors or bad JSON reach the caller.
    /// </summary>
    private void ReadPrinterSettings()
    {
        try
        {
            if (!File.Exists(AcadAppFolder.PrinterSettings))
            {
                return;
            }
            string asText = File.ReadAllText(AcadAppFolder.PrinterSettings);

            var settingsJson = JsonConvert.DeserializeObject<AcadPrinters>(asText);

            _printerList = settingsJson.Printers;
            _sePrinter = settingsJson.SePrinter;
            _seSize = settingsJson.SeSize;
            _seMedia = settingsJson.SeMedia;
            _turnonPrinterSettings = settingsJson.TurnOnPrinterSettings;

        }
        catch (Autodesk.AutoCAD.Runtime.Exception)
        {
            // ignored
        }
    }

    private void SetPrinterSettings()
    {
        // The printer file is read before the optional dialog, and PrinterSettingsWd is
        // constructed either way.
        ReadPrinterSettings();

        var printerSettingsWd = new PrinterSettingsWd();
        // The printer dialog is shown only when the merge settings ask for it ("Show settings").
        if (_showSettings)
        {
            printerSettingsWd.ShowDialog();
        }
    }
}
