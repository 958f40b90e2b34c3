/*
 * Relinks paper-space block references by a number embedded in their block names.
 * ChangeTextBlockLayout selects every block reference in paper space, opens each for write and
 * groups them by the digits found between two hyphens in the block name. For each numbered group,
 * RenameBlock renames the first reference's definition and ReplaceBlock retargets the references.
 * Each of these runs in its own transaction nested inside the outer one. Finally MText background
 * fill is switched off in the definition of each group's first reference, and the outer
 * transaction commits everything.
 */
using RvtSheetsToDWG.Lib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

using app = Autodesk.AutoCAD.ApplicationServices.Application;
using db = Autodesk.AutoCAD.DatabaseServices;

namespace RvtSheetsToDWG.OtherTools
{
    public class ChangeMTextInBlock
    {
        public static void ChangeTextBlockLayout()
        {
            var doc = app.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            // DXF code 0 matches the entity type INSERT, and code 67 equal to 1 keeps only
            // entities in paper space.
            TypedValue[] typeValues = new TypedValue[2];
            typeValues.SetValue(new TypedValue((int)DxfCode.Start, "INSERT"), 0);
            typeValues.SetValue(new TypedValue((int)DxfCode.ViewportVisibility, 1), 1);

            using (doc.LockDocument())
            {
                using (var transaction = db.TransactionManager.StartTransaction())
                {
                    var resultSelectionSet = ed.SelectAll(new SelectionFilter(typeValues));
                    // If nothing matches, the method returns before any change and the transaction
                    // is discarded.
                    if (resultSelectionSet.Status != PromptStatus.OK) return;

                    // Opening for write with forceOpenOnLockedLayer set to true lets references on
                    // locked layers be edited too.
                    var brRefs =
                        (from id in resultSelectionSet.Value.GetObjectIds()
                         let obj = transaction.GetObject(id, OpenMode.ForWrite, false, true)
                         let br = (BlockReference)obj
                         select br).ToList();

                    // References whose names carry no number are grouped under a null key. That
                    // group is skipped in the loop below but still reaches ChangeMtextBg.
                    var brNestedList =
                        (from br in brRefs
                         let numberId = GetNumberId(br.Name)
                         group br by numberId into grp
                         select grp.ToList()).ToList();

                    foreach (var brList in brNestedList)
                    {
                        var br = brList.FirstOrDefault();
                        var numberId = GetNumberId(br.Name);
                        if (string.IsNullOrEmpty(numberId)) continue;
                        var tbName = GetTbName(br.Name, numberId);
                        // RenameBlock works on the working database and only shows an alert if the
                        // target name already exists or the source name is missing.
                        RenameBlock(br.Name, tbName);
                        foreach (var reference in brList)
                        {
                            // Replace block
                            ReplaceBlock(db, reference.Name, br.Name);
                        }
                    }
                    ChangeMtextBg(transaction, brNestedList);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Returns the first run of digits with a hyphen on each side, for example "101" from
        /// "TB-101-A". A name such as "TB-101" gives null because no hyphen follows the digits.
        /// </summary>
        private static string GetNumberId(string input)
        {
            string numberPattern = "(?<=-)\\d+(?=-)";
            Match match = Regex.Match(input, numberPattern);
            if (match.Success)
            {
                return match.Value;
            }
            else return null;
        }

        /// <summary>
        /// Drops the first three characters, keeps the text up to the next hyphen and appends the
        /// number: "TB_Frame-101-A" with "101" gives "Frame-101". With no hyphen left, it falls
        /// back to "TitleBlock_101".
        /// </summary>
        private static string GetTbName(string input, string numberId)
        {
            string result = input.Substring(3);
            int index = result.IndexOf('-');
            if (index != -1)
                return result.Substring(0, index) + "-" + numberId;
            else
                return "TitleBlock_" + numberId;
        }

        /// <summary>
        /// Only the first reference of each group is used, so the block definition it points to at
        /// this moment is the one visited. MText is matched by exact type, so subclasses are left
        /// as they are.
        /// </summary>
        private static void ChangeMtextBg(Transaction transaction, List<List<BlockReference>> brNestedList)
        {
            var brList = (from brgroup in brNestedList
                          let br = brgroup.FirstOrDefault()
                          select br).ToList();
            foreach (var br in brList)
            {
                var curSpaceBlockDef = (BlockTableRecord)transaction.GetObject(br.BlockTableRecord, OpenMode.ForRead);
                foreach (var entId in curSpaceBlockDef)
                {
                    var ent = (Entity)entId.GetObject(OpenMode.ForRead, false, true);
                    if (ent.GetType() == typeof(MText))
                    {
                        var mText = (MText)transaction.GetObject(entId, OpenMode.ForWrite, false, true);
                        mText.BackgroundFill = false;
                    }

                }
            }
        }

        /// <summary>
        /// Points every reference of the block oldName at the definition newName. When no such
        /// definition exists yet, it loads newName.dwg from the support search paths. An early
        /// return leaves the transaction uncommitted, so nothing from that call is kept.
        /// </summary>
        private static void ReplaceBlock(db.Database db, string oldName, string newName)
        {
            using (var transaction = db.TransactionManager.StartTransaction())
            {
                var blkTbl = (BlockTable)transaction.GetObject(db.BlockTableId, OpenMode.ForRead);
                if (!blkTbl.Has(oldName))
                {
                    app.ShowAlertDialog(oldName + " not found");
                    return;
                }

                var oldBlkTblRecId = blkTbl[oldName];
                ObjectId newBlkTblRecId;
                if (blkTbl.Has(newName))
                {
                    newBlkTblRecId = blkTbl[newName];
                }
                else
                {
                    try
                    {
                        string dwgPath = HostApplicationServices.Current.FindFile(newName + ".dwg", db, FindFileHint.Default);
                        using (var dwg = new db.Database(false, true))
                        {
                            dwg.ReadDwgFile(dwgPath, FileOpenMode.OpenForReadAndAllShare, true, null);
                            // Insert copies the drawing's model space into a new block definition
                            // named newName.
                            newBlkTblRecId = db.Insert(newName, dwg, true);
                        }
                    }
                    catch (Exception)
                    {
                        app.ShowAlertDialog(newName + " not found");
                        return;
                    }
                }

                // Replace all blocks
                var oldBlkTblRec = (BlockTableRecord)transaction.GetObject(oldBlkTblRecId, OpenMode.ForRead);
                var brIds = oldBlkTblRec.GetBlockReferenceIds(true, true);
                foreach (var brId in brIds)
                {
                    var br = (BlockReference)transaction.GetObject(brId, OpenMode.ForWrite, false, true);
                    br.BlockTableRecord = newBlkTblRecId;
                }
                transaction.Commit();
            }
        }

        public static void RenameBlock(string oldName, string newName)
        {
            var db = HostApplicationServices.WorkingDatabase;
            using (var transaction = db.TransactionManager.StartTransaction())
            {
                var acBlkTbl = (BlockTable)transaction.GetObject(db.BlockTableId, OpenMode.ForRead);
                if (acBlkTbl.Has(oldName))
                {
                    // The rename can only occur if the new name doesn't exist
                    if (acBlkTbl.Has(newName))
                        app.ShowAlertDialog($"A block named '{newName} already exits");

                    else
                    {
                        BlockTableRecord acBlkTblRec = (BlockTableRecord)transaction.GetObject(acBlkTbl[oldName], OpenMode.ForWrite);
                        acBlkTblRec.Name = newName;
                    }
                }
                else
                {
                    app.ShowAlertDialog($"Block '{oldName}' not found");
                }
                // Commit runs on every path, including those that only showed an alert and changed
                // nothing.
                transaction.Commit();
            }
        }
    }
}
