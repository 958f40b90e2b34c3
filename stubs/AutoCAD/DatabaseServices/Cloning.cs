// Stand-in for the AutoCAD .NET API (host not available here): copying objects, purge and audit.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices;

public sealed partial class Database
{
    /// <summary>Copies objects of this drawing into the owner block; the copies share the layers and styles of the originals.</summary>
    public void DeepCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, bool deferTranslation) =>
        CloneInto(identifiers, id, mapping, DuplicateRecordCloning.Ignore);

    /// <summary>
    /// Copies objects of another drawing into the owner block of this one, with the layers, styles, blocks and
    /// image definitions they use. A record whose name is taken here is used as it is (Ignore), takes the
    /// source's data (Replace) or is copied under a new name "$n$name" (MangleName).
    /// </summary>
    public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping,
        DuplicateRecordCloning cloning, bool deferTranslation) =>
        CloneInto(identifiers, id, mapping, cloning);

    /// <summary>Makes a block named blockName out of the model space of dataBase; returns the new block's id.</summary>
    public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
    {
        var blocks = BlockTableObject;
        if (blocks.Has(blockName)) throw Errors.New(ErrorStatus.DuplicateRecordName, blockName);
        var block = new BlockTableRecord { Name = blockName };
        blocks.Add(block);
        var cloner = new Cloner(this, new IdMapping(), DuplicateRecordCloning.Ignore);
        foreach (var entity in dataBase.ModelSpace.Entities().ToList()) cloner.Clone(entity, block);
        return block.Id;
    }

    /// <summary>Takes out of ids every object still in use: referred to by a live object, the current layer, layer "0",
    /// the "Standard" styles and the blocks of layouts.</summary>
    public void Purge(ObjectIdCollection ids)
    {
        var used = new HashSet<ObjectId> { Clayer };
        foreach (var obj in Objects.Values)
        {
            if (obj.IsErased || obj.OwnerId.Target is { IsErased: true }) continue;
            obj.VisitIds(id =>
            {
                used.Add(id);
                return id;
            });
        }
        foreach (var id in ids.ToList())
        {
            var keep = used.Contains(id) || id.Target switch
            {
                SymbolTableRecord { KeepsName: true } => true,
                TextStyleTableRecord or DimStyleTableRecord => ((SymbolTableRecord)id.Target).Name == "Standard",
                _ => false,
            };
            if (keep) ids.Remove(id);
        }
    }

    /// <summary>With fixErrors, repairs references to objects that are gone: entities go to layer "0" and the
    /// "Standard" styles, references to missing blocks or image definitions are erased, lost ids are dropped.
    /// With echo, the count of errors found and fixed is written to the command line.</summary>
    public void Audit(bool fixErrors, bool echo)
    {
        var layer0 = LayerTableObject.Find("0")?.Id ?? ObjectId.Null;
        var textStyle = TextStyleTableObject.Find("Standard")?.Id ?? ObjectId.Null;
        var dimStyle = DimStyleTableObject.Find("Standard")?.Id ?? ObjectId.Null;
        var found = 0;
        bool Broken<T>(ObjectId id) where T : DBObject
        {
            if (id.Target is T { IsErased: false }) return false;
            found++;
            return fixErrors;
        }

        foreach (var obj in Objects.Values.Where(o => !o.IsErased).ToList())
        {
            if (obj is Entity entity && Broken<LayerTableRecord>(entity.LayerId)) entity.LayerId = layer0;
            switch (obj)
            {
                case MText m when Broken<TextStyleTableRecord>(m.TextStyleId):
                    m.TextStyleId = textStyle;
                    break;
                case DBText t when Broken<TextStyleTableRecord>(t.TextStyleId):
                    t.TextStyleId = textStyle;
                    break;
                case Dimension d when Broken<DimStyleTableRecord>(d.DimensionStyle):
                    d.DimensionStyle = dimStyle;
                    break;
                case BlockReference r when Broken<BlockTableRecord>(r.BlockTableRecord):
                case RasterImage i when Broken<RasterImageDef>(i.ImageDefId):
                    obj.SetErased(true);
                    break;
                case BlockTableRecord b when fixErrors:
                    found += b.EntityIds.RemoveAll(id => id.Target == null);
                    break;
                case SymbolTable s when fixErrors:
                    found += s.Records.RemoveAll(id => id.Target == null);
                    break;
            }
        }
        if (Broken<LayerTableRecord>(Clayer)) Header.Clayer = layer0;
        // The command line of this host is standard output.
        if (echo) Console.WriteLine($"\nAudit: {found} errors found, {(fixErrors ? found : 0)} fixed");
    }

    private void CloneInto(ObjectIdCollection identifiers, ObjectId ownerId, IdMapping mapping, DuplicateRecordCloning cloning)
    {
        if (ownerId.Db != this) throw Errors.New(ErrorStatus.WrongDatabase, "the owner is not in this drawing");
        var owner = ownerId.Target ?? throw Errors.New(ErrorStatus.NullObjectId, "owner");
        var cloner = new Cloner(this, mapping, cloning);
        foreach (var id in identifiers)
        {
            var source = id.Target ?? throw Errors.New(ErrorStatus.UnknownHandle, id.ToString());
            if (!source.IsErased) cloner.Clone(source, owner);
        }
    }

    /// <summary>Copies objects into a destination drawing and translates the ids they refer to.</summary>
    private sealed class Cloner(Database destination, IdMapping mapping, DuplicateRecordCloning cloning)
    {
        /// <summary>Copies source into owner (a block for entities, a table for records, none for image definitions); a block brings its entities.</summary>
        internal ObjectId Clone(DBObject source, DBObject? owner)
        {
            if (mapping.TryGet(source.Id, out var done)) return done;
            var copy = source.CopyForClone();
            destination.AddObject(copy, owner?.Id ?? ObjectId.Null);
            switch (owner)
            {
                case BlockTableRecord block when copy is Entity:
                    block.EntityIds.Add(copy.Id);
                    break;
                case SymbolTable table when copy is SymbolTableRecord:
                    table.Records.Add(copy.Id);
                    break;
            }
            mapping.Add(new IdPair(source.Id, copy.Id));
            copy.VisitIds(Translate);
            if (source is BlockTableRecord sourceBlock)
                foreach (var entity in sourceBlock.Entities().ToList()) Clone(entity, copy);
            return copy.Id;
        }

        private ObjectId Translate(ObjectId id)
        {
            if (id.IsNull) return id;
            if (mapping.TryGet(id, out var mapped)) return mapped;
            if (id.Db == destination) return id;
            return id.Target switch
            {
                null => ObjectId.Null,
                SymbolTableRecord record => TranslateRecord(record),
                Layout => ObjectId.Null,
                { } other => Clone(other, null),
            };
        }

        private ObjectId TranslateRecord(SymbolTableRecord record)
        {
            var table = (SymbolTable)destination.Find(TableOf(record))!;
            var existing = table.Find(record.Name);
            if (existing == null) return Clone(record, table);
            if (existing.KeepsName || cloning is DuplicateRecordCloning.Ignore or DuplicateRecordCloning.NotApplicable)
            {
                mapping.Add(new IdPair(record.Id, existing.Id));
                return existing.Id;
            }
            if (cloning == DuplicateRecordCloning.Replace)
            {
                Replace(existing, record);
                return existing.Id;
            }
            var name = record.Name;
            for (var n = 0; table.Has(name); n++) name = $"${n}${record.Name}";
            var copyId = Clone(record, table);
            ((SymbolTableRecord)copyId.Target!).RecordName = name;
            return copyId;
        }

        /// <summary>Gives an existing record the source record's data (a block: its entities).</summary>
        private void Replace(SymbolTableRecord existing, SymbolTableRecord source)
        {
            mapping.Add(new IdPair(source.Id, existing.Id));
            if (existing is BlockTableRecord block && source is BlockTableRecord sourceBlock)
            {
                foreach (var entity in block.Entities()) entity.SetErased(true);
                block.EntityIds.Clear();
                block.Origin = sourceBlock.Origin;
                foreach (var entity in sourceBlock.Entities().ToList()) Clone(entity, block);
                return;
            }
            foreach (var field in existing.GetType().GetFields(System.Reflection.BindingFlags.Instance |
                         System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                field.SetValue(existing, field.GetValue(source));
        }

        private long TableOf(SymbolTableRecord record) => record switch
        {
            LayerTableRecord => destination.Header.LayerTable.Handle,
            BlockTableRecord => destination.Header.BlockTable.Handle,
            DimStyleTableRecord => destination.Header.DimStyleTable.Handle,
            TextStyleTableRecord => destination.Header.TextStyleTable.Handle,
            _ => throw Errors.New(ErrorStatus.WrongObjectType, record.GetType().Name),
        };
    }
}
