/*
 * Shared types for the Office front end: a numeric status for a Plastic item, handler delegates
 * for checkout and after-operation events, and two provider interfaces through which a host
 * application compares revisions or opens one, each identified by a path.
 */
using System.Windows.Forms;


using Codice.CM.Common;

using Codice.Client.Commands;

namespace OfficeFrontend
{
    /// <summary>
    /// The explicit values 0 to 2 keep each status tied to a fixed integer.
    /// </summary>
    public enum PlasticItemStatusEnum
    {
        Private = 0,
        CheckedIn = 1,
        CheckedOut = 2
    }

    public delegate void CheckoutEventHandler(object sender, CheckoutEventArgs e);
    public delegate void AfterOperationEventHandler(object sender, AfterOperationEventArgs e);

    public interface IDifferencesProvider
    {
        void DiffWithCurrent(string path);

        void DiffRevisions(string path1, string path2);
    }

    public interface IOpenRevisionsProvider
    {
        void Open(string path);
    }

    public delegate void OpenRevisionHandler(string revisionSpec);
    public delegate void DiffWithCurrentHandler(string revisionSpec);
    public delegate void DiffRevisionsHandler(
        string revisionSpec1, string revisionSpec2);
}
