/*
 * Picks one application from the single argument, builds the add-in's controller for it, and wires
 * per-application delegates for the document commands. It then loops over standard input. Each
 * line is either a document command, run through those delegates, or a toolbar command, sent to
 * the controller by RunToolbar. Dialogs opened meanwhile are answered from the same input through
 * DialogAnswerer and AskPerson. After each line it pumps messages until pendingRefreshes, kept by
 * the controller's refresh events, falls to zero, then prints the document and the add-in's state.
 * Exit codes are 0 on quit or end of input, 1 when input ends inside a dialog, and 2 on bad usage.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using OfficeFrontend;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace Example
{
    /// <summary>
    /// Example host: plays Word, Excel or PowerPoint, through the Office stand-in, and the
    /// add-in's toolbar. It hands the application to the add-in as Office would, then reads one
    /// command a line from standard input; see README.md. Every result comes from the add-in.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Set once by the switch in Main and read by RunToolbar and PrintState, so both may run
        /// only after the switch has chosen an application.
        /// </summary>
        static ActionController controller;
        /// <summary>
        /// Refreshes begun but not yet ended: raised by BeforeRefresh, lowered by AfterRefresh, and
        /// awaited by the loop in Main after every command.
        /// </summary>
        static int pendingRefreshes;

        static int Main(string[] args)
        {
            // Office runs the add-in on a thread with a message loop, where background refreshes end.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

            // These are boxed once because Word's Open and Close take every argument by ref
            // object; missing leaves an option unset and no passes false as ReadOnly.
            object missing = Type.Missing;
            object no = false;
            Func<StandInDocument> active;
            Action newDocument;
            Action<string> open;
            Action close;

            // Any argument count other than one gives the empty string and so the usage message
            // with exit code 2.
            switch (args.Length == 1 ? args[0] : "")
            {
                case "word":
                    Word.Application word = new Word.Application();
                    // Only Excel and PowerPoint have their activation events echoed; for Word, the
                    // controller is all that is kept.
                    controller = new WordInterop(word).ActionController;
                    active = () => word.ActiveDocument;
                    newDocument = () => word.Documents.Add();
                    open = path =>
                    {
                        object file = path;
                        word.Documents.Open(ref file, ref missing, ref no, ref missing, ref missing,
                            ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                            ref missing, ref missing, ref missing, ref missing, ref missing);
                    };
                    close = () =>
                    {
                        // A boxed WdSaveOptions value, so the close command never saves and
                        // unsaved typing is dropped.
                        object dontSave = Word.WdSaveOptions.wdDoNotSaveChanges;
                        word.ActiveDocument.Close(ref dontSave, ref missing, ref missing);
                    };
                    break;

                case "excel":
                    Excel.Application excel = new Excel.Application();
                    ExcelInterop excelAddIn = new ExcelInterop(excel);
                    // Echoed as output lines so a reader sees when the add-in reports a workbook
                    // becoming, or ceasing to be, active.
                    excelAddIn.WorkbookActive += (s, e) => Console.WriteLine("event: WorkbookActive");
                    excelAddIn.NoWorkbookActive += (s, e) => Console.WriteLine("event: NoWorkbookActive");
                    controller = excelAddIn.ActionController;
                    active = () => excel.ActiveWorkbook;
                    newDocument = () => excel.Workbooks.Add();
                    open = path => excel.Workbooks.Open(path, missing, false, missing, missing, missing,
                        missing, missing, missing, missing, missing, missing, missing, missing, missing);
                    close = () => excel.ActiveWorkbook.Close(false, missing, missing);
                    break;

                case "powerpoint":
                    PowerPoint.Application powerPoint = new PowerPoint.Application();
                    PowerPointInterop powerPointAddIn = new PowerPointInterop(powerPoint);
                    powerPointAddIn.PresentationActive += (s, e) => Console.WriteLine("event: PresentationActive");
                    powerPointAddIn.NoPresentationActive += (s, e) => Console.WriteLine("event: NoPresentationActive");
                    controller = powerPointAddIn.ActionController;
                    active = () => powerPoint.ActivePresentation;
                    newDocument = () => powerPoint.Presentations.Add();
                    // ReadOnly off, Untitled off, WithWindow on.
                    open = path => powerPoint.Presentations.Open(
                        path, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
                    close = () => powerPoint.ActivePresentation.Close();
                    break;

                default:
                    Console.Error.WriteLine("usage: mono Example.exe word|excel|powerpoint");
                    return 2;
            }

            // Subscribed after the add-in's own handler, so this counts the refreshes that start.
            controller.BeforeRefresh += (s, e) => pendingRefreshes++;
            controller.AfterRefresh += (s, e) => pendingRefreshes--;

            // Disposed as the loop ends, which stops its timer; until then, a modal dialog opened
            // by any command takes the next input line as its answer rather than as a command.
            using (new DialogAnswerer(AskPerson))
            {
                string line;
                // Ends on end of input or on a line that is exactly quit, and Main then returns 0.
                while ((line = Console.ReadLine()) != null && line != "quit")
                {
                    // Splits at the first space only, so the argument keeps its spaces: "type
                    // hello world" gives the command type and the argument "hello world", and a
                    // bare command gets an empty argument.
                    string[] words = line.Split(new[] { ' ' }, 2);
                    string argument = words.Length > 1 ? words[1] : "";
                    try
                    {
                        switch (words[0])
                        {
                            case "new": newDocument(); break;
                            case "open": open(argument); break;
                            // With no document open, active() is null and the call throws; the
                            // catch below reports it.
                            case "type": active().TypeText(argument); break;
                            case "save": active().Save(); break;
                            case "close": close(); break;
                            default: RunToolbar(words[0], argument); break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure, such as the error from a declined Save As, becomes one
                        // error line, and the loop still waits for refreshes and prints the state.
                        Console.WriteLine("error: " + ex.Message);
                    }

                    // A person waits for the status that a refresh brings.
                    while (pendingRefreshes > 0)
                    {
                        // Pumping messages lets continuations posted to this thread run, so
                        // AfterRefresh can lower the count; the answerer's timer also ticks here,
                        // so dialogs raised by a refresh get answered.
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                    // Printed after every line, whether the command failed or not.
                    PrintState(active());
                }
            }
            return 0;
        }

        // Each toolbar button calls one public member of the controller.
        static void RunToolbar(string command, string argument)
        {
            switch (command)
            {
                case "refresh": controller.RefreshStatusAction(); break;
                case "add": controller.AddAction(); break;
                case "checkout": controller.CheckoutAction(); break;
                case "update": controller.UpdateAction(); break;
                case "readonly": controller.CheckReadOnly(); break;
                case "open-revision": controller.OpenRevision(argument); break;
                case "checkin":
                    // A null comment skips the checkin.
                    string comment = controller.GetComment();
                    if (comment != null)
                        controller.CheckinAction(comment);
                    break;
                case "history":
                    // A null list prints nothing; otherwise each row becomes one line with its
                    // fields separated by bars.
                    IList history = controller.HistoryAction();
                    if (history != null)
                    {
                        foreach (History row in history)
                            Console.WriteLine("history: {0} | changeset {1} | {2} | {3} | {4} | {5}",
                                row.ShortSpec, row.Changeset, row.LocalTimeStamp, row.Owner, row.Comment,
                                row.FullRevisionSpec);
                    }
                    break;
                case "diff":
                case "diff-revisions":
                    // Checked first, so neither diff command reaches the controller for an
                    // application that shows no differences.
                    if (!controller.EnableDifferences)
                        Console.WriteLine("this application shows no differences");
                    else if (command == "diff")
                        controller.DiffWithCurrent(argument);
                    else
                    {
                        // Both specs begin with "rev:", and a path may hold spaces.
                        int second = argument.LastIndexOf(" rev:");
                        // For "rev:3 rev:5", second is 5, so the first spec is "rev:3" and the
                        // second is "rev:5". With no " rev:" at all, second is -1: the first spec
                        // is empty and the second is the whole argument.
                        controller.DiffRevisions(argument.Substring(0, Math.Max(second, 0)), argument.Substring(second + 1));
                    }
                    break;
                default:
                    Console.WriteLine("unknown command: " + command);
                    break;
            }
        }

        static void PrintState(StandInDocument document)
        {
            // Null when every document has been closed, or none was opened.
            if (document == null)
                Console.WriteLine("document: none");
            else
            {
                Console.WriteLine("document: " + document.Name);
                // Empty pieces are skipped, which drops the one after the final newline: "a\nb\n"
                // prints two lines.
                foreach (string line in document.Text.Split('\n'))
                {
                    if (line != "")
                        Console.WriteLine("  | " + line);
                }
            }

            // Status and enabled actions are read from the controller, not from the document.
            ActionState state = controller.ActionState;
            Console.WriteLine("status: " + controller.StatusText);
            // Names follow in a fixed order, each with a leading space; with nothing enabled, the
            // line is just "enabled:".
            Console.WriteLine("enabled:"
                + (state.AddActionEnabled ? " add" : "")
                + (state.CheckoutActionEnabled ? " checkout" : "")
                + (state.CheckinActionEnabled ? " checkin" : "")
                + (state.UpdateActionEnabled ? " update" : "")
                + (state.HistoryActionEnabled ? " history" : "")
                + (state.RefreshActionEnabled ? " refresh" : ""));
        }

        static string AskPerson(string message, string[] buttons)
        {
            // The next input line must start with one of the bracketed button texts, case ignored;
            // otherwise DialogAnswerer clicks nothing and asks again on a later tick.
            Console.WriteLine("dialog: {0} [{1}]", message, string.Join(" ", buttons));
            string answer = Console.ReadLine();
            if (answer == null)
            {
                Console.WriteLine("error: the input ended while a dialog was open");
                // No answer can arrive once input has ended, so the process exits with code 1
                // instead of leaving the dialog open; the return below is not reached in that
                // case.
                Environment.Exit(1);
            }
            return answer;
        }
    }
}
