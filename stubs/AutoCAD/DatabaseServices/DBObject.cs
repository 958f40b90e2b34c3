// Stand-in for the AutoCAD .NET API (host not available here): objects and transactions.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices;

/// <summary>An object of a drawing. Objects stay in their database; Dispose only ends a use of one.</summary>
public abstract class DBObject : IDisposable
{
    internal long Handle;
    internal long OwnerHandle;
    [NonSerialized] private bool _erased;
    [NonSerialized] internal Database? Db;
    [NonSerialized] private bool _writeEnabled = true;

    public ObjectId Id => Db == null ? ObjectId.Null : new ObjectId(Db, Handle);

    public ObjectId OwnerId => Db == null || OwnerHandle == 0 ? ObjectId.Null : new ObjectId(Db, OwnerHandle);

    public bool IsErased => _erased;

    public bool IsWriteEnabled
    {
        get => _writeEnabled;
        internal set => _writeEnabled = value;
    }

    public void Erase() => Erase(true);

    /// <summary>Erases (true) or restores (false) the object.</summary>
    public void Erase(bool erasing)
    {
        if (erasing == _erased) return;
        if (Db == null) throw Errors.New(ErrorStatus.NotInDatabase);
        if (erasing) CheckErase();
        _erased = erasing;
    }

    public void UpgradeOpen() => _writeEnabled = true;

    public void Dispose() { }

    /// <summary>The object's DXF type name ("INSERT", "MTEXT", ...), matched by selection filters (DxfCode.Start).</summary>
    internal abstract string DxfName { get; }

    /// <summary>Erases without the checks a caller's Erase makes (deleting layouts, undoing appends).</summary>
    internal void SetErased(bool erased) => _erased = erased;

    /// <summary>Throws when the caller may not erase this object.</summary>
    internal virtual void CheckErase() { }

    /// <summary>Passes every id this object refers to (not owns) through visit and keeps the result.</summary>
    internal virtual void VisitIds(Func<ObjectId, ObjectId> visit) { }

    /// <summary>A copy of the object's data, not yet in any database.</summary>
    internal virtual DBObject CopyForClone()
    {
        var copy = (DBObject)MemberwiseClone();
        copy.Db = null;
        copy.Handle = 0;
        copy.OwnerHandle = 0;
        copy._erased = false;
        copy._writeEnabled = true;
        return copy;
    }
}

public class TransactionManager
{
    private readonly List<Transaction> _active = new();

    internal TransactionManager() { }

    public Transaction? TopTransaction => _active.Count == 0 ? null : _active[^1];

    public Transaction StartTransaction()
    {
        var transaction = new Transaction(this);
        _active.Add(transaction);
        return transaction;
    }

    internal void End(Transaction transaction) => _active.Remove(transaction);
}

/// <summary>
/// Hands out the stored objects. Changes are made on the objects themselves, so they stay whether
/// the transaction is committed or not; ending it only closes the objects it opened.
/// </summary>
public class Transaction : IDisposable
{
    private readonly List<DBObject> _opened = new();
    private bool _ended;

    internal Transaction(TransactionManager manager) => TransactionManager = manager;

    public TransactionManager TransactionManager { get; }

    public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

    public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
    {
        var obj = id.Open(mode, openErased, forceOpenOnLockedLayer);
        _opened.Add(obj);
        return obj;
    }

    /// <summary>Takes a newly appended object into the transaction, or (add false) drops it again.</summary>
    public void AddNewlyCreatedDBObject(DBObject obj, bool add)
    {
        if (obj.Db == null) throw Errors.New(ErrorStatus.NotInDatabase);
        if (add) _opened.Add(obj);
        else obj.SetErased(true);
    }

    public void Commit() => End();

    public void Dispose() => End();

    private void End()
    {
        if (_ended) return;
        _ended = true;
        foreach (var obj in _opened) obj.IsWriteEnabled = false;
        TransactionManager.End(this);
    }
}
