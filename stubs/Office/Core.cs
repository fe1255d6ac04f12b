// Stand-in for Office's shared interop types: not Office. See README.md. A document of the three
// stand-in applications is a file on disk holding text; what they share is here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }

    public enum MsoFileDialogType
    {
        msoFileDialogSaveAs = 2
    }

    /// <summary>
    /// The Save As dialog: a window proposing InitialFileName, which a person accepts or declines.
    /// </summary>
    public class FileDialog
    {
        readonly Action<string> mSaveAs;

        internal FileDialog(Action<string> saveAs)
        {
            mSaveAs = saveAs;
        }

        public string InitialFileName { get; set; }

        // -1: the person pressed the dialog's action button; 0: the person cancelled.
        public int Show()
        {
            return StandInApplication.SaveAsAccepted(InitialFileName) ? -1 : 0;
        }

        public void Execute()
        {
            mSaveAs(InitialFileName);
        }
    }

    /// <summary>
    /// A document of a stand-in application: a file on disk holding text. A new one has no file,
    /// an empty Path and a name such as Document1.
    /// </summary>
    public abstract class StandInDocument
    {
        readonly StandInApplication mApplication;
        string mText = "";
        internal bool IsSaved = true;
        internal readonly bool IsReadOnly;

        internal StandInDocument(StandInApplication application)
        {
            mApplication = application;
            Path = string.Empty;
            Name = application.NextNewName();
        }

        internal StandInDocument(StandInApplication application, string fileName, bool readOnly)
        {
            mApplication = application;
            SetFullName(fileName);
            mText = File.ReadAllText(FullName);
            IsReadOnly = readOnly || (File.GetAttributes(FullName) & FileAttributes.ReadOnly) != 0;
        }

        public string Path { get; private set; }

        public string Name { get; private set; }

        public string FullName
        {
            get { return System.IO.Path.Combine(Path, Name); }
        }

        public string Text
        {
            get { return mText; }
            internal set { mText = value; IsSaved = false; }
        }

        // Types a line at the end of the document, as a person would.
        public void TypeText(string text)
        {
            Text += text + Environment.NewLine;
            mApplication.OnTyped(this);
        }

        public void Save()
        {
            // Never saved: Save As, proposing the name in the current folder. Word reports a
            // declined Save As with this error code.
            if (Path == string.Empty)
            {
                if (!SaveAsProposed())
                    throw new COMException("Command failed", -2146824090);
                return;
            }
            if (IsReadOnly)
                throw new IOException(FullName + " is open read-only");
            Write();
        }

        // Save As under the document's name in the current folder, if a person accepts it.
        internal bool SaveAsProposed()
        {
            if (!StandInApplication.SaveAsAccepted(Name))
                return false;
            SaveAs(Name);
            return true;
        }

        internal void SaveAs(string fileName)
        {
            if (!System.IO.Path.HasExtension(fileName))
                fileName += mApplication.Extension;
            SetFullName(fileName);
            Write();
        }

        internal void CloseFile(bool save)
        {
            if (save)
                Save();
            mApplication.Closed(this);
        }

        void SetFullName(string fileName)
        {
            string fullName = System.IO.Path.GetFullPath(fileName);
            Path = System.IO.Path.GetDirectoryName(fullName);
            Name = System.IO.Path.GetFileName(fullName);
        }

        void Write()
        {
            File.WriteAllText(FullName, mText);
            IsSaved = true;
        }
    }

    /// <summary>
    /// What the three stand-in applications share: the open documents and the active one, the one
    /// last opened, added or activated. Each application raises its own events from the On methods.
    /// </summary>
    public abstract class StandInApplication
    {
        readonly string mNewName;
        int mNewCount;
        internal readonly string Extension;
        internal readonly List<StandInDocument> OpenDocuments = new List<StandInDocument>();
        internal StandInDocument Active;

        internal StandInApplication(string newName, string extension)
        {
            mNewName = newName;
            Extension = extension;
        }

        // The Save As window: a person accepts the proposed name with OK or declines with Cancel.
        internal static bool SaveAsAccepted(string fileName)
        {
            return MessageBox.Show("Save as " + System.IO.Path.GetFullPath(fileName) + "?", "Save As",
                MessageBoxButtons.OKCancel) == DialogResult.OK;
        }

        internal string NextNewName()
        {
            return mNewName + (++mNewCount);
        }

        internal T Opened<T>(T doc, bool isNew) where T : StandInDocument
        {
            OpenDocuments.Add(doc);
            Activate(doc);
            OnOpened(doc, isNew);
            return doc;
        }

        internal void Closed(StandInDocument doc)
        {
            OpenDocuments.Remove(doc);
            if (Active == doc)
                Activate(OpenDocuments.LastOrDefault());
        }

        void Activate(StandInDocument doc)
        {
            if (Active != null)
                OnDeactivate(Active);
            Active = doc;
            if (doc != null)
                OnActivate(doc);
        }

        internal virtual void OnOpened(StandInDocument doc, bool isNew)
        {
        }

        internal virtual void OnActivate(StandInDocument doc)
        {
        }

        internal virtual void OnDeactivate(StandInDocument doc)
        {
        }

        internal virtual void OnTyped(StandInDocument doc)
        {
        }
    }
}
