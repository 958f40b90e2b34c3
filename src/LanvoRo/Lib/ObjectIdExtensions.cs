using Autodesk.AutoCAD.DatabaseServices;

namespace LanvoRo.Lib
{
    /// <summary>
    /// Opening helpers. The flags are (forWrite, openErased, forceOpenOnLockedLayer); by default an
    /// object opens also on a locked layer. OpenAs opens without a transaction, for read by default,
    /// and the caller disposes the object; GetObjectAs opens through the top transaction, for write
    /// by default, so callers can change what they open. The Try forms give null when the id does
    /// not open as T.
    /// </summary>
    public static class ObjectIdExtensions
    {
        public static T OpenAs<T>(this ObjectId id, bool forWrite = false, bool openErased = false,
            bool forceOpenOnLockedLayer = true) where T : DBObject
        {
            return (T)id.Open(Mode(forWrite), openErased, forceOpenOnLockedLayer);
        }

        public static T TryOpenAs<T>(this ObjectId id, bool forWrite = false, bool openErased = false,
            bool forceOpenOnLockedLayer = true) where T : DBObject
        {
            if (!id.IsValid || (id.IsErased && !openErased)) return null;
            var obj = id.Open(Mode(forWrite), openErased, forceOpenOnLockedLayer);
            if (obj is T t) return t;
            obj.Dispose();
            return null;
        }

        public static T GetObjectAs<T>(this ObjectId id, bool forWrite = true, bool openErased = false,
            bool forceOpenOnLockedLayer = true) where T : DBObject
        {
            return (T)id.GetObject(Mode(forWrite), openErased, forceOpenOnLockedLayer);
        }

        public static T TryGetObjectAs<T>(this ObjectId id, bool forWrite = true, bool openErased = false,
            bool forceOpenOnLockedLayer = true) where T : DBObject
        {
            if (!id.IsValid || (id.IsErased && !openErased)) return null;
            return id.GetObject(Mode(forWrite), openErased, forceOpenOnLockedLayer) as T;
        }

        /// <summary>
        /// An id that points at a live object: not null, valid and not erased.
        /// </summary>
        public static bool IsFullyValid(this ObjectId id)
        {
            return !id.IsNull && id.IsValid && !id.IsErased;
        }

        /// <summary>
        /// The model-space block, opened outside a transaction for enumerating its ids; the caller
        /// disposes it.
        /// </summary>
        public static BlockTableRecord Ms(this Database db, bool forWrite = false)
        {
            return db.MsId().OpenAs<BlockTableRecord>(forWrite);
        }

        public static ObjectId MsId(this Database db)
        {
            return SymbolUtilityServices.GetBlockModelSpaceId(db);
        }

        private static OpenMode Mode(bool forWrite)
        {
            return forWrite ? OpenMode.ForWrite : OpenMode.ForRead;
        }
    }
}
