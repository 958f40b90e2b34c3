using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using LanvoRo.RasterToOle;
using RvtSheetsToDWG.OtherTools;
using Xunit;

namespace LanvoRo.Tests;

/// <summary>
/// The drawing tools: MsCombineText, the ToolBox's colour change, MsAuditProject with the purge,
/// the title-block fix and MsBindRaster.
/// </summary>
public class ToolTests
{
    [Fact]
    public void Text_background_fill_is_removed_from_the_layouts_only()
    {
        var db = Drawing.Open();
        var inModel = db.AppendToModel(new MText { Contents = "Plan", BackgroundFill = true });
        var onSheet = db.AppendToLayout("Layout1", new MText { Contents = "Sheet", BackgroundFill = true });

        // The work that MsCombineText runs once the licence check has passed.
        GetAllMText.RemoveMtextBackgroundLayout();

        Assert.False(onSheet.BackgroundFill);
        // The model-space text keeps its fill, so the tool touches only paper-space text.
        Assert.True(inModel.BackgroundFill);
    }

    [Fact]
    public void Object_colours_become_ByLayer_everywhere_even_on_a_locked_layer()
    {
        var db = Drawing.Open();
        var locked = db.AddLayer("LOCKED");
        var inModel = db.AppendToModel(new Ole2Frame { ColorIndex = 1 });
        var onLocked = db.AppendToLayout("Layout1", new Ole2Frame { ColorIndex = 3, LayerId = locked.Id });
        // The layer is locked only after the entity is appended, so the setup writes to an
        // unlocked layer and only the tool meets the lock.
        locked.IsLocked = true;

        new ChangeEntityColor().ChangeEntityColorToLayerColor();

        Assert.True(inModel.Color.IsByLayer);
        Assert.True(onLocked.Color.IsByLayer);
    }

    [Fact]
    public void Audit_and_purge_drop_unused_layers_and_keep_used_and_current_ones()
    {
        var db = Drawing.Open();
        var used = db.AddLayer("A-WALL");
        db.AddLayer("A-UNUSED");
        // A-CURRENT holds no entity, so it survives the purge only because it is the current
        // layer.
        db.Clayer = db.AddLayer("A-CURRENT").Id;
        db.AppendToModel(new Ole2Frame { LayerId = used.Id });

        // What the merge runs at its end when "Auto audit" is set.
        new Audit().AuditProject();
        new PurgeLayer().PurgeLayers();

        var layers = (LayerTable)db.LayerTableId.GetObject(OpenMode.ForRead);
        Assert.False(layers.Has("A-UNUSED"));
        Assert.True(layers.Has("A-WALL"));
        Assert.True(layers.Has("A-CURRENT"));
        // Layer "0" comes with every new default drawing and has to survive the purge as well.
        Assert.True(layers.Has("0"));
    }

    /// <summary>
    /// Creates a block definition of the given name holding one filled MText and places a reference
    /// to it at the origin of Layout1. The definition is committed first, and Append and
    /// AppendToLayout then open their own transactions to add the text and the reference.
    /// </summary>
    private static BlockReference TitleBlock(Database db, string name)
    {
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
            var block = new BlockTableRecord { Name = name };
            blocks.Add(block);
            tr.AddNewlyCreatedDBObject(block, true);
            tr.Commit();
            db.Append(block.Id, new MText { Contents = "SHEET TITLE", BackgroundFill = true });
            return db.AppendToLayout("Layout1", new BlockReference(Point3d.Origin, block.Id));
        }
    }

    [Fact]
    public void Title_blocks_with_the_same_sheet_number_become_one_renamed_block()
    {
        var db = Drawing.Open();
        var first = TitleBlock(db, "ABC_TB-12-A");
        // Different prefixes and suffixes but the same number 12, so "ABC_TB-12-A" and
        // "XYZ_TB-12-B" both reduce to "_TB-12".
        var second = TitleBlock(db, "XYZ_TB-12-B");
        var logo = TitleBlock(db, "LOGO");

        // Run by the merge when the layouts are done.
        ChangeMTextInBlock.ChangeTextBlockLayout();

        // The name keeps the part after its first three characters up to the hyphen, then the number.
        Assert.Equal("_TB-12", first.Name);
        // Both references now point at one shared definition.
        Assert.Equal(first.BlockTableRecord, second.BlockTableRecord);
        // The merged definition holds a single text, not one from each original block.
        var text = Assert.IsType<MText>(Assert.Single(db.Entities(first.BlockTableRecord)));
        Assert.False(text.BackgroundFill);
        // A block name without a number between hyphens is left alone.
        Assert.Equal("LOGO", logo.Name);
    }

    [Fact]
    public void A_title_block_and_its_text_on_a_locked_layer_are_fixed_too()
    {
        var db = Drawing.Open();
        var locked = db.AddLayer("LOCKED");
        var block = TitleBlock(db, "ABC_TB-12-A");
        var text = (MText)db.Entities(block.BlockTableRecord).Single();
        // Both the reference and the text inside its definition are moved to the layer that is
        // locked next.
        block.LayerId = text.LayerId = locked.Id;
        locked.IsLocked = true;

        ChangeMTextInBlock.ChangeTextBlockLayout();

        Assert.Equal("_TB-12", block.Name);
        Assert.False(text.BackgroundFill);
    }

    [Fact]
    public void Model_space_images_become_OLE_pictures_of_the_same_place_and_size()
    {
        var db = Drawing.Open("raster.json");
        // The definition id is read before the conversion so that the test can check afterwards
        // that it was erased.
        var imageDefId = ((RasterImage)db.ModelEntities().Single()).ImageDefId;

        new RasterToOLE { ConvertInModel = true }.BindRaster();

        var ole = Assert.IsType<Ole2Frame>(Assert.Single(db.ModelEntities()));
        // Compared as one tuple, so a failure shows the location, width and height together.
        Assert.Equal((new Point3d(10, 20, 0), 100.0, 50.0), (ole.Location, ole.WcsWidth, ole.WcsHeight));
        Assert.Equal("images/site-photo.png", ole.SourceFileName);
        Assert.True(imageDefId.IsErased);
        // The sheet's image, inside a block, is not reached without Explode.
        Assert.IsType<BlockReference>(db.LayoutEntities("Layout1").Last());
    }

    [Fact]
    public void With_explode_the_images_inside_layout_blocks_are_reached()
    {
        var db = Drawing.Open("raster.json");
        var imageDefId = ((RasterImage)db.ModelEntities().Single()).ImageDefId;

        new RasterToOLE { ConvertInLayout = true, Explode = true }.BindRaster();

        var ole = Assert.IsType<Ole2Frame>(db.LayoutEntities("Layout1").Last());
        Assert.Equal((new Point3d(200, 100, 0), 40.0, 30.0), (ole.Location, ole.WcsWidth, ole.WcsHeight));
        // No block reference or image is left on Layout1 after the explode and the conversion.
        Assert.DoesNotContain(db.LayoutEntities("Layout1"), e => e is BlockReference or RasterImage);
        // The model-space image was not asked for, so it and its definition stay.
        Assert.IsType<RasterImage>(db.ModelEntities().Single());
        Assert.False(imageDefId.IsErased);
    }
}
