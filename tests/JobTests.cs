using System.Collections;
using System.IO;
using System.Linq;
using Xunit;

namespace OfficeFrontend.Tests
{
    /// <summary>
    /// One test a job of the toolbar, through a host's application handed to the add-in.
    /// </summary>
    public class JobTests : AddInTest
    {
        [Fact]
        public void OpeningAWorkbookOrPresentationRefreshesItsStatus()
        {
            ActionController excelController = StartExcel();
            OpenExcel(NewFile("private.xlsx", "a"));
            // The file is not in .vcloaded, so it is private and only add and refresh are
            // expected.
            AssertState(excelController, "STATUS_PRIVATE", "add refresh");

            ActionController powerPointController = StartPowerPoint();
            OpenPowerPoint(CheckedIn("controlled.pptx", "a"));
            // CheckedIn leaves the file checked in at revision 1.
            AssertState(powerPointController, "STATUS_CI", "checkout update history refresh");
        }

        [Fact]
        public void AddSavesANewDocumentAndLeavesItCheckedOutAfterItsFirstRevision()
        {
            ActionController controller = StartWord();
            word.Documents.Add().TypeText("first");
            controller.RefreshStatusAction();
            AssertState(controller, "STATUS_PRIVATE", "add refresh");
            // One answer for each dialog that AssertShown expects below: the save prompt, then
            // Save as.
            Answers.Enqueue("OK");
            Answers.Enqueue("OK");

            controller.AddAction();

            AssertShown("SAVE_FOR_ADD", "Save as " + Path.Combine(Workspace, "Document1"));
            Assert.Equal("first\n", File.ReadAllText(Path.Combine(Workspace, "Document1.docx")));
            AssertState(controller, "STATUS_CO", "checkin history refresh");
            // Expects one stored revision plus the checked-out entry, which GetHistory appends
            // carrying the number of the revision it came from.
            Assert.Equal(new[] { "/main#1", "/main#CO" }, ShortSpecs(controller.HistoryAction()));
        }

        [Fact]
        public void DecliningToSaveANewDocumentCancelsTheAddAndLeavesTheFormerDocumentPrivate()
        {
            ActionController controller = StartWord();
            OpenWord(NewFile("former.docx", "a"));
            controller.RefreshStatusAction();
            WaitForRefreshes();
            word.Documents.Add().TypeText("new");
            // The answers go to, in this order, the save prompt, the Save as dialog (Cancel), and
            // the notice that the operation was canceled.
            Answers.Enqueue("OK");
            Answers.Enqueue("Cancel");
            Answers.Enqueue("OK");

            controller.AddAction();

            AssertShown("SAVE_FOR_ADD", "Save as", "OPERATION_CANCELED");
            AssertState(controller, "STATUS_PRIVATE", "refresh");
        }

        [Fact]
        public void CheckoutLeavesTheDocumentCheckedOut()
        {
            ActionController controller = StartExcel();
            OpenExcel(CheckedIn("checkout.xlsx", "a"));
            WaitForRefreshes();

            Assert.True(controller.CheckoutAction());

            AssertState(controller, "STATUS_CO", "checkin history refresh");
        }

        [Fact]
        public void CheckinStoresTheTypedDocumentWithTheCommentAndLeavesItCheckedIn()
        {
            ActionController controller = StartPowerPoint();
            OpenPowerPoint(CheckedIn("checkin.pptx", "a\n")).TypeText("b");
            WaitForRefreshes();
            controller.CheckoutAction();
            // The answer holds the button followed by the typed comment; the comment check below
            // expects "second revision".
            Answers.Enqueue("OK second revision");

            controller.CheckinAction(controller.GetComment());

            AssertState(controller, "STATUS_CI", "checkout update history refresh");
            // History is oldest first, so index 1 is revision 2 from this check-in after revision
            // 1 from CheckedIn. There is no checked-out entry, because the check-in left the file
            // checked in.
            History newest = (History)controller.HistoryAction()[1];
            Assert.Equal("second revision", newest.Comment);
            controller.OpenRevision(newest.FullRevisionSpec);
            Assert.Equal("a\nb\n", powerPoint.ActivePresentation.Text);
        }

        [Fact]
        public void UpdateLoadsTheNewestRevisionAndOverwritesLocalChangesWhenAnsweredYes()
        {
            string path = CheckedIn("update.xlsx", "one");
            // The copy is made at revision 1, so each check-in made later through the first
            // workspace gives the copy a newer revision to load.
            string second = CopyOfWorkspace();
            string copy = Path.Combine(second, "update.xlsx");
            ActionController controller = StartExcel();
            OpenExcel(copy);
            WaitForRefreshes();

            CheckInRevision(path, "two");
            controller.UpdateAction();
            Assert.Equal("two", excel.ActiveWorkbook.Text);

            CheckInRevision(path, "three");
            // The typed change means the copy no longer matches its loaded revision, so the update
            // is expected to ask UPDATE_CHANGED before overwriting it.
            excel.ActiveWorkbook.TypeText("local");
            Answers.Enqueue("Yes");
            controller.UpdateAction();

            AssertShown("UPDATE_CHANGED");
            Assert.Equal("three", File.ReadAllText(copy));
            Assert.Equal("three", excel.ActiveWorkbook.Text);
            AssertState(controller, "STATUS_CI", "checkout update history refresh");
        }

        [Fact]
        public void HistoryListsTheRevisionsOldestFirstAndTheCheckedOutOne()
        {
            ActionController controller = StartExcel();
            // Two revisions, each in its own check-in, so their changesets are 1 and 2; the
            // checkout then adds the entry shown as /main#CO.
            OpenExcel(CheckedIn("history.xlsx", "a", "b"));
            WaitForRefreshes();
            controller.CheckoutAction();

            IList history = controller.HistoryAction();

            Assert.Equal(new[] { "/main#1", "/main#2", "/main#CO" }, ShortSpecs(history));
            Assert.Equal(new[] { "wrote a", "wrote b", "" }, history.Cast<History>().Select(h => h.Comment));
            Assert.Equal(new[] { "1", "2", "" }, history.Cast<History>().Select(h => h.Changeset));
        }

        [Fact]
        public void OpenRevisionOpensTheOldContentReadOnlyFromATemporaryFile()
        {
            ActionController controller = StartExcel();
            string path = CheckedIn("old.xlsx", "old", "new");
            OpenExcel(path);
            WaitForRefreshes();

            // GetRevisionDataToFile splits this spec at its last "#br:" and last "#": the item is
            // the path, the branch is "/main" and the number is 1.
            controller.OpenRevision("rev:" + path + "#br:/main#1");

            Assert.Equal("old", excel.ActiveWorkbook.Text);
            Assert.True(excel.ActiveWorkbook.ReadOnly);
            // Expects the file name, then the branch with its slash written as a dash, then the
            // number, then the original extension again.
            Assert.Equal("old.xlsx#br-main#1.xlsx", excel.ActiveWorkbook.Name);
            Assert.Equal(Path.GetFullPath(Path.GetTempPath()).TrimEnd('/'), excel.ActiveWorkbook.Path);
        }

        [Fact]
        public void WordComparesARevisionWithTheCurrentDocumentAndTwoRevisions()
        {
            ActionController controller = StartWord();
            string path = CheckedIn("compare.docx", "same\nold\n", "same\nnew\n");
            OpenWord(path).TypeText("typed");
            controller.RefreshStatusAction();
            WaitForRefreshes();
            Assert.True(controller.EnableDifferences);

            controller.DiffWithCurrent("rev:" + path + "#br:/main#1");
            // Only the changed line appears, with the revision's line marked "-" and the other
            // side's line marked "+".
            Assert.Equal("- old\n+ new\n", word.ActiveDocument.Text);

            // The revisions are swapped compared with the call above, so the marks are too: the
            // first argument's line gets "-".
            controller.DiffRevisions("rev:" + path + "#br:/main#2", "rev:" + path + "#br:/main#1");
            Assert.Equal("- new\n+ old\n", word.ActiveDocument.Text);
        }

        [Fact]
        public void AReadOnlyDocumentInAWorkspaceIsMadeWritableWhenAnsweredYes()
        {
            string path = NewFile("readonly.xlsx", "a");
            // Set before opening, so Excel opens the workbook read-only.
            File.SetAttributes(path, FileAttributes.ReadOnly);
            ActionController controller = StartExcel();
            Assert.True(OpenExcel(path).ReadOnly);
            WaitForRefreshes();
            Answers.Enqueue("Yes");

            controller.CheckReadOnly();

            AssertShown("CHANGE_READONLY");
            Assert.Equal(FileAttributes.Normal, File.GetAttributes(path));
            Assert.False(excel.ActiveWorkbook.ReadOnly);
        }

        [Fact]
        public void AMissingRepositoryLosesTheConnectionUntilARefreshFindsItAgain()
        {
            ActionController controller = StartExcel();
            OpenExcel(CheckedIn("connection.xlsx", "a"));
            WaitForRefreshes();
            Directory.Move(Repository, Repository + ".gone");
            try
            {
                // Answers the INVALID_SERVER error dialog that the refresh is expected to show.
                Answers.Enqueue("OK");
                controller.RefreshStatusAction();
                AssertState(controller, "STATUS_NO_CONNECTION", "refresh");
                AssertShown("INVALID_SERVER");

                // Without the connection the other actions do nothing.
                Assert.False(controller.CheckoutAction());
            }
            finally
            {
                // Restored in finally so a failed assertion still leaves the repository where
                // Dispose and the refresh below expect it; the refresh reconnects.
                Directory.Move(Repository + ".gone", Repository);
                controller.RefreshStatusAction();
            }
            AssertState(controller, "STATUS_CI", "checkout update history refresh");
        }

        static string[] ShortSpecs(IList history)
        {
            // Turns the history entries into short specs such as "/main#1", or "/main#CO" for the
            // checked-out entry, for comparison.
            return history.Cast<History>().Select(h => h.ShortSpec).ToArray();
        }
    }
}
