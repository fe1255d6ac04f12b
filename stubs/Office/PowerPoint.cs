// Stand-in for PowerPoint's interop assembly: not PowerPoint. See README.md and Core.cs.
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    // What is selected in a window; the stand-in's presentations hold text, not shapes.
    public class Selection
    {
    }

    // A presentation's window; the stand-in opens none.
    public class DocumentWindow
    {
    }

    /// <summary>
    /// Raises PresentationOpen and AfterNewPresentation as a presentation is opened or added,
    /// WindowActivate and WindowDeactivate as its window gains and loses the focus, and
    /// WindowSelectionChange when it is typed into.
    /// </summary>
    public class Application : StandInApplication
    {
        public Application()
            : base("Presentation", ".pptx")
        {
            Presentations = new Presentations(this);
        }

        public Presentations Presentations { get; private set; }

        public Presentation ActivePresentation
        {
            get { return (Presentation)Active; }
        }

        // Execute saves the active presentation under InitialFileName.
        public FileDialog get_FileDialog(MsoFileDialogType Type)
        {
            return new FileDialog(fileName => ActivePresentation.SaveAs(fileName));
        }

        public event Action<Selection> WindowSelectionChange;
        public event Action<Presentation> AfterNewPresentation;
        public event Action<Presentation> PresentationOpen;
        public event Action<Presentation, DocumentWindow> WindowActivate;
        public event Action<Presentation, DocumentWindow> WindowDeactivate;

        internal override void OnOpened(StandInDocument doc, bool isNew)
        {
            Action<Presentation> opened = isNew ? AfterNewPresentation : PresentationOpen;
            if (opened != null)
                opened((Presentation)doc);
        }

        internal override void OnActivate(StandInDocument doc)
        {
            if (WindowActivate != null)
                WindowActivate((Presentation)doc, new DocumentWindow());
        }

        internal override void OnDeactivate(StandInDocument doc)
        {
            if (WindowDeactivate != null)
                WindowDeactivate((Presentation)doc, new DocumentWindow());
        }

        internal override void OnTyped(StandInDocument doc)
        {
            if (WindowSelectionChange != null)
                WindowSelectionChange(new Selection());
        }
    }

    public class Presentations
    {
        readonly Application mApplication;

        internal Presentations(Application application)
        {
            mApplication = application;
        }

        public int Count
        {
            get { return mApplication.OpenDocuments.Count; }
        }

        // Untitled and WithWindow make no difference here.
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            return mApplication.Opened(
                new Presentation(mApplication, FileName, ReadOnly == MsoTriState.msoTrue), false);
        }

        // A new, never-saved presentation.
        public Presentation Add()
        {
            return mApplication.Opened(new Presentation(mApplication), true);
        }
    }

    public class Presentation : StandInDocument
    {
        internal Presentation(Application application)
            : base(application)
        {
        }

        internal Presentation(Application application, string fileName, bool readOnly)
            : base(application, fileName, readOnly)
        {
        }

        public MsoTriState Saved
        {
            get { return IsSaved ? MsoTriState.msoTrue : MsoTriState.msoFalse; }
        }

        public MsoTriState ReadOnly
        {
            get { return IsReadOnly ? MsoTriState.msoTrue : MsoTriState.msoFalse; }
        }

        // Closes without saving.
        public void Close()
        {
            CloseFile(false);
        }
    }
}
