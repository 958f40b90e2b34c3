/*
 * Lists the drawing's text styles and moves every MText and DBText that uses a checked style onto
 * one target style. BuildTextList fills the static TextExtensions, sorted with
 * SemiNumericComparer, and derives TextStyleList from it in the same order, so the single
 * TargetTextIndex addresses both. On convert, GetSelectedEntities walks every block table record
 * and collects text whose style id belongs to a checked row. ConvertTextBtn then assigns the
 * target style's id to each of them inside one transaction under a document lock.
 */
#region

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using MahApps.Metro.Controls;
using MaterialDesignThemes.Wpf;
using QuateVik;
using MNConstraint = LanvoRo.Resources.MNConstraint;
using RvtSheetsToDWG.Lib;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using static LanvoRo.Lib.ObjectIdExtensions;

#endregion

namespace RvtSheetsToDWG.ConvertEntity;

public partial class ConvertText
{
    private readonly MNConstraint mlaConstraint = new();

    public List<string> TextStyleList { get; set; }

    public ConvertText()
    {
        // The lists are filled before the bindings read them.
        BuildTextList();
        InitializeComponent();
        ShadowAssist.SetShadowDepth(this, ShadowDepth.Depth0);
        DataContext = this;
        Icon = new BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, "About.ico")));
        MainWindow.Title = "CONVERT TEXT STYLE - VER: " + InitializeUtils.AssemVersion;
    }

    /// <summary>
    /// Adds one row per text style table record, read under a document lock and a transaction. The
    /// rows are sorted only after that transaction has been committed.
    /// </summary>
    private void BuildTextList()
    {
        TextExtensions = new ObservableCollection<TextExtension>();
        var database = Application.DocumentManager.MdiActiveDocument.Database;

        using (Application.DocumentManager.MdiActiveDocument.LockDocument())
        {
            using (var transaction = database.TransactionManager.StartTransaction())
            {
                using (var textStyleTable = database.TextStyleTableId.OpenAs<TextStyleTable>(true, true, true))
                {
                    foreach (var textStyleId in textStyleTable)
                    {
                        var textStyle = textStyleId.GetObjectAs<TextStyleTableRecord>(true, false, true);
                        TextExtensions.Add(new TextExtension(textStyle));
                    }
                }

                transaction.Commit();
            }
        }

        // Sorting replaces the collection, and TextStyleList is taken from the sorted one, so
        // position i names the same style in both; for example, styles B, A give rows A, B and
        // names A, B.
        TextExtensions =
            new ObservableCollection<TextExtension>(TextExtensions.OrderBy(ext => ext.FullName,
                new SemiNumericComparer()));

        TextStyleList = TextExtensions.Select(ext => ext.FullName).ToList();
        // This is 0 for a non-empty list and -1 for an empty one.
        TargetTextIndex = TextStyleList.FindIndex(ext => ext == TextStyleList.FirstOrDefault());
    }


    private void TargetView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The combo box and TextExtensions share one order, so the bound index picks the matching
        // style record. It was closed with BuildTextList's transaction, so it is opened again by
        // its id to be read.
        using (var textStyle = TextExtensions[TargetTextIndex].TextStyleId.OpenAs<TextStyleTableRecord>())
            TextProperties.Text = "Font: " + textStyle.FileName + "\n" + $"Size: {textStyle.TextSize}\n";
    }

    /// <summary>
    /// Walks every block table record, so text in model space, layouts and block definitions alike
    /// is collected. Matching is by style id; with no row checked, both lists come back empty.
    /// </summary>
    private static (List<MText> Texts, List<DBText> DbTexts) GetSelectedEntities(Database database)
    {
        var texts = new List<MText>();
        var dbTexts = new List<DBText>();
        var extensions = TextExtensions.Where(ext => ext.IsSelected).ToList();
        var textStyleIds = extensions.Select(ext => ext.TextStyleId).ToList();
        using (var blockTable = database.BlockTableId.GetObjectAs<BlockTable>(false, false, true))
        {
            foreach (var btrId in blockTable)
            foreach (var entity in GetEntities(btrId.GetObjectAs<BlockTableRecord>(false, false, true)))
            {
                // Each entity is tested as both MText and DBText; at most one cast succeeds, and
                // any other entity type is ignored.
                var mText = entity as MText;
                if (mText != null)
                    if (textStyleIds.Contains(mText.TextStyleId))
                        texts.Add(mText);

                var dbText = entity as DBText;
                if (dbText != null)
                    if (textStyleIds.Contains(dbText.TextStyleId))
                        dbTexts.Add(dbText);
            }
        }

        return (texts, dbTexts);
    }

    /// <summary>
    /// Only the target record's Id is read. Entities are gathered inside this transaction, and its
    /// commit saves the style changes.
    /// </summary>
    private void ConvertTextBtn(object sender, RoutedEventArgs e)
    {
        var doc = Application.DocumentManager.MdiActiveDocument;
        var database = doc.Database;
        var textStyle = TextExtensions[TargetTextIndex].TextStyle;

        using (doc.LockDocument())
        {
            using (var transaction = database.TransactionManager.StartTransaction())
            {
                var selectedEntities = GetSelectedEntities(database);
                var texts = selectedEntities.Texts;
                var dbTexts = selectedEntities.DbTexts;
                foreach (var text in texts) text.TextStyleId = textStyle.Id;

                foreach (var dbText in dbTexts) dbText.TextStyleId = textStyle.Id;

                transaction.Commit();
            }
        }
        Close();
    }

    /// <summary>
    /// This is lazy: each id is opened only when enumerated, so the walk must finish inside the
    /// caller's transaction. Ids for which TryGetObjectAs gives null are skipped.
    /// </summary>
    private static IEnumerable<Entity> GetEntities(BlockTableRecord btr)
    {
        foreach (var objectId in btr)
        {
            var ent = objectId.TryGetObjectAs<Entity>(true, true);
            if (ent != null) yield return ent;
        }
    }

    /// <summary>
    /// Static and shared across windows; BuildTextList replaces the index and the rows for each new
    /// window.
    /// </summary>
    public static int TargetTextIndex { get; set; }

    public static ObservableCollection<TextExtension> TextExtensions { get; set; } = [];

    /// <summary>
    /// These check or uncheck every row at once; GetSelectedEntities reads the flags only at
    /// convert time.
    /// </summary>
    private void SelectAll_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var ext in TextExtensions) ext.IsSelected = true;
    }

    private void SelectNone_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var ext in TextExtensions) ext.IsSelected = false;
    }

    private void Click_Click(object sender, RoutedEventArgs e)
    {
        FilterViewDt.UnselectAll();
    }

    private void Cancel_btn(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
