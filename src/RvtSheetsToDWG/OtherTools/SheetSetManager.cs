/*
 * Builds an AutoCAD sheet set from the paper-space layouts of the active drawing and then opens
 * it. The constructor does all the work. It reads and sorts the layout names and puts a .dst file
 * next to the drawing by copying a template from the settings folder. It then locks the sheet set
 * database, imports one sheet per layout, and unlocks and closes the database. Last, it queues the
 * command-line sheet set command, which opens the new file once AutoCAD is idle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using RvtSheetsToDWG.Lib;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace RvtSheetsToDWG.OtherTools
{
    public class SheetSetManager
    {
        private readonly LanvoRo.Resources.MNConstraint _mnConstraint = new();
        /// <summary>
        /// Used as both the template name in the settings folder and the file name written beside
        /// the drawing.
        /// </summary>
        private string _dstFileName = "Lanvoro_ssm.dst";

        public SheetSetManager()
        {
            CreateSheetSetManager();
        }

        public void CreateSheetSetManager()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            // An unsaved drawing has no folder to put the .dst file in and no file for the sheets
            // to point at.
            if (!doc.IsNamedDrawing)
            {
                MessageBox.Show("Please save your project first!", string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            var name = doc.Name;
            var layoutNames = GetLayoutName(doc);
            var ed = doc.Editor;
            var desFile = Path.Combine(Path.GetDirectoryName(name), _dstFileName);
            // Removes an old sheet set file. If it cannot be deleted, for example because it is
            // open, the next candidate gets a numbered suffix after the extension
            // ("Lanvoro_ssm.dst_dup0", then "_dup1"). The loop ends on the first candidate that is
            // missing or could be deleted.
            for (int i = 0; File.Exists(desFile); i++)
            {
                try
                {
                    File.Delete(desFile);
                    break;
                }
                catch (Exception)
                {
                    desFile = Path.Combine(Path.GetDirectoryName(name), _dstFileName + $"_dup{i}");
                }
            }
            const string descTitle = "Sheet Set Object created by LANVORO";
            var sheetSetMgr = new ACSMCOMPONENTS24Lib.AcSmSheetSetMgr();
            ACSMCOMPONENTS24Lib.AcSmDatabase sheetSetDatabase;
            ACSMCOMPONENTS24Lib.AcSmSheetSet sheetSet;
            // The copy runs only after the loop above has made sure nothing exists at desFile,
            // because File.Copy without overwrite throws when the target exists.
            var filePath = GetDesFile(desFile);
            sheetSetDatabase = sheetSetMgr.CreateDatabase(filePath, "", true);
            sheetSet = sheetSetDatabase.GetSheetSet();
            try
            {
                // The database must stay locked while the name, description and sheets are
                // written. The finally block unlocks it even if an import fails.
                sheetSetDatabase.LockDb(sheetSetDatabase);
                sheetSet.SetName(Path.GetFileNameWithoutExtension(doc.Name));
                sheetSet.SetDesc(descTitle);
                // Layouts come in descending order and num counts down. For A10, A2 and A1, the
                // sheets are numbered 3, 2 and 1, so the numbers rise in natural layout order.
                var num = layoutNames.Count;
                foreach (var layout in layoutNames)
                {
                    // The layout name serves as description, title and layout reference, and every
                    // sheet points back to the drawing at name.
                    ImportSheet(sheetSet, layout, layout, $"{num--}", name, layout);
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                // Only AutoCAD runtime exceptions are reported here. Other exceptions still pass
                // through the finally block and then propagate to the caller.
                ed.WriteMessage(e.ToString());
                MessageBox.Show(e.Message);
            }
            finally
            {
                // Passing true commits the changes made while locked. Closing follows the unlock
                // so the file is released before the open command below runs.
                sheetSetDatabase.UnlockDb(sheetSetDatabase, true);
                sheetSetMgr.Close(sheetSetDatabase);
            }
            // The leading dot runs the built-in command, and the dash selects its command-line
            // form. The quotes allow spaces in the path, and the carriage return submits it. The
            // command is queued, so it runs after this method returns.
            doc.SendStringToExecute(".-opensheetset \"" + filePath + "\"\r", true, false, false);
        }

        private string GetDesFile(string desFile)
        {
            var srcFile = Path.Combine(_mnConstraint.Settings, _dstFileName);
            File.Copy(srcFile, desFile);
            return desFile;
        }

        private string CreateEmptyFile(string desFile)
        {
            File.WriteAllText(desFile, string.Empty);
            return desFile;
        }

        private ACSMCOMPONENTS24Lib.AcSmSubset CreateSubSheet(ACSMCOMPONENTS24Lib.AcSmDatabase sheetSetDatabase,
            string name,
            string description,
            string newSheetLocation = "",
            string newSheetDWTLocation = "",
            string newSheetDWTLayout = "",
            bool promptForDWT = false)
        {
            var createSubset = sheetSetDatabase.GetSheetSet().CreateSubset(name, description);
            var dwgFolderPath = Path.GetDirectoryName(sheetSetDatabase.GetFileName());
            var locationReference = createSubset.GetNewSheetLocation();
            if (!string.IsNullOrEmpty(newSheetLocation)) { locationReference.SetFileName(newSheetLocation); }
            else { locationReference.SetFileName(dwgFolderPath); }
            createSubset.SetNewSheetLocation(locationReference);
            // The subset's own default template layout is the object that is changed and written
            // back.
            var newSheetDwtLocation = createSubset.GetDefDwtLayout();
            if (newSheetDWTLocation != "")
            {
                newSheetDwtLocation.SetFileName(newSheetDWTLocation);
                newSheetDwtLocation.SetName(newSheetDWTLayout);
                createSubset.SetDefDwtLayout(newSheetDwtLocation);
            }
            createSubset.SetPromptForDwt(promptForDWT);
            return createSubset as ACSMCOMPONENTS24Lib.AcSmSubset;
        }

        private ACSMCOMPONENTS24Lib.AcSmSheet AddSheet(ACSMCOMPONENTS24Lib.IAcSmComponent component,
           string name,
           string description,
           string title,
           string number)
        {
            ACSMCOMPONENTS24Lib.AcSmSheet addNewSheet;
            if (component.GetTypeName() == "AcSmSubset")
            {
                var acSmSubset = component as ACSMCOMPONENTS24Lib.AcSmSubset;
                addNewSheet = acSmSubset.AddNewSheet(name, description);
                acSmSubset.InsertComponent(addNewSheet, null);
            }
            else
            {
                addNewSheet = component.GetDatabase().GetSheetSet().AddNewSheet(name, description);
                component.GetDatabase().GetSheetSet().InsertComponent(addNewSheet, null);
            }
            addNewSheet.SetNumber(number);
            addNewSheet.SetTitle(title);
            return addNewSheet;
        }

        private ACSMCOMPONENTS24Lib.AcSmSheet ImportSheet(ACSMCOMPONENTS24Lib.IAcSmComponent component,
            string description,
            string title,
            string number, string fileName, string layout)
        {
            var sheetLayout = new ACSMCOMPONENTS24Lib.AcSmAcDbLayoutReference();
            // The reference has to be initialised against the owning component before its file and
            // layout name are set.
            sheetLayout.InitNew(component);
            sheetLayout.SetFileName(fileName);
            sheetLayout.SetName(layout);
            ACSMCOMPONENTS24Lib.AcSmSheet importsheet;
            // A subset takes the sheet itself. For anything else, the sheet goes to the top level
            // of the component's sheet set. The call above passes the sheet set, so it takes the
            // second branch.
            if (component.GetTypeName() == "AcSmSubset")
            {
                var acSmSubset = component as ACSMCOMPONENTS24Lib.AcSmSubset;
                importsheet = acSmSubset.ImportSheet(sheetLayout);
                acSmSubset.InsertComponent(importsheet, null);
            }
            else
            {
                importsheet = component.GetDatabase().GetSheetSet().ImportSheet(sheetLayout);
                component.GetDatabase().GetSheetSet().InsertComponent(importsheet, null);
            }
            importsheet.SetDesc(description);
            importsheet.SetTitle(title);
            importsheet.SetNumber(number);
            return importsheet;
        }

        /// <summary>
        /// get layouts from active cad document
        /// </summary>
        /// <returns>if no exception, return layout list</returns>
        private List<string> GetLayoutName(Document document)
        {
            var layoutNames = new List<string>();
            // Locks the active document, which is the same document the caller passes in, while
            // its layout dictionary is read.
            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            using (var trans = document.TransactionManager.StartTransaction())
            {
                var layoutDictionary = trans.GetObject(document.Database.LayoutDictionaryId, OpenMode.ForRead) as DBDictionary;
                foreach (var entry in layoutDictionary)
                {
                    var entryId = entry.Value;
                    using (var layoutObj = trans.GetObject(entryId, OpenMode.ForWrite))
                    {
                        var layout = layoutObj as Layout;
                        if (layout != null)
                        {
                            // The Model tab is also stored as a layout, so it is skipped to leave
                            // paper-space layouts only.
                            if (layout.ModelType) continue;
                            layoutNames.Add(layout.LayoutName);
                        }
                    }
                }
                trans.Commit();
            }
            // Sorting descending with a case-insensitive natural comparer, A10, a2 and A1 come out
            // in that order, which is what the countdown numbering relies on.
            return layoutNames.OrderByDescending(s => s, new OrdinalStringComparer()).ToList();
        }
    }
}
