/*
 * Tracks one current file and runs version-control operations on it: add, checkout, checkin,
 * update, history, and opening or comparing revisions. Each operation raises a Before event and
 * usually an After event, so a host can save, close or reopen the document around the operation.
 * After each operation the item status is refreshed, and ActionState and StatusText are recomputed
 * from it. Failures go through HandleException. It marks the connection as lost on socket or
 * INVALID_SERVER errors, disables every action except refresh, and shows a message box unless
 * messages are suppressed. Setting ItemFullPath replaces the item and starts a background refresh
 * with messages suppressed until the worker completes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.IO;
using System.ComponentModel;
using System.Net.Sockets;
using System.Windows.Forms;

using Codice.CM.Common;

/// <summary>
/// Contains code common to every action
/// It works like a state machine, where depending on the state is enabled/disabled some actions
/// At the same time if some of the actions is performed, the state is consequently modified 
/// </summary>
namespace OfficeFrontend
{
    /// <summary>
    /// Encapsulates check-out event arguments
    /// </summary>
    public class CheckoutEventArgs : EventArgs
    {
        /// <summary>
        /// Auxiliary file name handed to the item's checkout. CheckoutAction proposes one, and
        /// BeforeCheckout handlers may replace it before it is read.
        /// </summary>
        public string AuxName;
        public CheckoutEventArgs(string auxName)
        {
            AuxName = auxName;
        }
    }

    /// <summary>
    /// Encapsulates after operation event arguments
    /// </summary>
    public class AfterOperationEventArgs : EventArgs
    {
        /// <summary>
        /// Path of the item after the operation, which handlers use, for example, to reopen the
        /// file.
        /// </summary>
        public string FileFullName;
        public AfterOperationEventArgs(string fileFullName)
        {
            FileFullName = fileFullName;
        }
    }

    /// <summary>
    /// Encapsulates the state of the actions. It's a kind of state machine. 
    /// </summary>
    public class ActionState
    {
        /// <summary>
        /// Read by the host to enable its commands. Only UpdateActionState and SetErrorActionState
        /// change these flags.
        /// </summary>
        public bool AddActionEnabled;
        public bool CheckoutActionEnabled;
        public bool CheckinActionEnabled;
        public bool RefreshActionEnabled;
        public bool UpdateActionEnabled;
        public bool HistoryActionEnabled;

        /// <summary>
        /// Both state recomputations start here, so no flag from an earlier status survives into
        /// the new one.
        /// </summary>
        public void DisableAll()
        {
            this.AddActionEnabled = false;
            this.CheckoutActionEnabled = false;
            this.CheckinActionEnabled = false;
            this.RefreshActionEnabled = false;
            this.UpdateActionEnabled = false;
            this.HistoryActionEnabled = false;
        }
    }


    public class ActionController
    {
        /// <summary>
        /// Current item; null until a valid path is assigned through ItemFullPath, and every action
        /// returns early while it is null.
        /// </summary>
        PlasticItem mItem;
        ActionState mActionState = new ActionState();
        /// <summary>
        /// Static, so a lost connection seen by one controller blocks the gated actions of every
        /// controller. Only a successful RefreshStatus sets it back to true.
        /// </summary>
        static bool mIsConnected = true;

        /// <summary>
        /// Caption used by every message box shown from this class.
        /// </summary>
        public static readonly string PLASTIC_FOR_OFFICE
            = Localization.GetString("MSG_CAPTION");

        /// <summary>
        /// When false, HandleException still updates the action state but shows no message box.
        /// </summary>
        bool mbShowMessages = true;

        //check the file attribute
        ArrayList mItemsAlreadyCheckedReadOnly = new ArrayList();
        
        //BeforeAdd event by Frontend
        public event EventHandler BeforeAdd;
        //AfterAdd event
        public event AfterOperationEventHandler AfterAdd;

        //BeforeCheckout event
        public event CheckoutEventHandler BeforeCheckout;
        //AfterCheckout event
        public event AfterOperationEventHandler AfterCheckout;

        //BeforeCheckin event
        public event EventHandler BeforeCheckin;
        //AfterCheckin event
        public event AfterOperationEventHandler AfterCheckin;

        //BeforeUpdateEvent
        public event EventHandler BeforeUpdate;
        //AfterUpdateEvent
        public event AfterOperationEventHandler AfterUpdate;

        //BeforeRefreshEvent
        public event EventHandler BeforeRefresh;
        //AfterRefreshEvent
        public event AfterOperationEventHandler AfterRefresh;

        //BeforShowHistory event
        public event EventHandler BeforeShowHistory;
        //AfterShowHistoryEvent
        public event EventHandler AfterShowHistory;

        //Read only status changed by checkout when adding.
        public event AfterOperationEventHandler ChangeReadOnly;

        /// <summary>
        /// Both providers are handed to every PlasticItem created for a new path.
        /// </summary>
        IOpenRevisionsProvider mOpenProvider;
        IDifferencesProvider mDiffProvider;

        /// <summary>
        /// Set per status by UpdateActionState, or to the no-connection text on connection
        /// failures; any other error leaves the previous text in place.
        /// </summary>
        string mStatusText;

        public ActionController(
            IOpenRevisionsProvider openProvider,
            IDifferencesProvider diffProvider)
        {
            mOpenProvider = openProvider;
            mDiffProvider = diffProvider;
        }

        /// <summary>
        /// True only when a differences provider was supplied to the constructor.
        /// </summary>
        public bool EnableDifferences
        {
            get
            {
                return (mDiffProvider != null);
            }
        }

        public ActionState ActionState
        {
            get
            {
                return mActionState;
            }
        }

        /// <summary>
        /// Update status. It should be a read-only value.
        /// </summary>
        public string StatusText
        {
            get
            {
                return mStatusText;
            }
        }

        public string ItemFullPath
        {
            get
            {
                if (mItem == null)
                    return "";

                return mItem.ItemPath;
            }

            // Null, empty, invalid or unchanged paths are ignored. Repeated assignments of the
            // same path therefore do not start another background refresh.
            set
            {
                if (value == null || value == "" || !IsValidFileName(value))
                    return;

                if (mItem != null && mItem.ItemPath.Equals(value))
                    return;

                // mItem must be replaced before the refresh starts. BeforeRefresh handlers that
                // assign the same path again then stop at the equality check instead of recursing.
                mItem = new PlasticItem(value, mDiffProvider, mOpenProvider);
                try
                {
                    // Errors from this automatic refresh are not shown in a message box. Messages
                    // are re-enabled when the worker completes, or below when it does not start.
                    DisableMessages();

                    BgRefreshStatusAction();
                }
                catch (System.Exception ex)
                {
                    // This runs while messages are still disabled, so the error only shows in the
                    // action state. The worker never started, so its completion cannot re-enable
                    // messages.
                    HandleException(ex);
                    EnableMessages();
                }
            }
        }

        void EnableMessages()
        {
            mbShowMessages = true;
        }

        void DisableMessages()
        {
            mbShowMessages = false;
        }


        /// <summary>
        /// Raises ChangeReadOnly only if the user answers Yes. That happens only for an existing,
        /// read-only file that is in the workspace and has not been asked about before.
        /// IsAlreadyCheckedReadOnly is tested last because it records the path; testing it earlier
        /// would mark paths that never qualified. The question is asked at most once per path for
        /// the controller's lifetime.
        /// </summary>
        public void CheckReadOnly()
        {
            if (mItem == null)
                return;

            if (!File.Exists(mItem.ItemPath))
                return;

            if (!IsReadOnly(mItem.ItemPath))
                return;

            if (!IsInWorkspace(mItem))
                return;

            if (IsAlreadyCheckedReadOnly(mItem))
                return;

            if (YesNoQuestion(Localization.GetString("CHANGE_READONLY")))
                if (ChangeReadOnly != null)
                    ChangeReadOnly(this, new AfterOperationEventArgs(mItem.ItemPath));

        }


        /// <summary>
        /// First call for a path records it and returns false; every later call for that path
        /// returns true.
        /// </summary>
        bool IsAlreadyCheckedReadOnly(PlasticItem item)
        {
            if (mItemsAlreadyCheckedReadOnly.Contains(item.ItemPath))
                return true;

            mItemsAlreadyCheckedReadOnly.Add(item.ItemPath);

            return false;
        }

        bool IsInWorkspace(PlasticItem item)
        {
            return item.IsInWorkspace;
        }

        /// <summary>
        /// A missing file counts as not read-only.
        /// </summary>
        bool IsReadOnly(string itemFullPath)
        {
            if (File.Exists(itemFullPath))
                return (File.GetAttributes(itemFullPath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;

            return false;
        }


        /// <summary>
        /// Replaces the whole attribute set with Normal, so attributes other than ReadOnly are
        /// cleared too. Any failure is rethrown as a CmException carrying the path.
        /// </summary>
        public static void SetNonReadOnlyAttributes(string itemFullPath)
        {
            try
            {
                File.SetAttributes(itemFullPath, FileAttributes.Normal);
            }
            catch (System.Exception ex)
            {
                throw new CmException(
                    "ERROR_SETTING_ITEM_ATTRIBUTES",
                    itemFullPath,
                    Localization.GetCorrectExceptionMessage(ex.Message));
            }
        }

        /// <summary>
        /// A name without any slash or backslash is accepted as is, e.g. "Book1". A name containing
        /// one must exist: "C:\docs\a.xlsx" is rejected while that file is absent.
        /// </summary>
        bool IsValidFileName(string fileName)
        {
            if ((fileName.IndexOf("/") < 0) && (fileName.IndexOf("\\") < 0))
                return true;

            if (File.Exists(fileName))
                return true;

            return false;
        }

        /// <summary>
        /// Order: connection flag first, because SetErrorActionState checks the same condition to
        /// pick the status text, then the action state, then the optional message.
        /// </summary>
        void HandleException(Exception ex)
        {
            if (IsConnectionFailure(ex))
                mIsConnected = false;

            SetErrorActionState(ex);

            if (mbShowMessages)
                MessageBox.Show(
                    String.Format(
                    Localization.GetString("ERROR_FORMAT"), 
                    ex.Message),
                    PLASTIC_FOR_OFFICE,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
        }

        /// <summary>
        /// Connection failures are socket errors or a CmException keyed INVALID_SERVER; any other
        /// exception leaves mIsConnected unchanged.
        /// </summary>
        bool IsConnectionFailure(Exception ex)
        {
            if (ex is SocketException)
                return true;

            if (ex is CmException)
            {
                CmException cmEx = (CmException)ex;

                if (cmEx.KeyMessage == "INVALID_SERVER")
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the user picks Yes.
        /// </summary>
        public static bool YesNoQuestion(string message)
        {
            DialogResult result = MessageBox.Show(
                        message,
                        PLASTIC_FOR_OFFICE,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question);

            return (result == DialogResult.Yes);
        }

        internal static void ShowMessage(string message)
        {
            MessageBox.Show(message, PLASTIC_FOR_OFFICE, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }


        /// <summary>
        /// Read-only files are rejected with an information message. An exception from BeforeAdd
        /// reaches the outer catch, so the add and AfterAdd are skipped. Inside, a SAVE_BEFORE_ADD
        /// error is rethrown to the outer catch and also skips AfterAdd. Any other add failure is
        /// handled inside, and AfterAdd still fires.
        /// </summary>
        public void AddAction()
        {
            try
            {
                if (mItem == null)
                    return;

                if (!mIsConnected)
                    return;

                if (IsReadOnly(mItem.ItemPath))
                {
                    ShowMessage(Localization.GetString("FILE_IS_READONLY"));

                    return;
                }

                if (BeforeAdd != null)
                    BeforeAdd(this, EventArgs.Empty);

                try
                {

                    // Re-enables messages that a pending background refresh may have switched off,
                    // so add errors are shown.
                    EnableMessages();

                    mItem.Add("");

                    RefreshStatus();
                }
                catch (CmException ex)
                {
                    if (ex.KeyMessage.Equals("SAVE_BEFORE_ADD"))
                        throw;
                    else
                        HandleException(ex);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }


                if (AfterAdd != null)
                    AfterAdd(this, new AfterOperationEventArgs(mItem.ItemPath));
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }


        /// <summary>
        /// Returns null when the dialog is cancelled. Otherwise it returns the entered comment,
        /// which is empty if the text was never edited. The form is disposed on return.
        /// </summary>
        public string GetComment()
        {
            using (CommentsForm comments = new CommentsForm())
            {
                DialogResult result = comments.ShowDialog();

                if (result == DialogResult.Cancel)
                    return null;

                return comments.Comment;
            }
        }
        

        /// <summary>
        /// Returns true only when checkout and refresh succeed and AfterCheckout has run without
        /// throwing. Early exits and any exception return false.
        /// </summary>
        public bool CheckoutAction()
        {
            try
            {
                if (mItem == null)
                    return false;

                if (!mIsConnected)
                    return false;

                if (IsReadOnly(mItem.ItemPath))
                {
                    ShowMessage(Localization.GetString("FILE_IS_READONLY"));

                    return false;
                }
                // Proposed auxiliary name in the item's folder: the current tick count, a dot,
                // then the file name. For C:\docs\a.xlsx this gives C:\docs\<ticks>.a.xlsx.
                CheckoutEventArgs e = new CheckoutEventArgs(
                   Path.Combine(
                       Path.GetDirectoryName(mItem.ItemPath),
                        DateTime.Now.Ticks.ToString() + "." + Path.GetFileName(mItem.ItemPath)));
                   
                 // The handler runs before e.AuxName is read, so a replacement name is honoured.
                 if (BeforeCheckout != null)
                    BeforeCheckout(this, e);


                mItem.Checkout(e.AuxName);
                RefreshStatus();

                if (AfterCheckout != null)
                    AfterCheckout(this, new AfterOperationEventArgs(mItem.ItemPath));

                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
            
        }

        /// <summary>
        /// The comment is passed through unchanged. A failing checkin skips both the refresh and
        /// AfterCheckin.
        /// </summary>
        public void CheckinAction(string comment)
        {
            try
            {
                if (mItem == null)
                    return;

                if (!mIsConnected)
                    return;

                if (IsReadOnly(mItem.ItemPath))
                {
                    ShowMessage(Localization.GetString("FILE_IS_READONLY"));

                    return;
                }

                if (BeforeCheckin != null)
                    BeforeCheckin(this, EventArgs.Empty);

                mItem.Checkin(comment);

                RefreshStatus();

                if (AfterCheckin != null)
                    AfterCheckin(this, new AfterOperationEventArgs(mItem.ItemPath));
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Refresh the status and then fire the event
        /// </summary>
        public void RefreshStatusAction()
        {
            try
            {
                BgRefreshStatusAction();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// BeforeRefresh runs synchronously on the caller's thread. The status refresh runs on a
        /// new BackgroundWorker, whose completion handler runs on the starting thread when that
        /// thread has a synchronization context, as a Windows Forms UI thread does. Each call
        /// creates its own worker and does not wait for earlier ones.
        /// </summary>
        private void BgRefreshStatusAction()
        {
            if (BeforeRefresh != null)
                BeforeRefresh(this, EventArgs.Empty);

            BackgroundWorker refreshWorker = new BackgroundWorker();

            refreshWorker.DoWork += new DoWorkEventHandler(this.refreshWorker_DoWork);
            refreshWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.refreshWorker_RunWorkerCompleted);

            refreshWorker.RunWorkerAsync();
        }

        /// <summary>
        /// RefreshStatus runs off the calling thread here and also rewrites the action state and
        /// status text. Any exception it throws arrives at the completion handler as e.Error.
        /// </summary>
        private void refreshWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            RefreshStatus();
        }

        /// <summary>
        /// A worker error is handled before messages are re-enabled, so errors from refreshes
        /// started by ItemFullPath are not shown. AfterRefresh fires even after an error, and the
        /// finally block re-enables messages in every case.
        /// </summary>
        private void refreshWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error!=null)
                HandleException(e.Error);
            try
            {
                if (AfterRefresh != null)
                    AfterRefresh(this, new AfterOperationEventArgs(mItem.ItemPath));
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                EnableMessages();
            }
        }

        /// <summary>
        /// Update(false) is tried first. When it returns false, the user is asked; on Yes,
        /// Update(true) runs, the file's attributes are reset to Normal and the status is
        /// refreshed. A true result leaves the status unrefreshed. AfterUpdate fires after inner
        /// failures or a No answer too, so a host that closed the file in BeforeUpdate can reopen
        /// it. An exception from BeforeUpdate skips both.
        /// </summary>
        public void UpdateAction()
        {
            try
            {
                if (mItem == null)
                    return;

                if (!mIsConnected)
                    return;

                if (BeforeUpdate != null)
                    BeforeUpdate(this, EventArgs.Empty);

                try
                {
                    if (!mItem.Update(false))
                    {
                        if (YesNoQuestion(Localization.GetString("UPDATE_CHANGED")))
                        {
                            mItem.Update(true);
                            SetNonReadOnlyAttributes(mItem.ItemPath);
                            RefreshStatus();

                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }

                if (AfterUpdate != null)
                    AfterUpdate(this, new AfterOperationEventArgs(mItem.ItemPath));
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Returns null when there is no item, the connection is lost, or History throws.
        /// AfterShowHistory still fires after a History failure.
        /// </summary>
        public IList HistoryAction()
        {
            IList revisions = null;

            try
            {
                if (mItem == null)
                    return revisions;

                if (!mIsConnected)
                    return revisions;

                if (BeforeShowHistory != null)
                    BeforeShowHistory(this, EventArgs.Empty);

                try
                {
                    revisions = mItem.History();
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }

                if (AfterShowHistory != null)
                    AfterShowHistory(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return revisions;
        }

        /// <summary>
        /// Same gates as the other actions. Opening is left to the item and its revisions provider,
        /// and errors go to HandleException.
        /// </summary>
        public void OpenRevision(string revisionSpec)
        {
            try
            {
                if (mItem == null)
                    return;

                if (!mIsConnected)
                    return;

                mItem.OpenRevision(revisionSpec);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Compares the given revision with the current file through the item, with the usual gates
        /// and error handling.
        /// </summary>
        public void DiffWithCurrent(string revisionSpec)
        {
            try
            {
                if (mItem == null)
                    return;

                if (!mIsConnected)
                    return;

                mItem.DiffWithCurrent(revisionSpec);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Compares two revisions through the item, with the usual gates and error handling.
        /// </summary>
        public void DiffRevisions(
            string revisionSpec1, 
            string revisionSpec2)
        {
            try
            {
                if (mItem == null)
                    return;

                if (!mIsConnected)
                    return;

                mItem.DiffRevisions(revisionSpec1, revisionSpec2);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Refresh the status and the action-state
        /// </summary>
        void RefreshStatus()
        {
            // The finally block recomputes the action state even when the item refresh throws. The
            // exception still propagates, and a caller's HandleException then overrides that
            // state. The connection is marked as restored only after a successful refresh.
            try
            {
                if (mItem == null)
                    return;

                mItem.RefreshStatus();

                mIsConnected = true;
            }
            finally
            {
                UpdateActionState();
            }
        }

        /// <summary>
        /// Every action is disabled except refresh, so the user can always retry.
        /// </summary>
        void SetErrorActionState(Exception ex)
        {
            mActionState.DisableAll();

            if (IsConnectionFailure(ex))
                mStatusText = Localization.GetString("STATUS_NO_CONNECTION");

            mActionState.RefreshActionEnabled = true; //always refreshable
        }

        /// <summary>
        /// Update the behavior depending on the status
        /// </summary>
        void UpdateActionState()
        {
            // A null item leaves all actions disabled and the status text unchanged.
            mActionState.DisableAll();

            if (mItem == null)
                return;

            // Any status not listed below keeps every action disabled, refresh included, and keeps
            // the previous status text.
            switch (mItem.Status)
            {
                //Private
                case PlasticItemStatusEnum.Private:
                    mStatusText = Localization.GetString("STATUS_PRIVATE");

                    mActionState.AddActionEnabled = true;
                    mActionState.RefreshActionEnabled = true;

                    break;

                //CheckedIn
                case PlasticItemStatusEnum.CheckedIn:
                    mStatusText = Localization.GetString("STATUS_CI");

                    // Update is offered only for checked-in items; a checked-out item offers
                    // checkin instead.
                    mActionState.CheckoutActionEnabled = true;
                    mActionState.UpdateActionEnabled = true;
                    mActionState.RefreshActionEnabled = true;
                    mActionState.HistoryActionEnabled = true;

                    break;

                //CheckedOut
                case PlasticItemStatusEnum.CheckedOut:
                    mStatusText = Localization.GetString("STATUS_CO");

                    mActionState.CheckinActionEnabled = true;
                    mActionState.RefreshActionEnabled = true;
                    mActionState.HistoryActionEnabled = true;

                    break;
            }

        }
    }
}
