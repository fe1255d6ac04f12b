// Stand-in for Word's interop assembly: not Word. See README.md and Core.cs.
using System;
using System.IO;
using System.Text;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// This stub defines only two WdSaveOptions values; Word also has wdPromptToSaveChanges.
    /// </summary>
    public enum WdSaveOptions
    {
        wdDoNotSaveChanges = 0,
        wdSaveChanges = -1
    }

    public enum WdOriginalFormat
    {
        wdOriginalDocumentFormat = 1
    }

    public enum WdCompareTarget
    {
        wdCompareTargetCurrent = 1
    }

    public class Application : StandInApplication
    {
        public Application()
            : base("Document", ".docx")
        {
            Documents = new Documents(this);
        }

        public Documents Documents { get; private set; }

        public Document ActiveDocument
        {
            get { return (Document)Active; }
        }
    }

    public class Documents
    {
        readonly Application mApplication;

        internal Documents(Application application)
        {
            mApplication = application;
        }

        // Reads the file name and the read-only flag; Word's other options make no difference here.
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly,
            ref object AddToRecentFiles, ref object PasswordDocument, ref object PasswordTemplate,
            ref object Revert, ref object WritePasswordDocument, ref object WritePasswordTemplate,
            ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            return mApplication.Opened(
                new Document(mApplication, (string)FileName, ReadOnly is bool && (bool)ReadOnly), false);
        }

        // A new, never-saved document.
        public Document Add()
        {
            return mApplication.Opened(new Document(mApplication), true);
        }
    }

    public class Document : StandInDocument
    {
        readonly Application mApplication;

        internal Document(Application application)
            : base(application)
        {
            mApplication = application;
        }

        internal Document(Application application, string fileName, bool readOnly)
            : base(application, fileName, readOnly)
        {
            mApplication = application;
        }

        public bool Saved
        {
            get { return IsSaved; }
        }

        public bool ReadOnly
        {
            get { return IsReadOnly; }
        }

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            // In this stub, any SaveChanges other than a boxed wdSaveChanges, Type.Missing
            // included, closes without saving. Word instead prompts the person when the argument
            // is omitted and the document has changes.
            CloseFile(SaveChanges is WdSaveOptions && (WdSaveOptions)SaveChanges == WdSaveOptions.wdSaveChanges);
        }

        /// <summary>
        /// Compares this document's text with the named file's, line by line, and opens the lines
        /// that differ as a new, active document: "- " this document's line, "+ " the file's.
        /// </summary>
        public void Compare2002(string Name, ref object AuthorName, ref object CompareTarget,
            ref object DetectFormatChanges, ref object IgnoreAllComparisonWarnings, ref object AddToRecentFiles)
        {
            string[] mine = Text.TrimEnd('\n').Split('\n');
            string[] theirs = File.ReadAllText(Name).TrimEnd('\n').Split('\n');
            StringBuilder differences = new StringBuilder();

            for (int i = 0; i < Math.Max(mine.Length, theirs.Length); i++)
            {
                string line = i < mine.Length ? mine[i] : null;
                string other = i < theirs.Length ? theirs[i] : null;
                if (line == other)
                    continue;
                if (line != null)
                    differences.Append("- ").Append(line).Append('\n');
                if (other != null)
                    differences.Append("+ ").Append(other).Append('\n');
            }

            mApplication.Documents.Add().Text = differences.ToString();
        }
    }
}
