// Stand-in for the sheet-set interop (ACSMCOMPONENTS24Lib): the sheet set, its subsets and sheets, and the file and
// layout references, held in memory by their AcSmDatabase; changes need the database locked.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ACSMCOMPONENTS24Lib
{
    public class AcSmSheetSet : IAcSmComponent
    {
        internal readonly AcSmDatabase Db;
        internal string Name = "", Desc = "";
        internal readonly List<object> Components = new(); // AcSmSubset and AcSmSheet, in order

        internal AcSmSheetSet(AcSmDatabase db) => Db = db;

        public string GetTypeName() => "AcSmSheetSet";
        public AcSmDatabase GetDatabase() => Db;

        public void SetName(string name) { Db.CheckLocked(); Name = name; }
        public void SetDesc(string desc) { Db.CheckLocked(); Desc = desc; }

        public AcSmSubset CreateSubset(string name, string desc)
        {
            Db.CheckLocked();
            var subset = new AcSmSubset(Db, name, desc);
            Components.Add(subset);
            return subset;
        }

        /// <summary>Makes a sheet of this sheet set; InsertComponent puts it in the list.</summary>
        public AcSmSheet AddNewSheet(string name, string desc) { Db.CheckLocked(); return new AcSmSheet(Db, name, desc); }

        /// <summary>Makes a sheet for the layout; InsertComponent puts it in the list.</summary>
        public AcSmSheet ImportSheet(AcSmAcDbLayoutReference layout) { Db.CheckLocked(); return AcSmSheet.Import(Db, layout); }

        /// <summary>Puts the sheet before <paramref name="before"/>, or at the end when it is null.</summary>
        public void InsertComponent(AcSmSheet sheet, AcSmSheet? before) => AcSmSheet.Insert(Db, Components, sheet, before);
    }

    public class AcSmSubset : IAcSmComponent
    {
        internal readonly AcSmDatabase Db;
        internal string Name, Desc;
        internal bool PromptForDwt;
        internal AcSmFileReference NewSheetLocation;
        internal AcSmAcDbLayoutReference DefDwtLayout;
        internal readonly List<AcSmSheet> Sheets = new();

        internal AcSmSubset(AcSmDatabase db, string name, string desc)
        {
            Db = db;
            Name = name;
            Desc = desc;
            NewSheetLocation = new AcSmFileReference(this);
            DefDwtLayout = new AcSmAcDbLayoutReference();
            DefDwtLayout.InitNew(this);
        }

        public string GetTypeName() => "AcSmSubset";
        public AcSmDatabase GetDatabase() => Db;

        public AcSmFileReference GetNewSheetLocation() => NewSheetLocation;
        public void SetNewSheetLocation(AcSmFileReference location) { Db.CheckLocked(); NewSheetLocation = location; }
        public AcSmAcDbLayoutReference GetDefDwtLayout() => DefDwtLayout;
        public void SetDefDwtLayout(AcSmAcDbLayoutReference layout) { Db.CheckLocked(); DefDwtLayout = layout; }
        public void SetPromptForDwt(bool prompt) { Db.CheckLocked(); PromptForDwt = prompt; }

        public AcSmSheet AddNewSheet(string name, string desc) { Db.CheckLocked(); return new AcSmSheet(Db, name, desc); }
        public AcSmSheet ImportSheet(AcSmAcDbLayoutReference layout) { Db.CheckLocked(); return AcSmSheet.Import(Db, layout); }
        public void InsertComponent(AcSmSheet sheet, AcSmSheet? before) => AcSmSheet.Insert(Db, Sheets, sheet, before);
    }

    public class AcSmSheet
    {
        internal readonly AcSmDatabase Db;
        internal string Name, Desc, Number = "", Title = "";
        internal AcSmAcDbLayoutReference? Layout;

        internal AcSmSheet(AcSmDatabase db, string name, string desc)
        {
            Db = db;
            Name = name;
            Desc = desc;
        }

        public void SetNumber(string number) { Db.CheckLocked(); Number = number; }
        public void SetTitle(string title) { Db.CheckLocked(); Title = title; }
        public void SetDesc(string desc) { Db.CheckLocked(); Desc = desc; }

        internal static AcSmSheet Import(AcSmDatabase db, AcSmAcDbLayoutReference layout) =>
            new(db, layout.Name, "") { Layout = layout };

        internal static void Insert(AcSmDatabase db, IList list, AcSmSheet sheet, AcSmSheet? before)
        {
            db.CheckLocked();
            if (sheet.Db != db) throw new ArgumentException("The sheet belongs to another sheet set database.");
            list.Remove(sheet);
            var at = before == null ? list.Count : list.IndexOf(before);
            if (at < 0) throw new ArgumentException("The component to insert before is not in this list.");
            list.Insert(at, sheet);
        }
    }

    public class AcSmAcDbLayoutReference
    {
        private IAcSmComponent? _owner;
        internal string FileName = "", Name = "";

        /// <summary>Ties the reference to its owning component; its file and layout names are set after.</summary>
        public void InitNew(IAcSmComponent owner) => _owner = owner;

        public void SetFileName(string fileName) { Owner().GetDatabase().CheckLocked(); FileName = fileName; }
        public void SetName(string name) { Owner().GetDatabase().CheckLocked(); Name = name; }

        private IAcSmComponent Owner() =>
            _owner ?? throw new InvalidOperationException("The layout reference has not been initialised (InitNew).");
    }

    public class AcSmFileReference
    {
        private readonly AcSmSubset _owner;
        internal string FileName = "";

        internal AcSmFileReference(AcSmSubset owner) => _owner = owner;

        public void SetFileName(string fileName) { _owner.Db.CheckLocked(); FileName = fileName; }
    }
}
