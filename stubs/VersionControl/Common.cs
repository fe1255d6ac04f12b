// Stand-in for the version-control client's common types: not the real client. See README.md.
using System;

namespace Codice.CM.Common
{
    /// <summary>
    /// An error of the client: KeyMessage is its key, Message the key and its values.
    /// </summary>
    public class CmException : Exception
    {
        public CmException(string key, params object[] values)
            : base(values.Length == 0 ? key : key + ": " + string.Join(", ", values))
        {
            KeyMessage = key;
        }

        public string KeyMessage { get; private set; }
    }

    /// <summary>
    /// The client keeps per-call state; the stand-in keeps none, so there is nothing to clean.
    /// </summary>
    public static class CmCallContext
    {
        public static void Clean()
        {
        }
    }

    /// <summary>
    /// A workspace: a folder whose root holds the file naming its repository folder.
    /// </summary>
    public class WorkspaceInfo
    {
    }

    public class WorkspaceRevisionInfo
    {
        public string wkPath;
        public RevisionInfo RevInfo;
    }

    /// <summary>
    /// One revision of an item, or its checked-out revision.
    /// </summary>
    public class RevisionInfo
    {
        public bool CheckedOut;
        public string BranchName;
        public int RevisionNumber;
        public long Changeset;
        public string Comment;
        public string Owner;
        public DateTime Date;

        // The item's path relative to its workspace root, as the repository knows it.
        internal string Item;
    }
}
