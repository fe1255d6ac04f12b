// Stand-in for the version-control client's command parameters and results: not the real client.
// See README.md.
using System;
using Codice.CM.Common;

namespace Codice.Client.Commands
{
    [Flags]
    public enum UpdateFlags
    {
        // Files changed since their loaded revision are left as they are and listed.
        KeepModified = 1,
        // Files changed since their loaded revision are overwritten.
        Force = 2
    }

    public class WkTriggerResult
    {
        public WorkspaceRevisionInfo[] WkRevs;
    }
}

namespace Codice.Client.Commands.CheckIn
{
    [Flags]
    public enum CheckInFlags
    {
        Recurse = 1,
        KeepItemsCheckedOut = 2
    }

    public class CheckInParams
    {
        public string[] paths;
        public string comment;
        // The stand-in dates each revision at its check-in, whatever this says.
        public DateTime time;
        public CheckInFlags flags;
    }

    public class CheckInResult
    {
        public CheckInItemResult[] Items;
    }

    /// <summary>
    /// The result for one path: its new state, or the error that kept it from being checked in.
    /// </summary>
    public class CheckInItemResult
    {
        public CmException ex;
        public WorkspaceRevisionInfo wkRevInfo;
    }
}
