/*
 * Tests how sheet drawings are merged into the open drawing. CopyModelSpaceService copies a
 * sheet's model space to a running insertion point and hands back the move it applied.
 * CopyLayoutService then recreates the sheet's layout and shifts each viewport's view by that same
 * move, so the view still frames the relocated objects. Also covers layer-name reduction and the
 * comparers that order sheet files.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using LanvoRo.Lib;
using LanvoRo.Services;
using Xunit;

namespace LanvoRo.Tests;

/// <summary>
/// MsMergeMla / MsMergeFolder: each sheet file's model space goes beside the previous one, and its
/// sheet becomes a layout that still shows it.
/// </summary>
public class MergeTests
{
    /// <summary>
    /// Builds an in-memory sheet whose model space holds a single frame at the given corner, so its
    /// position and width fully determine where it lands and how far the point advances.
    /// </summary>
    private static Database SheetWithPicture(Point3d corner, double width)
    {
        var sheet = new Database(true, true);
        sheet.AppendToModel(new Ole2Frame { Location = corner, WcsWidth = width, WcsHeight = 10 });
        return sheet;
    }

    [Fact]
    public void Model_space_is_placed_at_the_insertion_point_and_the_point_moves_on()
    {
        var merged = Drawing.Open();
        var maxP = new Point2d(100, 0);

        // Corner (20,5) goes to maxP (100,0), so the move is (80,-5); the next point is 100 plus
        // the width 50 plus a 15 gap, giving 165.
        new CopyModelSpaceService().Copy(SheetWithPicture(new Point3d(20, 5, 0), 50), ref maxP, out var move,
            out var isEmpty);

        var copy = Assert.IsType<Ole2Frame>(Assert.Single(merged.ModelEntities()));
        Assert.Equal(new Point3d(100, 0, 0), copy.Location);
        Assert.Equal(new Vector3d(80, -5, 0), move);
        Assert.False(isEmpty);
        // The next sheet starts 30 % of this one's width further on.
        Assert.Equal(new Point2d(165, 0), maxP);
    }

    [Fact]
    public void An_empty_model_space_copies_nothing_and_keeps_the_point()
    {
        var merged = Drawing.Open();
        var maxP = new Point2d(100, 20);

        // With nothing to copy, the move equals maxP taken as a vector from the origin and the
        // point stays where it was.
        new CopyModelSpaceService().Copy(new Database(true, true), ref maxP, out var move, out var isEmpty);

        Assert.Empty(merged.ModelEntities());
        Assert.True(isEmpty);
        Assert.Equal(new Vector3d(100, 20, 0), move);
        Assert.Equal(new Point2d(100, 20), maxP);
    }

    private static Layout SheetLayout(Point2d viewCenter)
    {
        var sheet = new Database(true, true);
        // The viewport's paper position is fixed while only its view center varies, so the test
        // can tell the two apart.
        sheet.AppendToLayout("Layout1", new Viewport
        {
            CenterPoint = new Point3d(150, 100, 0), Width = 200, Height = 150, ViewCenter = viewCenter
        });
        var layout = sheet.Layout("Layout1");
        var psv = PlotSettingsValidator.Current;
        // Picks a plot device and media entry here so the check below shows plot settings carried
        // into the new layout.
        psv.SetPlotConfigurationName(layout, "DWG To PDF.pc3", psv.GetCanonicalMediaNameList(layout)[3]);
        return layout;
    }

    [Fact]
    public void A_sheet_becomes_a_layout_whose_viewport_follows_the_moved_model_space()
    {
        var merged = Drawing.Open();
        var sheet = SheetLayout(new Point2d(10, 10));

        // Applies the move from the model-space test; false means the sheet had content.
        new CopyLayoutService().Copy(sheet, "A-101", new Vector3d(80, -5, 0), false);

        var layout = merged.Layout("A-101");
        Assert.Equal(sheet.PlotConfigurationName, layout.PlotConfigurationName);
        Assert.Equal(sheet.CanonicalMediaName, layout.CanonicalMediaName);
        var viewports = merged.LayoutEntities("A-101").OfType<Viewport>().ToList();
        // The layout's own overall viewport, then the sheet's one.
        Assert.Equal(2, viewports.Count);
        // View center (10,10) plus move (80,-5) gives (90,5), while the paper-space center is
        // unchanged.
        Assert.Equal(new Point2d(90, 5), viewports[1].ViewCenter);
        Assert.Equal(new Point3d(150, 100, 0), viewports[1].CenterPoint);
    }

    [Fact]
    public void A_taken_layout_name_is_made_unique_and_an_empty_sheet_keeps_its_view()
    {
        var merged = Drawing.Open();
        new CopyLayoutService().Copy(SheetLayout(new Point2d(10, 10)), "A-101", new Vector3d(80, -5, 0), false);

        // Same name again: the layout gets a " (1)" suffix, and because this sheet is flagged
        // empty its view center is not shifted.
        new CopyLayoutService().Copy(SheetLayout(new Point2d(10, 10)), "A-101", new Vector3d(80, -5, 0), true);

        var viewport = merged.LayoutEntities("A-101 (1)").OfType<Viewport>().Last();
        Assert.Equal(new Point2d(10, 10), viewport.ViewCenter);
    }

    [Fact]
    public void Layers_merge_on_the_name_after_the_second_dollar()
    {
        Assert.Equal("A-WALL", new LayerInfo(new LayerTableRecord { Name = "$0$A-WALL" }).UniqLayerName);
        // The text after the second dollar is kept and any later dollars are dropped; a name with
        // fewer than two dollars yields an empty string.
        Assert.Equal("A-WALLFULL", new LayerInfo(new LayerTableRecord { Name = "X$1$A-WALL$FULL" }).UniqLayerName);
        Assert.Equal(string.Empty, new LayerInfo(new LayerTableRecord { Name = "A-WALL$1" }).UniqLayerName);
    }

    [Fact]
    public void Sheet_files_sort_in_natural_order()
    {
        var files = new[] { "A10.dwg", "A2.dwg", "a1.dwg", "A 3.dwg" };

        // Digit runs compare by value and case is ignored, so A2 comes before A10 and a1 comes
        // first.
        Assert.Equal(new[] { "a1.dwg", "A2.dwg", "A 3.dwg", "A10.dwg" }, files.OrderBy(f => f, new OrdinalStringComparer()));
        // Numbers sort before text and by value, and text ignores case, so "a" precedes "B".
        Assert.Equal(new[] { "2", "10", "a", "B" }, new[] { "B", "10", "a", "2" }.OrderBy(s => s, new SemiNumericComparer()));
        // The sheet set's order (MSCreateSSM): a name sorts before the same name with a number added.
        Assert.True(new RvtSheetsToDWG.Lib.OrdinalStringComparer().Compare("Plan", "Plan2") < 0);
    }
}
