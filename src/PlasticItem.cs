using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.BaseCommands;

namespace OfficeFrontend
{
    /// <summary>
    /// General representation of any item in which we can apply a command.
    /// </summary>
    public partial class PlasticItem
    {
        public PlasticItem(
            string itemPath,
            IDifferencesProvider diffProvider,
            IOpenRevisionsProvider openRevsProvider
        )
        {
            GetBaseCommands();

            m_ItemPath = itemPath;

                mDiffProvider = diffProvider;
                mOpenRevsProvider = openRevsProvider;
        }

        /// <summary>
        /// Computes the status (checked_in/checked_out) of the item.
        /// </summary>
        public void RefreshStatus()
        {
            // Every public operation follows the same shape: bail out on an empty path, then
            // release the call context in finally, even when the body returns early or throws.
            try
            {
                if (!PreCheck())
                    return;

                IBaseCommands plastic = this.GetBaseCommands();

                // Fetch the workspace info
                WorkspaceInfo wkInfo = plastic.GetWorkspaceFromPath(m_ItemPath);

                // A null m_WkRevInfo afterwards makes Status report Private, so this refresh is
                // what moves an item between Private, CheckedIn and CheckedOut.
                this.m_bIsInWorkspace = (wkInfo != null);

                // Fetch workspace revision info

                m_WkRevInfo = plastic.GetWorkspaceRevisionInfoFromPath(m_ItemPath);
            }
            finally
            {
                CmCallContext.Clean();
            }
        }

        /// <summary>
        /// Adds the item to source control.
        /// </summary>
        public void Add(string comment)
        {
            try
            {

                if (!PreCheck())
                    return;

                // if the file doesn't exist, we don't know what to add yet.
                //

                if (!File.Exists(m_ItemPath))
                    throw new CmException("SAVE_BEFORE_ADD");

                // check that the item associated to the file is valid
                //

                if (!this.Initialized())
                    return;

                IBaseCommands plastic = this.GetBaseCommands();

                // prepare both the list of checked out files and the arguments for add

                ArrayList checkedoutElements = new ArrayList();

                // Add runs before the checkin because the checkin only gets the paths
                // PerformItemAdd put in checkedoutElements. KeepItemsCheckedOut leaves the new
                // item checked out after its first revision.
                this.PerformItemAdd(m_ItemPath, comment, checkedoutElements, plastic);

                this.PerformItemCheckin(comment, checkedoutElements, plastic);
            }
            finally
            {
                CmCallContext.Clean();
            }
        }

        private void PerformItemAdd(
            string itemPath,
            string comment,
            ArrayList checkedoutElements,
            IBaseCommands plastic)
        {
            // The add leaves the new item checked out: those paths are the ones to check in.
            checkedoutElements.AddRange(plastic.Add(new string[1] { itemPath }));
        }

        private void PerformItemCheckin(
            string comment,
            ArrayList checkedoutElements,
            IBaseCommands plastic)
        {
            string[] paths = (string[])checkedoutElements.ToArray(typeof(string));

            // Checkin the changes
            CheckInParams checkinParams = new CheckInParams();
            checkinParams.paths = paths;
            checkinParams.comment = comment;
            checkinParams.time = DateTime.MinValue;
            checkinParams.flags = CheckInFlags.Recurse | CheckInFlags.KeepItemsCheckedOut;

            CheckInResult checkinResult = plastic.CheckIn(
                checkinParams, null, null);

            if (checkinResult != null)
            {
                // Null entries are skipped. The first entry carrying an exception stops the loop,
                // so later entries do not update m_WkRevInfo.
                foreach (CheckInItemResult item in checkinResult.Items)
                {
                    if (item == null)
                        continue;

                    // If the plugin generated a Cm exception, rethrow it.
                    //

                    if (item.ex != null)
                        throw item.ex;

                    // update the status of m_ItemPath
                    if (item.wkRevInfo != null)
                    {
                        // Paths are compared case-insensitively, so a result whose path differs
                        // only in letter case still updates this item's status.
                        if (item.wkRevInfo.wkPath != null)
                            if (String.Compare(m_ItemPath, item.wkRevInfo.wkPath, true) == 0)
                                m_WkRevInfo = item.wkRevInfo;
                    }
                }
            }
        }

        /// <summary>
        /// Checks out the associated item
        /// </summary>
        public void Checkout(string tempCoFile)
        {
            try
            {
                if (!PreCheck())
                    return;

                if (m_WkRevInfo != null)
                {
                    // When the cached state already says checked out, refresh first. Return only
                    // if the server still agrees; a stale cache falls through to a real checkout.
                    if (m_WkRevInfo.RevInfo.CheckedOut)
                    {
                        // Checkout has been performed by another client
                        RefreshStatus();

                        if (m_WkRevInfo != null)
                        {
                            if (m_WkRevInfo.RevInfo.CheckedOut)
                                return;
                        }
                    }
                }

                // This runs before the checkout call, so a waiting temporary copy replaces the
                // working file before it is checked out. With no temporary file, nothing changes.
                TempCoFileToOriginalFile(m_ItemPath, tempCoFile);

                if (!this.Initialized())
                    return;

                IBaseCommands plastic = this.GetBaseCommands();

                // Checkout the item
                WkTriggerResult checkoutResult = plastic.CheckOut(
                    new String[1] { m_ItemPath }, "", false, false);

                if (checkoutResult != null)
                {
                    if (checkoutResult.WkRevs != null)
                    {
                        // Only a result with exactly one revision updates the status. Any other
                        // shape leaves the previous m_WkRevInfo in place.
                        if (checkoutResult.WkRevs.Length == 1)
                        {
                            m_WkRevInfo = checkoutResult.WkRevs[0];
                        }
                    }
                }
            }
            finally
            {
                CmCallContext.Clean();
            }
        }

        void TempCoFileToOriginalFile(string fileName, string tempCoFile)
        {
            // The target is deleted first so the move does not fail on an existing file.
            if (File.Exists(tempCoFile))
            {
                BaseServices.DeleteFile(fileName);
                File.Move(tempCoFile, fileName);
            }
        }

        /// <summary>
        /// Checks in the item
        /// </summary>
        /// <param name="comment">Comment for the check in operation</param>
        public void Checkin(string comment)
        {
            try
            {
                if (!PreCheck())
                    return;

                if (!this.Initialized())
                    return;

                IBaseCommands plastic = this.GetBaseCommands();

                // Checkin the changes
                CheckInParams checkinParams = new CheckInParams();
                checkinParams.paths = new string[1] { m_ItemPath };
                checkinParams.comment = comment;
                checkinParams.time = DateTime.MinValue;
                checkinParams.flags = CheckInFlags.Recurse;

                CheckInResult checkinResult = plastic.CheckIn(
                    checkinParams, "", "");

                // If there is no error, update the status of the item
                if ((checkinResult != null) &&
                    (checkinResult.Items.Length == 1) &&
                    (checkinResult.Items[0] != null))
                {
                    // The caller already checked Items[0] for null, so this guard never triggers
                    // here.
                    CheckInItemResult item = checkinResult.Items[0];

                    if (item == null)
                        return;

                    // If the plugin generated a Cm exception, rethrow it.
                    //

                    if (item.ex != null)
                        throw item.ex;
                    m_WkRevInfo = item.wkRevInfo;
                }
            }
            finally
            {
                CmCallContext.Clean();
            }
        }

        /// <summary>
        /// Updates the item to the last checked in revision
        /// </summary>
        public bool Update(bool forced)
        {
            try
            {
                // A missing path or a path outside a workspace counts as success (true). Otherwise
                // true means the update returned an empty list, and a null result means false.
                if (!PreCheck())
                    return true;

                if (!this.Initialized())
                    return true;

                IBaseCommands plastic = this.GetBaseCommands();

                // Set update flags depending on the input
                UpdateFlags updateFlags = UpdateFlags.KeepModified;

                // KeepModified is always set; Force is only added on request.
                if (forced)
                    updateFlags |= UpdateFlags.Force;

                IList updateResult = plastic.Update(
                    m_ItemPath, updateFlags);

                if (updateResult != null)
                    return (updateResult.Count == 0);

                return false;
            }
            finally
            {
                CmCallContext.Clean();
            }
        }

        /// <summary>
        /// The revisions of the item, oldest first, and its checked-out revision when it has one.
        /// </summary>
        public IList History()
        {
            try
            {
                if (!PreCheck())
                    return null;

                if (!this.Initialized())
                    return null;

                IBaseCommands plastic = this.GetBaseCommands();

                ArrayList history = new ArrayList();

                foreach (RevisionInfo revision in plastic.GetHistory(m_ItemPath))
                {
                    // The checked-out revision has no number and no changeset yet: History shows
                    // CO and an empty changeset.
                    history.Add(new History(
                        m_ItemPath,
                        revision.BranchName,
                        revision.CheckedOut ? -1 : revision.Changeset,
                        revision.CheckedOut ? -1 : revision.RevisionNumber,
                        string.Empty,
                        revision.Comment,
                        revision.Owner,
                        revision.Date));
                }

                history.Sort(new HistoryDateComparer());

                return history;
            }
            finally
            {
                CmCallContext.Clean();
            }
        }

        public void OpenRevision(string revisionSpec)
        {
            try
            {
                if (mOpenRevsProvider != null)
                {
                    string path = SaveRevisionToTmpFile(revisionSpec);

                    mOpenRevsProvider.Open(path);
                }
            }
            finally
            {
                CmCallContext.Clean();
            }
        }

        public void DiffWithCurrent(string revisionSpec)
        {
            try
            {
                if (mDiffProvider != null)
                {
                    string path = SaveRevisionToTmpFile(revisionSpec);

                    mDiffProvider.DiffWithCurrent(path);
                }
            }
            finally
            {
                CmCallContext.Clean();
            }
        }

        public void DiffRevisions(string revisionSpec1, string revisionSpec2)
        {
            try
            {
                if (mDiffProvider != null)
                {
                    // Both revisions are written to temporary files before the diff starts. A
                    // failure on the second one leaves the first file behind.
                    string path1 = SaveRevisionToTmpFile(revisionSpec1);
                    string path2 = SaveRevisionToTmpFile(revisionSpec2);

                    mDiffProvider.DiffRevisions(path1, path2);
                }
            }
            finally
            {
                CmCallContext.Clean();
            }
        }

        string SaveRevisionToTmpFile(string revisionSpec)
        {
            // A spec ending in "#CO" names the checked-out revision, and History.ShortSpec
            // produces it for negative revision numbers. The working file is used directly instead
            // of fetching a copy.
            if (revisionSpec.EndsWith("#CO"))
                return m_ItemPath;

            IBaseCommands cmd = GetBaseCommands();

            string tmpPath = GetTmpPathBasedOnRevisionSpec(revisionSpec);

            cmd.GetRevisionDataToFile(revisionSpec, tmpPath);

            return tmpPath;
        }

        string GetTmpPathBasedOnRevisionSpec(string revisionSpec)
        {
            string tmpFolder = Path.GetTempPath();
            // The spec must contain '#'; otherwise IndexOf gives -1 and Substring throws. Example:
            // "rev:c:\docs\a.pptx#br:/main#3" gives item "rev:c:\docs\a.pptx", spec "#br:/main#3",
            // file "a.pptx" and ext ".pptx". The temporary name becomes "a.pptx#br-main#3.pptx".
            string item = revisionSpec.Substring(0, revisionSpec.IndexOf("#"));
            string spec = revisionSpec.Substring(revisionSpec.IndexOf("#"));

            string file = Path.GetFileName(item);
            string ext = Path.GetExtension(item);

            // '/' and ':' are removed because branch specs contain them and they cannot appear in
            // a file name. The extension is appended again so the application still recognizes the
            // file type.
            string tmpFile = (file + spec + ext).Replace("/", "-").Replace(":", string.Empty);

            string tmpPath = Path.Combine(tmpFolder, tmpFile);
            // A leftover copy from an earlier request is removed so fresh data is written. If it
            // is locked, for example still open, a unique temporary name is used instead.
            if (File.Exists(tmpPath))
            {
                try
                {
                    File.Delete(tmpPath);
                }
                catch (System.Exception)
                {
                    // if file cannot be deleted, get a unique name
                    return Path.GetTempFileName();
                }
            }

            return tmpPath;
        }

        // Gets the current IBaseCommands object, which contains high-level commands to
        // interact with the system.
        //

        IBaseCommands GetBaseCommands()
        {
            // A new instance is created on every call; nothing is cached between operations.
            return new BaseCommandsImpl(true);
        }

        /// <summary>
        /// Current Path of the item.
        /// </summary>
        public string ItemPath
        {
            get { return m_ItemPath; }
        }

        /// <summary>
        /// True if the item is part of a Plastic workspace
        /// </summary>
        public bool IsInWorkspace
        {
            get { return m_bIsInWorkspace; }
        }

        public PlasticItemStatusEnum Status
        {
            get
            {
                if (m_WkRevInfo == null)
                    return PlasticItemStatusEnum.Private;

                if (m_WkRevInfo.RevInfo.CheckedOut)
                    return PlasticItemStatusEnum.CheckedOut;

                return PlasticItemStatusEnum.CheckedIn;
            }
        }

        /// <summary>
        /// Only success is cached. A path outside a workspace shows a message and is checked again
        /// on the next call.
        /// </summary>
        private bool Initialized()
        {
            if (this.m_bIsInitialized)
                return true;

            IBaseCommands plastic = this.GetBaseCommands();

            WorkspaceInfo workspaceInfo = null;

            try
            {
                workspaceInfo = plastic.GetWorkspaceFromPath(m_ItemPath);
            }
            finally
            {
                CmCallContext.Clean();
            }

            if (workspaceInfo == null)
            {
                string strMsg = string.Format(Localization.GetString("OFFICE_NOT_WK"), m_ItemPath);
                ActionController.ShowMessage(strMsg);
                return false;
            }

            m_bIsInitialized = true;
            return true;
        }

        /// <summary>
        /// Common preconditions to any method, ensures m_ItemPath is valid.
        /// </summary>
        private bool PreCheck()
        {
            // Both null and "" count as no item.
            return (m_ItemPath != null) && (m_ItemPath != "");
        }

        // Plastic Item related
        private string m_ItemPath;
        private WorkspaceRevisionInfo m_WkRevInfo;
        private bool m_bIsInitialized = false;

        // Diff and Opening revisions
        private IDifferencesProvider mDiffProvider;
        private IOpenRevisionsProvider mOpenRevsProvider;

        //EL item está en workspace controlado?
        private bool m_bIsInWorkspace = false;
    }
}
