/*
 * Runs the add-in's layout command classes against new default drawings and checks the plot
 * settings and views they leave on each layout. Each test opens a fresh drawing as the active
 * document. Tests that cover every layout add a second paper layout first. Each test calls the
 * command class directly and reads the results back from the layout objects or from the editor's
 * current view. The paper tests drive SetLayoutPaper.SetPaperSize with a device name, a width and
 * height, and sometimes a media name.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using LanvoRo.Commands;
using RvtSheetsToDWG.Lib;
using Xunit;

namespace LanvoRo.Tests;

/// <summary>
/// MsExtentsLayout, MsZoomLayouts and the paper the merge gives each layout.
/// </summary>
public class LayoutTests
{
    [Fact]
    public void Every_paper_layout_plots_its_extents_centred_and_scaled_to_fit()
    {
        var db = Drawing.Open();
        // A second paper layout shows that the command handles every layout, not just the current
        // one.
        LayoutManager.Current.CreateLayout("Layout2");

        // The work that MsExtentsLayout runs once the licence check has passed.
        new ExtentsLayout().SetExtentsLayouts();

        foreach (var name in new[] { "Layout1", "Layout2" })
        {
            var layout = db.Layout(name);
            Assert.Equal(PlotType.Extents, layout.PlotType);
            Assert.True(layout.PlotCentered);
            Assert.Equal(StdScaleType.ScaleToFit, layout.StdScaleType);
        }
        // Model is a layout too but not a paper layout, so the command must leave its plot
        // settings alone.
        Assert.False(db.Layout("Model").PlotCentered);
    }

    [Fact]
    public void Every_paper_layout_is_zoomed_to_all_it_holds()
    {
        var db = Drawing.Open();
        LayoutManager.Current.CreateLayout("Layout2");
        foreach (var name in new[] { "Layout1", "Layout2" })
        {
            // The asserts below expect each frame to reach x and y of 1010, far from the empty
            // default view; a view's right and top edges, centre plus half its size, must reach at
            // least that.
            db.AppendToLayout(name, new Ole2Frame { Location = new Point3d(1000, 1000, 0), WcsWidth = 10, WcsHeight = 10 });
        }

        new ZoomLayouts().ZoomLayoutsCmd();

        var ed = Application.DocumentManager.MdiActiveDocument.Editor;
        foreach (var name in new[] { "Layout1", "Layout2" })
        {
            // Switching the current layout makes GetCurrentView report that layout's view.
            LayoutManager.Current.CurrentLayout = name;
            var view = ed.GetCurrentView();
            Assert.True(view.CenterPoint.X + view.Width / 2 >= 1010, name);
            Assert.True(view.CenterPoint.Y + view.Height / 2 >= 1010, name);
        }
    }

    [Fact]
    public void A_saved_printer_and_paper_are_put_on_the_layout()
    {
        var layout = Drawing.Open().Layout("Layout1");
        var psv = PlotSettingsValidator.Current;
        psv.SetPlotConfigurationName(layout, "DWG To PDF.pc3", null);
        // The test checks only that this same name is kept, whichever entry it is.
        var media = psv.GetCanonicalMediaNameList(layout)[5];

        // Given explicitly, the media name is used as is, and the device changes from the PDF one
        // set above.
        new SetLayoutPaper().SetPaperSize(psv, "DWF6 ePlot.pc3", layout, 420, 297, media);

        Assert.Equal("DWF6 ePlot.pc3", layout.PlotConfigurationName);
        Assert.Equal(media, layout.CanonicalMediaName);
    }

    [Fact]
    public void The_closest_paper_is_chosen_and_turned_for_a_portrait_page()
    {
        var layout = Drawing.Open().Layout("Layout1");
        var psv = PlotSettingsValidator.Current;

        // With no media name the method picks a paper itself; "PDF" resolves to the DWG To PDF
        // device, and a 420 by 297 page needs no rotation.
        new SetLayoutPaper().SetPaperSize(psv, "PDF", layout, 420, 297);
        Assert.Equal("DWG To PDF.pc3", layout.PlotConfigurationName);
        Assert.Equal((420, 297), (layout.PlotPaperSize.X, layout.PlotPaperSize.Y));
        Assert.Equal(PlotRotation.Degrees000, layout.PlotRotation);

        // Swapping to 297 by 420 describes a portrait page, which is met by turning the plot 90
        // degrees.
        new SetLayoutPaper().SetPaperSize(psv, "PDF", layout, 297, 420);
        Assert.Equal(PlotRotation.Degrees090, layout.PlotRotation);
    }

    [Fact]
    public void An_unknown_printer_leaves_the_layout_as_it_was()
    {
        var layout = Drawing.Open().Layout("Layout1");
        var before = (layout.PlotConfigurationName, layout.CanonicalMediaName);

        // A device not among the known plot devices changes neither device nor media, and the call
        // throws nothing.
        new SetLayoutPaper().SetPaperSize(PlotSettingsValidator.Current, "Plotter 9000", layout, 420, 297);

        Assert.Equal(before, (layout.PlotConfigurationName, layout.CanonicalMediaName));
    }
}
