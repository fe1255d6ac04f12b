// Stand-in for Excel's interop assembly: not Excel. See README.md and Core.cs.
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlBuiltInDialog
    {
        xlDialogSaveAs = 5
    }

    // The cells that a change touched; the stand-in's workbooks hold text, not cells.
    public class Range
    {
    }

    /// <summary>
    /// Raises WorkbookActivate and SheetActivate as a workbook becomes the active one (opened or
    /// added), WorkbookDeactivate as it stops being it (closed, or another one opened), and
    /// SheetChange when it is typed into. A workbook stands for its sheet.
    /// </summary>
    public class Application : StandInApplication
    {
        public Application()
            : base("Book", ".xlsx")
        {
            Workbooks = new Workbooks(this);
            Dialogs = new Dialogs(this);
        }

        public Workbooks Workbooks { get; private set; }

        public Dialogs Dialogs { get; private set; }

        public Workbook ActiveWorkbook
        {
            get { return (Workbook)Active; }
        }

        public event Action<object, Range> SheetChange;
        public event Action<object> SheetActivate;
        public event Action<Workbook> WorkbookActivate;
        public event Action<Workbook> WorkbookDeactivate;

        internal override void OnActivate(StandInDocument doc)
        {
            if (WorkbookActivate != null)
                WorkbookActivate((Workbook)doc);
            if (SheetActivate != null)
                SheetActivate(doc);
        }

        internal override void OnDeactivate(StandInDocument doc)
        {
            if (WorkbookDeactivate != null)
                WorkbookDeactivate((Workbook)doc);
        }

        internal override void OnTyped(StandInDocument doc)
        {
            if (SheetChange != null)
                SheetChange(doc, new Range());
        }
    }

    public class Workbooks
    {
        readonly Application mApplication;

        internal Workbooks(Application application)
        {
            mApplication = application;
        }

        public int Count
        {
            get { return mApplication.OpenDocuments.Count; }
        }

        // Reads the file name and the read-only flag; Excel's other options make no difference here.
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format,
            object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin,
            object Delimiter, object Editable, object Notify, object Converter, object AddToMru,
            object Local, object CorruptLoad)
        {
            return mApplication.Opened(
                new Workbook(mApplication, Filename, ReadOnly is bool && (bool)ReadOnly), false);
        }

        // A new, never-saved workbook.
        public Workbook Add()
        {
            return mApplication.Opened(new Workbook(mApplication), true);
        }
    }

    public class Workbook : StandInDocument
    {
        internal Workbook(Application application)
            : base(application)
        {
        }

        internal Workbook(Application application, string fileName, bool readOnly)
            : base(application, fileName, readOnly)
        {
        }

        public bool Saved
        {
            get { return IsSaved; }
        }

        public bool ReadOnly
        {
            get { return IsReadOnly; }
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            CloseFile(SaveChanges is bool && (bool)SaveChanges);
        }
    }

    public class Dialogs
    {
        readonly Application mApplication;

        internal Dialogs(Application application)
        {
            mApplication = application;
        }

        public Dialog this[XlBuiltInDialog dialog]
        {
            get { return new Dialog(mApplication); }
        }
    }

    /// <summary>
    /// The Save As dialog: a window proposing the workbook's name in the current folder, which a
    /// person accepts or declines.
    /// </summary>
    public class Dialog
    {
        readonly Application mApplication;

        internal Dialog(Application application)
        {
            mApplication = application;
        }

        public bool Show(object Arg1, object Arg2, object Arg3, object Arg4, object Arg5, object Arg6,
            object Arg7, object Arg8, object Arg9, object Arg10, object Arg11, object Arg12, object Arg13,
            object Arg14, object Arg15, object Arg16, object Arg17, object Arg18, object Arg19, object Arg20,
            object Arg21, object Arg22, object Arg23, object Arg24, object Arg25, object Arg26, object Arg27,
            object Arg28, object Arg29, object Arg30)
        {
            return mApplication.ActiveWorkbook.SaveAsProposed();
        }
    }
}
