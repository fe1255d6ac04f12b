using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands.CheckIn;
using Example;
using Microsoft.Office.Core;
using Xunit;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

// The controller's connection flag is static, and a new document is saved in the current folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OfficeFrontend.Tests
{
    /// <summary>
    /// A test's workspace of the version-control stand-in, the hosts that load the add-in, and
    /// the person who answers its dialogs: each dialog takes the next of Answers, and a dialog
    /// that finds none fails the test.
    /// </summary>
    public abstract class AddInTest : IDisposable
    {
        protected readonly string Workspace;
        protected readonly string Repository;
        protected readonly Queue<string> Answers = new Queue<string>();
        protected readonly List<string> Shown = new List<string>();
        protected Word.Application word;
        protected Excel.Application excel;
        protected PowerPoint.Application powerPoint;

        /// <summary>
        /// Holds the repository and every workspace of one test, so deleting it in Dispose removes
        /// all of them at once.
        /// </summary>
        readonly string mRoot = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        object missing = Type.Missing;
        DialogAnswerer mAnswerer;
        /// <summary>
        /// Counts dialogs that found no queued answer; Dispose reports them instead of Answer
        /// throwing in the middle of an action.
        /// </summary>
        int mUnanswered;
        /// <summary>
        /// BeforeRefresh raises it and AfterRefresh lowers it; WaitForRefreshes waits until it is
        /// back to zero.
        /// </summary>
        int mPendingRefreshes;

        protected AddInTest()
        {
            Repository = Path.Combine(mRoot, "repository");
            Directory.CreateDirectory(Repository);
            Workspace = NewWorkspace("workspace");
            // Word saves an unsaved document under the current folder, so the Add test finds
            // Document1.docx in the workspace.
            Environment.CurrentDirectory = Workspace;
        }

        public void Dispose()
        {
            if (mAnswerer != null)
                mAnswerer.Dispose();
            // Moves the current folder out of the tree first, so the tree being deleted is not the
            // process's current folder.
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(mRoot, true);
            // Runs after the cleanup so the temporary files go even when this fails; the message
            // lists every dialog shown, in order.
            Assert.True(mUnanswered == 0 && Answers.Count == 0, "dialogs: " + string.Join(" | ", Shown));
        }

        protected string NewWorkspace(string name)
        {
            string workspace = Path.Combine(mRoot, name);
            Directory.CreateDirectory(workspace);
            // Workspace.Find finds this file in the path's folder or any folder above it.
            File.WriteAllText(Path.Combine(workspace, ".vcworkspace"), Repository);
            return workspace;
        }

        protected string NewFile(string name, string text)
        {
            string path = Path.Combine(Workspace, name);
            File.WriteAllText(path, text);
            return path;
        }

        // Adds the file through the stand-in, with a checked-in revision for each text.
        protected string CheckedIn(string name, params string[] texts)
        {
            // The first text is both the private content and the first revision. For example,
            // CheckedIn("h.xlsx", "a", "b") adds the file, which is left checked out at revision
            // 0, then checks in revision 1 "a" in changeset 1 and revision 2 "b" in changeset 2.
            // That leaves the file checked in, holding "b".
            string path = NewFile(name, texts[0]);
            new BaseCommandsImpl(true).Add(new[] { path });
            foreach (string text in texts)
                CheckInRevision(path, text);
            return path;
        }

        // Another user's work: checks the file out through the stand-in and checks the text in.
        protected void CheckInRevision(string path, string text)
        {
            IBaseCommands client = new BaseCommandsImpl(true);
            client.CheckOut(new[] { path }, "", false, false);
            File.WriteAllText(path, text);
            CheckInParams checkin = new CheckInParams();
            checkin.paths = new[] { path };
            checkin.comment = "wrote " + text;
            client.CheckIn(checkin, "", "");
        }

        // A second user's workspace: a copy of the first, at the same revisions.
        protected string CopyOfWorkspace()
        {
            string copy = NewWorkspace("second");
            // Copies only the root's files, which include .vcworkspace and .vcloaded, so the copy
            // uses the same repository at the same loaded revisions.
            foreach (string file in Directory.GetFiles(Workspace))
                File.Copy(file, Path.Combine(copy, Path.GetFileName(file)), true);
            return copy;
        }

        protected ActionController StartWord()
        {
            word = new Word.Application();
            return Watch(new WordInterop(word).ActionController);
        }

        protected ActionController StartExcel()
        {
            excel = new Excel.Application();
            return Watch(new ExcelInterop(excel).ActionController);
        }

        protected ActionController StartPowerPoint()
        {
            powerPoint = new PowerPoint.Application();
            return Watch(new PowerPointInterop(powerPoint).ActionController);
        }

        protected Word.Document OpenWord(string path)
        {
            object file = path;
            // Word's Open takes sixteen by-reference arguments; only the file name is given.
            return word.Documents.Open(ref file, ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref missing);
        }

        protected Excel.Workbook OpenExcel(string path)
        {
            return excel.Workbooks.Open(path, missing, missing, missing, missing, missing, missing,
                missing, missing, missing, missing, missing, missing, missing, missing);
        }

        protected PowerPoint.Presentation OpenPowerPoint(string path)
        {
            // The arguments ask for a presentation that is not read-only and not untitled, opened
            // in a window.
            return powerPoint.Presentations.Open(path, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
        }

        protected void WaitForRefreshes()
        {
            // Waits at most thirty seconds, pumping the message loop so that refreshes posted to
            // the Windows Forms context can finish and raise AfterRefresh.
            DateTime end = DateTime.Now.AddSeconds(30);
            while (mPendingRefreshes > 0 && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.Equal(0, mPendingRefreshes);
        }

        // The status key, and the enabled actions as "add checkout checkin update history refresh".
        protected void AssertState(ActionController controller, string statusKey, string enabled)
        {
            // Waits first so the state read is the one left by the last refresh.
            WaitForRefreshes();
            ActionState state = controller.ActionState;
            // The fixed order makes the string comparable. For example, a private file with Add
            // and Refresh enabled gives "add refresh".
            string[] actions = {
                state.AddActionEnabled ? "add" : null,
                state.CheckoutActionEnabled ? "checkout" : null,
                state.CheckinActionEnabled ? "checkin" : null,
                state.UpdateActionEnabled ? "update" : null,
                state.HistoryActionEnabled ? "history" : null,
                state.RefreshActionEnabled ? "refresh" : null };
            Assert.Equal(Localization.GetString(statusKey), controller.StatusText);
            Assert.Equal(enabled, string.Join(" ", actions.Where(a => a != null)));
        }

        protected void AssertShown(params string[] keys)
        {
            Assert.Equal(keys.Length, Shown.Count);
            for (int i = 0; i < keys.Length; i++)
                Assert.Contains(Localization.GetString(keys[i]) ?? keys[i], Shown[i]);
        }

        // Office runs the add-in on a thread with a message loop, where background refreshes end.
        ActionController Watch(ActionController controller)
        {
            // Done once per test, so a second host started in the same test reuses the context and
            // the answerer.
            if (mAnswerer == null)
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                mAnswerer = new DialogAnswerer(Answer);
            }
            // The count is shared by every watched controller, so WaitForRefreshes waits for all
            // the hosts of the test.
            controller.BeforeRefresh += (s, e) => mPendingRefreshes++;
            controller.AfterRefresh += (s, e) => mPendingRefreshes--;
            return controller;
        }

        string Answer(string message, string[] buttons)
        {
            Shown.Add(message);
            if (Answers.Count > 0)
                return Answers.Dequeue();
            mUnanswered++;
            // Choosing the last button lets the action run on to its end; the count fails the test
            // later, in Dispose.
            return buttons.Last();
        }
    }
}
