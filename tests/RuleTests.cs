/*
 * Exercises the controller's rules and error paths with xUnit facts built on the AddInTest base.
 * Each test starts a Word or Excel session and sets up files in or outside the workspace. It
 * queues dialog answers in the order the dialogs are expected to appear, and only then calls a
 * controller action. Afterwards it checks which message keys were shown and which status and
 * actions the controller reports.
 */
using System;
using System.IO;
using Codice.CM.Common;
using Xunit;

namespace OfficeFrontend.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : AddInTest
    {
        [Fact]
        public void TheCommentDialogGivesNullWhenCancelledAndAnEmptyCommentWhenUntouched()
        {
            ActionController controller = StartWord();
            // The first GetComment call takes Cancel and must return null, and the second takes OK
            // with nothing typed and must return an empty string, so these two answers have to
            // stay in this order.
            Answers.Enqueue("Cancel");
            Answers.Enqueue("OK");

            Assert.Null(controller.GetComment());
            Assert.Equal("", controller.GetComment());
        }

        [Fact]
        public void HistoryRowsShowTheCheckedOutRevisionAsCOWithoutAChangeset()
        {
            // Revision and changeset of -1 mark the checked-out row, which the assertions expect
            // to render as CO with an empty changeset, while changeset 7 and revision 3 give #3
            // and "7".
            History checkedOut = new History("/w/a.docx", "/main", -1, -1, "", "", "me", DateTime.Now);
            History checkedIn = new History("/w/a.docx", "/main", 7, 3, "", "", "me", DateTime.Now.AddDays(-1));

            Assert.Equal("/main#CO", checkedOut.ShortSpec);
            Assert.Equal("rev:/w/a.docx#br:/main#CO", checkedOut.FullRevisionSpec);
            Assert.Equal("", checkedOut.Changeset);
            Assert.Equal("rev:/w/a.docx#br:/main#3", checkedIn.FullRevisionSpec);
            Assert.Equal("7", checkedIn.Changeset);

            HistoryDateComparer comparer = new HistoryDateComparer();
            // The checked-in row is dated a day earlier, so it sorts first; two nulls compare
            // equal, a null sorts below a row, and a row sorts above a value that is not a row.
            Assert.True(comparer.Compare(checkedIn, checkedOut) < 0);
            Assert.Equal(0, comparer.Compare(null, null));
            Assert.Equal(-1, comparer.Compare(null, checkedIn));
            Assert.Equal(1, comparer.Compare(checkedIn, "not a row"));
        }

        [Fact]
        public void APathWithSeparatorsThatDoesNotExistIsNotTakenAsTheItem()
        {
            ActionController controller = StartWord();

            // The missing folder is never created, so the setter rejects this path and the
            // property reads back empty.
            controller.ItemFullPath = Path.Combine(Workspace, "missing", "a.docx");

            Assert.Equal("", controller.ItemFullPath);
        }

        [Fact]
        public void AddCheckoutAndCheckinRefuseAReadOnlyFile()
        {
            string path = NewFile("refused.xlsx", "a");
            File.SetAttributes(path, FileAttributes.ReadOnly);
            ActionController controller = StartExcel();
            OpenExcel(path);
            WaitForRefreshes();
            // One OK is queued for each refused action, since add, checkout and checkin each show
            // FILE_IS_READONLY.
            Answers.Enqueue("OK");
            Answers.Enqueue("OK");
            Answers.Enqueue("OK");

            controller.AddAction();
            Assert.False(controller.CheckoutAction());
            controller.CheckinAction("comment");

            AssertShown("FILE_IS_READONLY", "FILE_IS_READONLY", "FILE_IS_READONLY");
            // The refusals leave the file private, with add and refresh still offered.
            AssertState(controller, "STATUS_PRIVATE", "add refresh");
        }

        [Fact]
        public void MakingWritableIsAskedOncePerPathAndNoKeepsTheFileReadOnly()
        {
            string path = NewFile("asked.xlsx", "a");
            File.SetAttributes(path, FileAttributes.ReadOnly);
            ActionController controller = StartExcel();
            OpenExcel(path);
            WaitForRefreshes();
            // Only one answer is queued because the second CheckReadOnly call must not ask again
            // for the same path.
            Answers.Enqueue("No");

            controller.CheckReadOnly();
            controller.CheckReadOnly();

            AssertShown("CHANGE_READONLY");
            // Answering No leaves the read-only attribute set on the file.
            Assert.Equal(FileAttributes.ReadOnly, File.GetAttributes(path) & FileAttributes.ReadOnly);
        }

        [Fact]
        public void AFileOutsideAnyWorkspaceStaysPrivateWhenAdded()
        {
            // The parent of the workspace folder lies outside it, so the add is reported as
            // OFFICE_NOT_WK formatted with this path.
            string path = Path.Combine(Path.GetDirectoryName(Workspace), "outside.xlsx");
            File.WriteAllText(path, "a");
            ActionController controller = StartExcel();
            OpenExcel(path);
            AssertState(controller, "STATUS_PRIVATE", "add refresh");
            Answers.Enqueue("OK");

            controller.AddAction();

            AssertShown(string.Format(Localization.GetString("OFFICE_NOT_WK"), path));
            AssertState(controller, "STATUS_PRIVATE", "add refresh");
        }

        [Fact]
        public void AddingADocumentWhoseFileIsGoneReportsSaveBeforeAddAndSkipsAfterAdd()
        {
            string path = NewFile("gone.xlsx", "a");
            ActionController controller = StartExcel();
            OpenExcel(path);
            WaitForRefreshes();
            // The file is deleted after the document is opened, so the add finds no file on disk.
            File.Delete(path);
            bool afterAdd = false;
            controller.AfterAdd += (s, e) => afterAdd = true;
            Answers.Enqueue("OK");

            controller.AddAction();

            AssertShown("SAVE_BEFORE_ADD");
            // AfterAdd is not raised when the add fails, and afterwards only refresh is offered.
            Assert.False(afterAdd);
            AssertState(controller, "STATUS_PRIVATE", "refresh");
        }

        [Fact]
        public void ACheckinThatTheClientRefusesIsReportedAndLeavesTheStateRefreshable()
        {
            string path = CheckedIn("conflict.xlsx", "a");
            string copy = Path.Combine(CopyOfWorkspace(), "conflict.xlsx");
            ActionController controller = StartExcel();
            OpenExcel(copy);
            WaitForRefreshes();
            controller.CheckoutAction();
            // A newer revision is checked in from the first workspace after the checkout in the
            // copy, so the checkin from the copy is refused.
            CheckInRevision(path, "b");
            Answers.Enqueue("OK");

            controller.CheckinAction("late");

            AssertShown("NEWER_REVISION_EXISTS");
            // After the refusal only refresh is offered, and an explicit refresh brings back
            // checkin and history.
            AssertState(controller, "STATUS_CO", "refresh");
            controller.RefreshStatusAction();
            AssertState(controller, "STATUS_CO", "checkin history refresh");
        }

        [Fact]
        public void UpdateAnsweredNoKeepsTheLocalChanges()
        {
            string path = CheckedIn("keep.xlsx", "one");
            string copy = Path.Combine(CopyOfWorkspace(), "keep.xlsx");
            ActionController controller = StartExcel();
            OpenExcel(copy).TypeText("local");
            WaitForRefreshes();
            CheckInRevision(path, "two");
            // Answering No at the UPDATE_CHANGED prompt keeps the typed text, so both the file and
            // the open workbook still hold onelocal rather than the newer revision.
            Answers.Enqueue("No");

            controller.UpdateAction();

            AssertShown("UPDATE_CHANGED");
            Assert.Equal("onelocal\n", File.ReadAllText(copy));
            Assert.Equal("onelocal\n", excel.ActiveWorkbook.Text);
        }
    }
}
