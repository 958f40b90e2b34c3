/*
 * Merges many DWG sheet files into the active AutoCAD drawing, either from a list of files or from
 * the DWG files of one or more folders, then prepares the merged drawing for plotting. Both
 * commands first read a JSON command file. When that file marks an automatic run, its file lists,
 * paper sizes and flags replace the prompts and dialogs, and at the end the file is rewritten with
 * its flags false. Files are imported one at a time into the locked document through the import
 * service, with up to three attempts each and one shared base point. Afterwards, unless speed
 * export is set, "$" layers are merged by group. Then layouts get plot settings and viewport
 * handling, and the drawing is audited, purged and, in automatic runs with an output path, saved.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using System.Windows;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.EditorInput;
using System.Linq;
using System.IO;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using QuateVik;
using QuateVik.Lib;
using CustomMn = QuateVik.Lib.CustomMn;
using Newtonsoft.Json;
using LanvoRo;
using LanvoRo.About;
using LanvoRo.SettingWindow;
using RvtSheetsToDWG.Lib;
using RvtSheetsToDWG.Language;
using RvtSheetsToDWG.OtherTools;
using RvtSheetsToDWG.Services;
using RvtSheetsToDWG.Windows;
using WindowsApp = System.Windows.Application;
using Exception = Autodesk.AutoCAD.Runtime.Exception;
using Line = System.Windows.Shapes.Line;
using DataGrid = System.Windows.Controls.DataGrid;
using MessageBox = System.Windows.Forms.MessageBox;
using OpenFileDialog = Autodesk.AutoCAD.Windows.OpenFileDialog;
using static LanvoRo.Lib.ObjectIdExtensions;

namespace RvtSheetsToDWG
{
    /// <summary>
    /// Holds the state of one merge run, which the two public commands and the helpers they call
    /// all share: the flags, lists and paths read from the command file, the printer choice and the
    /// collected error texts.
    /// </summary>
    public sealed class Command
    {
        /// <summary>
        /// Receives the base name of each file as its import is attempted, so a file that is
        /// retried is added once per attempt.
        /// </summary>
        private readonly List<string> _layoutNames = new List<string>();
        /// <summary>
        /// Full exception texts gathered during the run. The folder command joins them into its
        /// error report at the end, with a line of ten dashes between entries.
        /// </summary>
        private List<string> TotalError = new List<string>();

        /// <summary>
        /// Shared scratch text. It holds the current file's base name during import, is the caption
        /// of the give-up warning box, and is reused for the layer-merge status line.
        /// </summary>
        private string _quatevik = "LanvoRo";
        private List<string> _orientationList = new List<string>();
        /// <summary>
        /// Paper heights and widths from the command file, matched by position to paper layouts.
        /// They are used only when the width count equals the number of sheet files.
        /// </summary>
        private List<double> _paperHeightList;
        private List<double> _paperWidthList;
        /// <summary>
        /// Printer name from the command file, passed to the paper-size helper together with the
        /// size lists.
        /// </summary>
        private string _printerName;
        /// <summary>
        /// File paths for the file command in automatic runs. ReadExportSheets replaces this list,
        /// and it comes back null if the JSON has no value for it.
        /// </summary>
        private List<string> _sheetFiles = new List<string>();
        /// <summary>
        /// Folder paths for the folder command in automatic runs. More than one folder also decides
        /// the output path.
        /// </summary>
        private List<string> _sheetFolders = new List<string>();

        private List<string> _printerList = new List<string>();
        /// <summary>
        /// Localized prompt and progress texts. It stays null if its construction throws an AutoCAD
        /// exception.
        /// </summary>
        private CustomAppLanguage _setLanguage;
        /// <summary>
        /// Flags copied from the command file. Either _runAcadVisible or _runAcadSilent makes
        /// AutoRunCmd true, which turns off the prompts and dialogs throughout.
        /// </summary>
        private bool _runAcadVisible, _runAcadSilent, _changeColorEntity, _hiddenViewport, _layerColor, _rasterToOle, _speedExport;
        /// <summary>
        /// Output path for the final save. It is read from the command file and overwritten by the
        /// folder command when more than one folder is given.
        /// </summary>
        private string _filePath;
        /// <summary>
        /// Printer choice read from the printer settings file. A printer other than the default
        /// plus a non-empty media name take precedence over the paper-size lists.
        /// </summary>
        private string _seMedia, _seSize, _sePrinter;
        /// <summary>
        /// When set, SetPrinterSettings shows the printer dialog before importing.
        /// </summary>
        private bool _turnonPrinterSettings;

        /// <summary>
        /// Silent runs show the window on its own: topmost, at the screen's top-left, with red
        /// medium-weight text. Other runs show it modeless and owned by AutoCAD's main window.
        /// </summary>
        private void ShowProgressBar(ProgressWindow progressWindow)
        {
            if (_runAcadSilent == true)
            {
                progressWindow.Topmost = true;                
                progressWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                progressWindow.TbProgress.FontSize = 12;
                progressWindow.TbProgress.FontWeight = System.Windows.FontWeights.Medium;
                progressWindow.TbProgress.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                progressWindow.Top = 0;
                progressWindow.Left = 0;
                progressWindow.Show();
            }
            else
            {
                Application.ShowModelessWindow(Application.MainWindow.Handle, progressWindow);
            }
        }

        private void SetLanguage()
        {
            // An AutoCAD runtime exception while building the texts is swallowed, leaving
            // _setLanguage as it was.
            try
            {
                // Get The Languages
                _setLanguage = new CustomAppLanguage();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Merges a list of DWG files. Settings must be read before GetPoint and
        /// SelectMergingFiles, since both check AutoRunCmd. Every early return still passes through
        /// finally, which closes the progress window and resets the command file.
        /// </summary>
        public void SheetsMergingCommand()
        {
            // Get the languages
            SetLanguage();

            // Setting printer for import
            SetPrinterSettings();

            // Loads the command file. If it is missing or unreadable, the fields keep their
            // previous values.
            ReadExportSheets();

            // Progress bar
            var progressWindow = new ProgressWindow();

            // Get Active Document
            var acDoc = Application.DocumentManager.MdiActiveDocument;

            // Because of the alias at the top, each catch (Exception) in this class catches
            // Autodesk.AutoCAD.Runtime.Exception only. Other exceptions pass through, except
            // OperationCanceledException, which is caught and ignored here.
            try
            {
                // Select Base Point
                var basePoint = GetPoint();

                // Check the null file
                if (AutoRunCmd() == false || _sheetFiles.Any() == false)
                {
                    // The warning dialog appears in interactive runs and in automatic runs with no
                    // sheet files. Only a result of false stops the command; true or null
                    // continue.
                    var wd = new WarningDialogueAcad();
                    var dialogResult = wd.ShowDialog();
                    // The clicking cross button in wpf window
                    if (dialogResult == false)
                    {
                        return;
                    }
                }

                // Select the FilePaths And Order By ascending
                var mergingFiles = SelectMergingFiles()?.OrderBy(s => s, new SemiNumericComparer()).ToList();
                // SemiNumericComparer gives the final order, replacing the dialog's own ordinal
                // sort. A null list or an empty selection ends the command.
                if (mergingFiles == null || mergingFiles.Count == 0) return;

                // Show progress bar
                ShowProgressBar(progressWindow);

                // Services for Import Sheets
                var sheetsImportService = new SheetsImportService();

                // Progress Bar Maximum
                progressWindow.ProgressBar.Maximum = mergingFiles.Count;

                // ------------------------------
                // Import Sheets From AutoCAD DWG
                // ------------------------------
                using (acDoc.LockDocument())
                {
                    // Counting steps
                    var i = 0;

                    // Restart if the import has an error
                    var restart = 0;
                    
                    // Running steps; restart > 0 means a file failed and is tried again,
                    // the last one too
                    while (i == 0 || i + 1 < mergingFiles.Count || restart > 0)
                    {
                        // Merging Files
                        foreach (var rawFile in mergingFiles)
                        {
                            // Find Proper File to run "while"
                            if (mergingFiles.IndexOf(rawFile) < i)
                            {
                                // Files already handled are skipped by comparing the file's first
                                // index in the list with i.
                                continue;
                            }

                            // i counts the files handled so far, so it is also the index of the
                            // next file to import. Example with three files: the second fails, i
                            // goes from 2 back to 1, the foreach breaks and the while restarts,
                            // skipping index 0 and retrying index 1.
                            i++;

                            // For a path ending in A-101.dwg this is "A-101", later used as the
                            // caption if the file is given up on.
                            _quatevik = Path.GetFileNameWithoutExtension(rawFile);
                            _layoutNames.Add(_quatevik);

                            // Progress Bar Updating
                            // ReSharper disable once AccessToModifiedClosure
                            progressWindow.ProgressBar.Dispatcher.Invoke(
                                // ReSharper disable once AccessToModifiedClosure
                                () => progressWindow.ProgressBar.Value = i,
                                System.Windows.Threading.DispatcherPriority.Background);
                            // ReSharper disable once AccessToModifiedClosure
                            progressWindow.TbProgress.Text = $@"{_setLanguage.Content5} -> {i}/{mergingFiles.Count}";

                            // Import Dialog
                            try
                            {
                                // basePoint is passed by ref, so the service can change it and the
                                // next file then gets the changed point. The automatic-run flag is
                                // passed along with the path.
                                sheetsImportService.ImportSheets(rawFile, AutoRunCmd(), ref basePoint);
                                // A success clears the failure count, so the next file starts with
                                // three attempts.
                                restart = 0;
                            }
                            catch (Exception ex)
                            {
                                // The counter is cleared after each import that succeeds and after
                                // a file is given up on, so each file gets up to three attempts in a
                                // row; on the third failure a warning is shown and the loop moves on
                                // to the next file.
                                restart++;
                                if (restart > 2)
                                {
                                    MessageBox.Show(@"""" + Path.GetFileName(rawFile) + @""" " + _setLanguage.Content6 + "\n\n" + ex, 
                                        _quatevik, 
                                        MessageBoxButtons.OK, 
                                        MessageBoxIcon.Warning);
                                    // continue keeps i, which is already past this file, so the
                                    // foreach moves to the next file with no retry. If this was
                                    // the last file, the zero count lets the while end.
                                    restart = 0;
                                    continue;
                                }

                                // Undoes the increment so that the next pass of the while lands on
                                // this same file.
                                i--;
                                acDoc.Editor.WriteMessage(ex.Message + @" -> """ + Path.GetFileName(rawFile) + @"""");

                                // Back To main Step
                                break;
                            }
                        }
                    }

                    // Check the speed import
                    // If yes => skip merging layers
                    if (_speedExport == false)
                    {
                        // Merge Some Layers
                        MergeLayers(progressWindow);
                    }
                }

                // Change Layout Name & Layouts Break
                OverrideNewLayouts(progressWindow);
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
            catch (Exception ex)
            {
                // In this command an AutoCAD error shows a message box and skips the remaining
                // steps, including layer merging and layout overriding.
                MessageBox.Show(ex.Message);
                TotalError.Add(ex.ToString());
            }
            finally
            {
                // Close Progress bar
                progressWindow.Close();

                // Reset the export settings
                WriteExportSheets();
            }
        }

        /// <summary>
        /// Merges the DWG files of one or more folders. Unlike the file command, the first try
        /// catches import errors and the second try's layer and layout steps still run. The first
        /// try's early returns each call WriteExportSheets themselves, since the finally that
        /// resets the command file belongs only to the second try.
        /// </summary>
        public void FoldersMergingCommand()
        {
            SetLanguage();

            // Progress bar
            var progressWindow = new ProgressWindow();

            // Get Active Document
            var acDoc = Application.DocumentManager.MdiActiveDocument;

            try
            {
                ReadExportSheets();

                #region auto naming Dwg
                // With more than one folder, the output path is built from the first folder's
                // parent: folders P\S1 and P\S2 give P\Merged_P.dwg. With a single folder, the
                // path from the command file stays.
                if (_sheetFolders?.FirstOrDefault() != null && _sheetFolders.Count > 1)
                {
                    var parentFolder = new DirectoryInfo(_sheetFolders.FirstOrDefault() ?? "Default").Parent;
                    _filePath = Path.Combine(parentFolder.FullName, "Merged_" + parentFolder.Name + ".dwg");
                }
                #endregion auto naming Dwg

                // Select Base Point
                var basePoint = GetPoint();

                // Check the null file
                if (AutoRunCmd() == false || _sheetFolders.Any() == false)
                {
                    var wd = new WarningDialogueAcad();
                    var dialogResult = wd.ShowDialog();
                    // The clicking cross button in wpf window
                    if (dialogResult == false)
                    {
                        // Returning here skips the second try, so the command file is reset
                        // directly on this path.
                        WriteExportSheets();
                        return;
                    }
                }

                // Select the FilePaths And Order By ascending
                var folders = SelectMergingFolder();
                // A null list, from a folder browse that returns false, ends the command.
                if (folders == null) { WriteExportSheets(); return; }
                var mergingFiles = new List<List<string>>();

                foreach (var folder in folders)
                {
                    // Only the top-level *.dwg files of each folder are taken, in the order the
                    // file system returns them. Unlike the file command, no sort is applied.
                    var files = new DirectoryInfo(folder).GetFiles("*.dwg") // Getting dwg files
                                .Select(file => file.FullName)
                                .ToList();
                    mergingFiles.Add(files);
                }
                
                // Folders keep their given order and their files follow one another. Folders
                // without DWG files add nothing, so when every folder is empty the command ends
                // here.
                var mergedFiles = FlattenNestedList(mergingFiles);
                if (mergedFiles == null || mergedFiles.Count == 0) { WriteExportSheets(); return; }

                // Show progress bar
                ShowProgressBar(progressWindow);

                // Services for Import Sheets
                var sheetsImportService = new SheetsImportService();

                // Progress Bar Maximum
                progressWindow.ProgressBar.Maximum = mergedFiles.Count;

                // ------------------------------
                // Import Sheets From AutoCAD DWG
                // ------------------------------
                using (acDoc.LockDocument())
                {
                    // Counting steps
                    var i = 0;

                    // Restart if the import has an error
                    var restart = 0;
                    
                    // Running steps; restart > 0 means a file failed and is tried again,
                    // the last one too
                    while (i == 0 || i + 1 < mergedFiles.Count || restart > 0)
                    {
                        // Merging Files
                        foreach (var rawFile in mergedFiles)
                        {
                            // Find Proper File to run "while"
                            if (mergedFiles.IndexOf(rawFile) < i)
                            {
                                continue;
                            }

                            i++;

                            _quatevik = Path.GetFileNameWithoutExtension(rawFile);
                            _layoutNames.Add(_quatevik);

                            // Progress Bar Updating
                            // ReSharper disable once AccessToModifiedClosure
                            progressWindow.ProgressBar.Dispatcher.Invoke(
                                // ReSharper disable once AccessToModifiedClosure
                                () => progressWindow.ProgressBar.Value = i,
                                System.Windows.Threading.DispatcherPriority.Background);
                            // ReSharper disable once AccessToModifiedClosure
                            progressWindow.TbProgress.Text = $@"{_setLanguage.Content5} -> {i}/{mergedFiles.Count}";

                            // Import Dialog
                            try
                            {
                                // Same retry scheme as the file command: three failures in a row
                                // give up on a file and move to the next.
                                sheetsImportService.ImportSheets(rawFile, AutoRunCmd(), ref basePoint);
                                restart = 0;
                            }
                            catch (Exception ex)
                            {
                                restart++;
                                if (restart > 2)
                                {
                                    MessageBox.Show(@"""" + Path.GetFileName(rawFile) + @""" " + _setLanguage.Content6 + "\n\n" + ex, 
                                        _quatevik, 
                                        MessageBoxButtons.OK, 
                                        MessageBoxIcon.Warning);
                                    restart = 0;
                                    continue;
                                }

                                i--;
                                acDoc.Editor.WriteMessage(ex.Message + @" -> """ + Path.GetFileName(rawFile) + @"""");

                                // Back To main Step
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
            catch (Exception ex)
            {
                // Errors here go to the command line and the error list rather than to a message
                // box. The method then goes on to the second stage.
                acDoc.Editor.WriteMessage(ex.ToString());
                TotalError.Add(ex.ToString());
            }

            // Runs after the import stage whether that stage finished, was cancelled or failed
            // with an AutoCAD error.
            try
            {
                // Check the speed import
                // If yes => skip merging layers
                if (_speedExport == false)
                {
                    // Merge Some Layers
                    MergeLayers(progressWindow);
                }

                // Change Layout Name & Layouts Break
                if (WarningDialogueAcad.WarningResultNumber != 3)
                {
                    // Skipped when the warning dialog's static result number is 3.
                    OverrideNewLayouts(progressWindow);
                }
            }
            catch (Exception ex)
            {
                acDoc.Editor.WriteMessage(ex.ToString());
                TotalError.Add(ex.ToString());
            }
            finally
            {
                // Close Progress bar
                progressWindow.Close();

                // Reset the export settings
                WriteExportSheets();
            }
            
            // Export Error
            if (TotalError.Any())
            {
                // Report error
                GetWebContent.ReportError = string.Join("\n" + new string('-', 10) + "\n", TotalError);
            }
        }
        
        // Function to flatten the nested list
        static IEnumerable<T> Flatten<T>(IEnumerable<IEnumerable<T>> nestedList)
        {
            // Lazy iterator: items are yielded sublist by sublist, in order, and only as the
            // caller enumerates.
            foreach (var sublist in nestedList)
            {
                foreach (var item in sublist)
                {
                    yield return item;
                }
            }
        }
        
        static List<string> FlattenNestedList(List<List<string>> nestedList)
        {
            // ToList runs the iterator once and returns a list, which is empty when every sublist
            // is empty.
            return Flatten(nestedList).ToList();
        }

        /// <summary>
        /// Returns the base point for the first import; the Z of a picked point is dropped.
        /// </summary>
        private Point2d GetPoint()
        {
            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                // Automatic runs use the origin without prompting.
                if (AutoRunCmd() == true)
                {
                    return new Point2d(0, 0);
                }

                var acDoc = Application.DocumentManager.MdiActiveDocument;
                Editor ed = acDoc.Editor;
                var ptOpts = new PromptPointOptions("") { Message = _setLanguage.Content1 };
                var ppr = ed.GetPoint(ptOpts);
                // Only Cancel maps to the origin; any other status returns the prompt's Value.
                if (ppr.Status == PromptStatus.Cancel)
                {
                    return new Point2d(0, 0);
                }

                var trueValuePoint = ppr.Value;
                return new Point2d(trueValuePoint.X, trueValuePoint.Y);
            }
        }

        /// <summary>
        /// Returns the files to merge. Automatic runs get a new list copied from _sheetFiles;
        /// otherwise it is the user's multi-select DWG choice, or null when the dialog is not
        /// confirmed.
        /// </summary>
        private List<string> SelectMergingFiles()
        {
            try
            {
                if (AutoRunCmd() == true)
                {
                    return _sheetFiles.ToList();
                }

                var openFileDialog = new OpenFileDialog("Select DWG files", string.Empty,
                    "dwg", string.Empty, OpenFileDialog.OpenFileDialogFlags.AllowMultiple);
                var dialogResult = openFileDialog.ShowModal();
                if (dialogResult == true)
                {
                    return openFileDialog.GetFilenames().OrderBy(i => i, new OrdinalStringComparer()).ToList();
                }

            }
            catch (Exception)
            {
                // An AutoCAD error while selecting becomes OperationCanceledException, which the
                // command catches without a message.
                throw new OperationCanceledException();
            }
            return null;
        }

        /// <summary>
        /// Returns the folders to merge. Automatic runs get the command file's list; otherwise it
        /// is the folders picked through BrownSavePath, or null when its browse returns false.
        /// </summary>
        private List<string> SelectMergingFolder()
        {
            try
            {
                if (AutoRunCmd() == true)
                {
                    // The same list object is returned, not a copy.
                    return _sheetFolders;
                }

                var brown = new BrownSavePath();
                var brownFolder = brown.BrownFolder();
                if (brownFolder == false)
                {
                    return null;
                }
                
                // FolderPathXs is static, so the picked folders are read from the class after
                // BrownFolder returns.
                return BrownSavePath.FolderPathXs.ToList();
            }
            catch (Exception)
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Merges the layers of each UniqLayerName group into one layer, all in a single
        /// transaction. That transaction is committed at the end even when some groups failed. A
        /// failed group is written to the command line and may leave its changes partly applied.
        /// </summary>
        private void MergeLayers(ProgressWindow progressWindow)
        {
            // Get the Active Document
            var acDoc = Application.DocumentManager.MdiActiveDocument;

            // Get the Database
            var database = acDoc.Database;

            // Get the Editor
            var ed = acDoc.Editor;

            // List of Layers
            var mergeLayers = new List<LayerInfo>();
            // Layers left untouched. They are also checked as replacement targets when their full
            // name matches a group's key.
            var restLayers = new List<LayerInfo>();

            using (acDoc.LockDocument())
            {
                using (var transaction = database.TransactionManager.StartTransaction())
                {
                    // Open the Layer table for read
                    using (var acLyrTbl = database.LayerTableId.OpenAs<LayerTable>(false, false, true))
                    {
                        // Search the rest Layers
                        foreach (ObjectId acObjId in acLyrTbl)
                        {
                            try
                            {
                                var acLyrTblRec = acObjId.GetObjectAs<LayerTableRecord>(true, false, true);
                                var layerName = acLyrTblRec.Name;

                                if (layerName == "0") continue;
                                // Layer "0", locked layers, the current layer, and names that do
                                // not start with "$" or hold fewer than two "$" are kept. For
                                // example, "$X$Walls" is a merge candidate, while "$Walls" and
                                // "Walls" are kept.
                                if (acLyrTblRec.IsLocked || database.Clayer == acLyrTblRec.Id ||
                                    !layerName.StartsWith("$") || !(layerName.Count(c => c == '$') >= 2))
                                {
                                    restLayers.Add(new LayerInfo(acLyrTblRec));
                                    continue;
                                }

                                mergeLayers.Add(new LayerInfo(acLyrTblRec));
                            }
                            catch (Exception ex)
                            {
                                ed.WriteMessage(ex.ToString());
                            }
                        }
                    }

                    using (var blkTbl = database.BlockTableId.GetObjectAs<BlockTable>())
                    {
                        // Merge candidates are grouped by UniqLayerName, which is also the key
                        // matched against the kept layers.
                        foreach (var mergeLayer in mergeLayers.GroupBy(l => l.UniqLayerName))
                        {
                            try
                            {
                                // MERGE THE LAYERS NAME
                                var orderLayers = mergeLayer.OrderBy(l => l.FullName).ToList();

                                // After sorting by FullName, the first layer survives. For layers
                                // A, B and C, entities on B and C move to A, B and C are erased,
                                // and A is renamed to the group key.
                                var newLayerInfo = orderLayers[0];
                                _quatevik = "MERGE LAYERS... " + newLayerInfo.UniqLayerName;

                                // The status line shows the group key while its entities are
                                // moved.
                                progressWindow.Dispatcher.Invoke(() => progressWindow.TbProgress.Text = _quatevik,
                                    System.Windows.Threading.DispatcherPriority.Background);
                                var updateLayers = orderLayers.Skip(1).Select(l => l.FullName).ToList();
                                // A kept layer that already bears the group's name takes the
                                // group's entities in place of the first layer.
                                LayerInfo layerReplace = restLayers.FirstOrDefault(info =>
                                    string.Equals(info.FullName, mergeLayer.Key, StringComparison.OrdinalIgnoreCase));

                                // Update the layers
                                foreach (var blockTableRecordId in blkTbl)
                                {
                                    // Every block table record is walked, so entities in model
                                    // space, in each layout and in every block definition are all
                                    // reassigned.
                                    foreach (var entity in GetEntities(blockTableRecordId.GetObjectAs<BlockTableRecord>()))
                                    {
                                        // An entity on one of the group's layers is moved to that
                                        // kept layer when it exists, and the merge rule is not
                                        // applied to it.
                                        if (layerReplace != null && (entity.Layer == newLayerInfo.FullName ||
                                                                     updateLayers.Contains(entity.Layer)))
                                        {
                                            entity.SetLayerId(layerReplace.Layer.Id, false);
                                            continue;
                                        }

                                        if (updateLayers.Contains(entity.Layer))
                                        {
                                            // Without a same-named kept layer, entities on the
                                            // later layers of the group go to the first layer;
                                            // entities already on the first layer stay.
                                            entity.SetLayerId(newLayerInfo.Layer.Id, false);
                                        }
                                    }
                                }

                                // Erase Old Layers
                                foreach (var info in orderLayers.Skip(1))
                                {
                                    // The later layers are erased only after the entity pass, so
                                    // the walked entities have already been moved off them.
                                    info.Layer.Erase();
                                }
                                // Rename new Layers; erase instead when a kept layer bears the
                                // group's name, as its entities went there
                                if (layerReplace == null)
                                {
                                    newLayerInfo.Layer.Name = newLayerInfo.UniqLayerName;
                                }
                                else
                                {
                                    newLayerInfo.Layer.Erase();
                                }
                            }
                            catch (Exception ex)
                            {
                                ed.WriteMessage(ex.ToString());
                            }
                        }
                    }

                    // Commits all groups together, including any partial changes from failed
                    // groups.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Prepares every layout of the drawing in one transaction. In automatic runs it deletes up
        /// to three layouts whose trailing number is 1 or 2. For each paper layout it sets the
        /// printer or paper size plus extents-to-fit plot settings, and handles the viewports.
        /// LastStepForExport runs afterwards even when this part failed.
        /// </summary>
        public void OverrideNewLayouts(ProgressWindow progressWindow)
        {
            // Get the Active Document
            var acDoc = Application.DocumentManager.MdiActiveDocument;

            // Get the Database
            var database = acDoc.Database;

            // Get the Editor
            var ed = acDoc.Editor;

            // The localized regenerating text. Its length also caps the layout name shown in the
            // progress text.
            var regeneratingLayout = _setLanguage.Content3;

            try
            {
                // Read Json
                GeneralSettingWd.JsonSetting.ReadJson();

                using (Application.DocumentManager.MdiActiveDocument.LockDocument())
                {
                    using (var transaction = acDoc.TransactionManager.StartTransaction())
                    {
                        var dbDictionary = transaction.GetObject(database.LayoutDictionaryId,
                            OpenMode.ForRead) as DBDictionary;
                        int totalLayout = dbDictionary.Count;

                        // count is the position of the current paper layout among those not
                        // deleted, and it indexes the paper-size lists. Deleted layouts and Model
                        // skip the increment by continuing, while layouts that throw still advance
                        // it.
                        int count = 0;
                        // Deletion is allowed while this is 0, 1 or 2, so at most three layouts
                        // are deleted.
                        int deleteLayout = 0;

                        // Running all layouts
                        foreach (DBDictionaryEntry entry in dbDictionary)
                        {
                            try
                            {
                                var layoutId = entry.Value;
                                // Each layout is opened for write because its plot settings are
                                // changed below.
                                using (var obj = transaction.GetObject(layoutId, OpenMode.ForWrite))
                                {
                                    if (obj is Layout importLayout)
                                    {
                                        // Abbreviate layout name when not running silently
                                        int uniqLength = regeneratingLayout.Length;
                                        string importName = importLayout.LayoutName;
                                        // Example: with a 20-character regenerating text, a
                                        // 30-character layout name shows only its first 20
                                        // characters. Silent runs show the full name.
                                        if (_runAcadSilent == false && importLayout.LayoutName.Length > uniqLength)
                                        {
                                            importName = importName.Substring(0, uniqLength);
                                        }
                                        // Progress Bar Updating
                                        progressWindow.Dispatcher.Invoke(
                                            () => progressWindow.TbProgress.Text = regeneratingLayout + " -> " + importName + "...",
                                            System.Windows.Threading.DispatcherPriority.Background);

                                        if (AutoRunCmd() == true && (deleteLayout <= 2))
                                        {
                                            // "Layout1" gives "1" and "Sheet-12" gives "12". A
                                            // name of digits only, such as "12", has no leading
                                            // non-digit, so it gives an empty string that fails to
                                            // parse.
                                            string numberString = ExtractLastNumbers(importLayout.LayoutName);
                                            // Convert the number string to an integer
                                            if (int.TryParse(numberString, out int number))
                                            {
                                                // Only trailing values 1 and 2 delete the layout, so
                                                // "A01" is deleted but "Sheet-12" is kept.
                                                if (number > 0 && number <= 2)
                                                {
                                                    // Delete the layout
                                                    LayoutManager.Current.DeleteLayout(importLayout.LayoutName);
                                                    totalLayout--;
                                                    deleteLayout++;
                                                    continue;
                                                }
                                            }
                                        }

                                        // Model has no sheet, so like a deleted layout it does
                                        // not advance count.
                                        if (importLayout.ModelType) continue;

                                        // Check whether the current tab is in the layout / model tab
                                        if (importLayout.ModelType == false)
                                        {
                                            // The layout's block table record holds its viewports,
                                            // which FreezeVp walks.
                                            var importLayoutBtr = transaction.GetObject(importLayout.BlockTableRecordId,
                                                OpenMode.ForRead) as BlockTableRecord;
                                            var importSettingValidator = PlotSettingsValidator.Current;

                                            // Read printer Settings From EXE
                                            ReadPrinterSettings();
                                            // The printer settings file is reread for each layout.
                                            // A chosen printer other than the default, together
                                            // with a non-empty media name, takes precedence over
                                            // the paper-size lists.
                                            if (_sePrinter != PrinterSettingsWd.ByDefault 
                                                && !string.IsNullOrEmpty(_seMedia))
                                            {
                                                // Sets the plot device and media in this layout's
                                                // plot settings.
                                                importSettingValidator.SetPlotConfigurationName(importLayout, _sePrinter, _seMedia);
                                            }
                                            else
                                            {
                                                // Paper sizes are applied by position only when
                                                // there is one width per sheet file; count includes
                                                // every paper layout not deleted above.
                                                if (AutoRunCmd() == true
                                                    && _sheetFiles != null 
                                                    && _sheetFiles.Count == _paperWidthList.Count
                                                    && _speedExport == false)
                                                {
                                                    // Width and height are taken at index count; for
                                                    // example, the third paper layout kept uses
                                                    // _paperWidthList[2] and _paperHeightList[2].
                                                    new SetLayoutPaper().SetPaperSize(
                                                        importSettingValidator, 
                                                        _printerName, 
                                                        importLayout,
                                                        _paperWidthList[count], 
                                                        _paperHeightList[count]);
                                                }
                                            }

                                            // These settings apply to every paper layout in either
                                            // printer branch: plot the drawing extents, centered,
                                            // scaled to fit the paper.
                                            importSettingValidator.SetPlotType(importLayout, Autodesk.AutoCAD.DatabaseServices.PlotType.Extents);
                                            importSettingValidator.SetUseStandardScale(importLayout, false);
                                            importSettingValidator.SetPlotCentered(importLayout, true);
                                            importSettingValidator.SetStdScaleType(importLayout, StdScaleType.ScaleToFit);
                                            importSettingValidator.SetZoomToPaperOnUpdate(importLayout, true);
                                            // Refreshes the validator's device and media lists for
                                            // this layout after the changes.
                                            importSettingValidator.RefreshLists(importLayout);

                                            // Freeze layers
                                            FreezeVp(transaction, importLayout, importLayoutBtr, ed);
                                        }
                                    }
                                }
                            }
                            catch (Autodesk.AutoCAD.Runtime.Exception ex)
                            {
                                ed.WriteMessage(ex.ToString());
                                TotalError.Add(ex.ToString());
                            }
                            // Reached after a success or a caught error, but not after a continue.
                            count++;
                        }

                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside a single layout, such as opening the layout dictionary, go to the
                // command line and the error list.
                ed.WriteMessage(ex.ToString());
                TotalError.Add(ex.ToString());
            }

            // Last Steps
            LastStepForExport(progressWindow, ed, acDoc);
        }

        /// <summary>
        /// Returns the run of digits that ends the string after at least one non-digit, or an empty
        /// string when there is no such run.
        /// </summary>
        private static string ExtractLastNumbers(string input)
        {
            Match match = Regex.Match(input, @"\D+(\d+)$");
            return match.Success ? match.Groups[1].Value : "";
        }

        /// <summary>
        /// Final clean-up after the layouts. It sets the progress text, then runs the text-width
        /// and block-text changes, entity colours, audit and purge according to the flags. In
        /// automatic runs with an output path, it saves the drawing and queues two commands. An
        /// AutoCAD error skips the remaining steps and is logged.
        /// </summary>
        private void LastStepForExport(ProgressWindow progressWindow,
            Editor ed,
            Document mdiActiveDocument)
        {
            try
            {
                progressWindow.Dispatcher.Invoke(
                    () => progressWindow.TbProgress.Text = "AUDITING PROJECT!",
                    System.Windows.Threading.DispatcherPriority.Background);

                // Speed export skips these text changes and, further down, the audit and purge.
                if (_speedExport == false)
                {
                    GetAllMText.ChangeTxtWidth();
                    ChangeMTextInBlock.ChangeTextBlockLayout();
                }

                // Change Color Entity
                if (_changeColorEntity == true || _layerColor == true)
                {
                    // Runs when either colour flag is set.
                    new ChangeEntityColor().ChangeEntityColorToLayerColor();
                }

                // Purge Layers and Block
                if (_speedExport == false)
                {
                    // The audit runs before the layer purge.
                    new Audit().AuditProject();
                    new PurgeLayer().PurgeLayers();
                }

                // Auto Figure out the Title & viewport extents & SSM
                if (AutoRunCmd() == true && string.IsNullOrEmpty(_filePath) == false)
                {
                    // Fit To All The Viewport
                    mdiActiveDocument.SendStringToExecute("MsExtentsLayout ", true, false, false);
                    // Saves to _filePath in the AC1032 DWG format. The true argument renames any
                    // existing file to a backup first.
                    mdiActiveDocument.Database.SaveAs(_filePath, true, DwgVersion.AC1032, null);
                    // The trailing space in each queued string acts as Enter, so the command runs
                    // without waiting for input.
                    mdiActiveDocument.SendStringToExecute("MSCreateSSM ", true, false, false);
                }
            }
            catch (Exception ex)
            {
                ed.WriteMessage(ex.ToString());
                TotalError.Add(ex.ToString());
            }
        }

        /// <summary>
        /// Explodes every block reference in the record into that same record. ExplodeToOwnerSpace
        /// adds the exploded pieces but leaves the reference itself in place. Items that fail with
        /// an AutoCAD error are skipped.
        /// </summary>
        private void ExplodeBtr(Database database, Transaction transaction, BlockTableRecord btrs)
        {
            foreach (var objectId in btrs)
            {
                try
                {
                    var dbo = transaction.GetObject(objectId, OpenMode.ForWrite);
                    if (dbo is BlockReference br)
                    {
                        br.ExplodeToOwnerSpace();
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Turns on every viewport in the layout's block table record. When the general FreezeVp
        /// setting or the hidden-viewport flag is set, it also freezes the layer each viewport is
        /// on. An AutoCAD error stops the walk for this layout and is written to the command line.
        /// </summary>
        private void FreezeVp(Transaction transaction, Layout importLayout, BlockTableRecord btrs, Editor ed)
        {
            try
            {
                // Automatic runs without the hidden-viewport flag leave viewports as they are;
                // interactive runs always go on.
                if (AutoRunCmd() == true && _hiddenViewport == false)
                {
                    return;
                }

                // Get all the viewport
                var viewportIds = importLayout.GetViewports();
                // A layout that reports no viewports needs no walk.
                if (viewportIds.Count == 0)
                {
                    return;
                }

                foreach (var objId in btrs)
                {
                    // Objects are opened for write even when they sit on a locked layer (the last
                    // argument), so viewports on locked layers can still be changed.
                    using (var dbObj = transaction.GetObject(objId, OpenMode.ForWrite, false, true))
                    {
                        if (dbObj is Viewport pView)
                        {
                            if (pView.On == false)
                            {
                                pView.On = true;
                            }

                            if (GeneralSettingWd.FreezeVp || _hiddenViewport == true)
                            {
                                // Open the Layer table for read
                                if (transaction.GetObject(pView.LayerId, OpenMode.ForWrite) is LayerTableRecord layerTableRecord)
                                {
                                    if (layerTableRecord.IsFrozen == false)
                                    {
                                        layerTableRecord.IsFrozen = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                ed.WriteMessage(ex.ToString());
            }
        }

        /// <summary>
        /// Lazy walk over a block table record, yielding the objects that TryGetObjectAs returns as
        /// entities and skipping nulls. Entities are opened only as the caller iterates.
        /// </summary>
        private IEnumerable<Entity> GetEntities(BlockTableRecord btr)
        {
            foreach (ObjectId objectId in btr)
            {
                var ent = objectId.TryGetObjectAs<Entity>(true, true);
                if (ent == null) 
                    continue;
                
                yield return ent;
            }
        }

        private bool AutoRunCmd()
        {
            // Either run flag marks an automatic run, driven by the command file.
            return _runAcadSilent == true || _runAcadVisible == true;
        }

        /// <summary>
        /// After an automatic run, overwrites the command file with a settings object whose seven
        /// flags are false and whose lists and paths are written as null, so the next read finds no
        /// automatic run. Interactive runs leave the file unchanged.
        /// </summary>
        private void WriteExportSheets()
        {
            if (AutoRunCmd() == true)
            {
                // Then write all of them out to a file with JsonConvert
                var garvoRio = new GarvoRio
                {
                    ChangeColorEntity = false,
                    HiddenViewport = false,
                    RasterToOle = false,
                    LayerColor = false,
                    RunAcadSilent = false,
                    RunAcadVisible = false,
                    SpeedExport = false
                   
                };

                var convert = JsonConvert.SerializeObject(garvoRio, Formatting.Indented);
                File.WriteAllText(CustomMn.AcadAppFolder.AcadCmd, convert);
            }
        }

        private void ReadExportSheets()
        {
            // The bare catch swallows every failure, including a missing file, bad JSON or a null
            // result; the fields then keep their earlier values.
            try
            {
                var convert = File.ReadAllText(CustomMn.AcadAppFolder.AcadCmd);

                // Then read from a file with JsonConvert
                var garvoRio = JsonConvert.DeserializeObject<GarvoRio>(convert);
                _runAcadSilent = garvoRio.RunAcadSilent;
                _runAcadVisible = garvoRio.RunAcadVisible;
                _sheetFiles = garvoRio.SheetFiles;
                _sheetFolders = garvoRio.SheetFolder;
                _paperWidthList = garvoRio.PaperWidthList;
                _paperHeightList = garvoRio.PaperHeightList;
                _printerName = garvoRio.PrinterName;
                _orientationList = garvoRio.OrientationList;
                _changeColorEntity = garvoRio.ChangeColorEntity;
                _hiddenViewport = garvoRio.HiddenViewport;
                _layerColor = garvoRio.LayerColor;
                _rasterToOle = garvoRio.RasterToOle;
                _speedExport = garvoRio.SpeedExport;
                _filePath = garvoRio.FilePath;
            }
            catch
            {
                // ignored
            }
        }


        /// <summary>
        /// Loads the printer choice when its settings file exists. Its catch covers AutoCAD
        /// exceptions only, so JSON or null errors pass to the caller.
        /// </summary>
        private void ReadPrinterSettings()
        {
            try
            {
                // Check the printer settings
                if (File.Exists(CustomMn.AcadAppFolder.PrinterSettings) == false)
                {
                    return;
                }

                var json = File.ReadAllText(CustomMn.AcadAppFolder.PrinterSettings);

                // Then read from a file with JsonConvert
                var converted = JsonConvert.DeserializeObject<AcadPrinters>(json);
                _printerList = converted.Printers;
                _sePrinter = converted.SePrinter;
                _seSize = converted.SeSize;
                _seMedia = converted.SeMedia;
                _turnonPrinterSettings = converted.TurnOnPrinterSettings;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Reads the printer file, then shows the printer dialog modally only when its turn-on flag
        /// is set; the dialog object is created either way.
        /// </summary>
        private void SetPrinterSettings()
        {
            ReadPrinterSettings();

            var printerSettingsWd = new PrinterSettingsWd();
            if (_turnonPrinterSettings == true)
            {
                printerSettingsWd.ShowDialog();
            }
        }

        /// <summary>
        /// Shape of the command file. Newtonsoft maps these public fields to JSON keys of the same
        /// names, such as "SheetFolder", so renaming a field changes the file format.
        /// </summary>
        private class GarvoRio
        {
            public bool ChangeColorEntity;
            public bool HiddenViewport;
            public bool LayerColor;
            public List<string> OrientationList;
            public List<double> PaperHeightList;
            public List<double> PaperWidthList;
            public string PrinterName;
            public bool RasterToOle;
            public bool RunAcadSilent;
            public bool RunAcadVisible;
            public bool SpeedExport;
            public List<string> SheetFiles;
            public List<string> SheetFolder;   
            public string FilePath;
        }

        /// <summary>
        /// Shape of the printer settings file, mapped to JSON by field name in the same way as the
        /// command file.
        /// </summary>
        private class AcadPrinters
        {
            public List<string> Printers;
            public string SePrinter;
            public List<string> PaperSizeList;
            public List<string> MediaList;
            public string SeSize;
            public string SeMedia;
            public bool TurnOnPrinterSettings;
        }
    }
}
