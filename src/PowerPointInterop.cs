/*
 * Connects a PowerPoint application to an ActionController. PowerPoint window and presentation
 * events keep the controller's item path pointed at the active presentation, and the controller's
 * events make PowerPoint save, close and reopen that presentation around source-control
 * operations. Check-in, check-out and add write pending edits first. An update closes the file
 * before the operation and reopens it afterwards from the path in the event arguments. A read-only
 * change closes the file, clears its read-only attributes and reopens it writable. The mbOnClose
 * flag, shared by ClosePresentation and OnChange, stops a closing presentation from triggering a
 * path refresh.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Office = Microsoft.Office.Core;
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.BaseCommands;

namespace OfficeFrontend
{
    /// <summary>
    /// This class represent the Power Point application running into Plastic
    /// </summary>
    public class PowerPointInterop : IOpenRevisionsProvider
    {
        public PowerPointInterop(PowerPoint.Application application)
        {
            mApplication = application;

            // Presentations of old revisions are opened, but no differences are shown.
            mController = new ActionController(this, null);
            // Check-in and check-out share one handler because both only need the item path set
            // and unsaved edits written to disk.
            mController.BeforeCheckin += Controller_GenericBeforeAction;
            mController.BeforeCheckout += Controller_GenericBeforeAction;
            mController.BeforeAdd += Controller_BeforeAdd;
            mController.BeforeRefresh += Controller_BeforeRefresh;
            mController.BeforeUpdate += Controller_BeforeUpdate;
            mController.AfterUpdate += Controller_AfterUpdate;
            mController.ChangeReadOnly += mController_ChangeReadOnly;

            // Selection changes, new presentations and opened presentations all lead to OnChange,
            // which re-reads the active presentation's path.
            mApplication.WindowSelectionChange += Application_WindowSelectionChange;
            mApplication.AfterNewPresentation += Application_AfterNewPresentation;
            mApplication.PresentationOpen += Application_PresentationOpen;
            mApplication.WindowActivate += mApplication_WindowActivate;
            mApplication.WindowDeactivate += mApplication_WindowDeactivate;
        }

        public ActionController ActionController
        {
            get { return mController; }
        }

        /// <summary>
        /// The null check skips raising the event when nothing subscribes; activation below works
        /// the same way.
        /// </summary>
        private void mApplication_WindowDeactivate(
            PowerPoint.Presentation Pres, PowerPoint.DocumentWindow Wn)
        {
            if (NoPresentationActive != null)
                NoPresentationActive(this, System.EventArgs.Empty);
        }

        private void mApplication_WindowActivate(
            PowerPoint.Presentation Pres, PowerPoint.DocumentWindow Wn)
        {
            if (PresentationActive != null)
                PresentationActive(this, System.EventArgs.Empty);
        }

        // Application events
        //

        void Application_WindowSelectionChange(PowerPoint.Selection Sel)
        {
            OnChange();
        }

        void Application_AfterNewPresentation(PowerPoint.Presentation Pres)
        {
            OnChange();
        }
        void Application_PresentationOpen(PowerPoint.Presentation Pres)
        {
            OnChange();
        }

        /// <summary>
        /// OnChange event. Will be fired by most of PowerPoint's event handlers.
        /// </summary>
        void OnChange()
        {
            // This flag is set only while ClosePresentation runs, so events raised by the closing
            // presentation leave the path alone.
            if (mbOnClose)
                return;

            // ActivePresentation is read only when at least one presentation is open.
            if (mApplication.Presentations.Count > 0)
                UpdateItemName(mApplication.ActivePresentation);            
        }

        void Controller_BeforeRefresh(object sender, EventArgs e)
        {
            UpdateItemName(mApplication.ActivePresentation);
        }

        void Controller_BeforeAdd(object sender, EventArgs e)
        {
            PowerPoint.Presentation pre = mApplication.ActivePresentation;

            // Propose default name and directory if the presentation is saved
            // for the first time.
            //

            if (pre.Path == string.Empty)
            {
                MessageBox.Show(Localization.GetString("SAVE_FOR_ADD"), "Plastic SCM", MessageBoxButtons.OK, MessageBoxIcon.Information);

                // The Save As dialog starts in the user's documents folder with the presentation's
                // current name.
                Office.FileDialog saveDialog = mApplication.get_FileDialog(Office.MsoFileDialogType.msoFileDialogSaveAs);

                saveDialog.InitialFileName = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    pre.Name);

                // A result of 0 counts as a cancel and aborts the add by throwing before anything
                // is saved.
                int result = saveDialog.Show();

                // if the user cancelled the save operation, cancel the add
                if (result == 0)
                    throw new CmException("OPERATION_CANCELED");

                // save the presentation and set the filename, for cleanliness
                saveDialog.Execute();
            }

            // This runs after the dialog so the path reflects where the file was just saved. Any
            // remaining unsaved change is then written so that the added file holds the current
            // content.
            this.UpdateItemName(pre);

            if (pre.Saved == Office.MsoTriState.msoFalse)
                pre.Save();
        }

        void Controller_GenericBeforeAction(object sender, EventArgs e)
        {
            PowerPoint.Presentation pre = mApplication.ActivePresentation;

            this.UpdateItemName(pre);

            if (pre.Saved == Office.MsoTriState.msoFalse)
                pre.Save();
        }

        void mController_ChangeReadOnly(
            object sender, AfterOperationEventArgs e)
        {
            try
            {
                PowerPoint.Presentation pre = mApplication.ActivePresentation;

                // The path is set while the presentation is still open, before ClosePresentation
                // closes it.
                this.UpdateItemName(pre);

                // The documents needs to be closed and reopened to change its ro state.
                //

                this.ClosePresentation(pre);

                try
                {
                    // A failure to clear the attributes is only reported, and the presentation is
                    // still reopened. It reopens from the path carried by the event, not from pre,
                    // which is closed by now.
                    ActionController.SetNonReadOnlyAttributes(e.FileFullName);
                }
                catch (System.Exception x)
                {
                    ActionController.ShowMessage(x.Message);
                }

                this.OpenPresentation(e.FileFullName, false);
            }
            catch (System.Exception x)
            {
                ActionController.ShowMessage(x.Message);
            }
        }

        void Controller_BeforeUpdate(object sender, EventArgs e)
        {
            PowerPoint.Presentation pre = mApplication.ActivePresentation;

            this.UpdateItemName(pre);

            // The documents needs to be closed and reopened to launch the update process
            //

            this.ClosePresentation(pre);
        }

        void Controller_AfterUpdate(object sender, AfterOperationEventArgs e)
        {
            this.OpenPresentation(e.FileFullName, false);
        }

        public void UpdateItemName(PowerPoint.Presentation pre)
        {
            mController.ItemFullPath = this.GetPresentationFullPath(pre);
        }

        /// <summary>
        /// For a presentation that has never been saved, Path is empty and the result is just its
        /// name.
        /// </summary>
        string GetPresentationFullPath(PowerPoint.Presentation pre)
        {
            return Path.Combine(pre.Path, pre.Name);
        }

        // Native presentation methods
        //

        void ClosePresentation(PowerPoint.Presentation pre)
        {
            if (pre.Saved == Office.MsoTriState.msoFalse)
            {
                // For a read-only presentation with unsaved edits the user must confirm; answering
                // no throws a CmException and leaves it open. A writable presentation is saved
                // instead.
                if (pre.ReadOnly == Office.MsoTriState.msoTrue)
                {
                    if (!ActionController.YesNoQuestion(Localization.GetString("READONLY_CHANGED")))
                        throw new CmException("OPERATION_CANCELED");
                }
                else
                {
                    pre.Save();
                }
            }

            this.mbOnClose = true;
            // The finally clears the flag even if Close throws, so OnChange is never left
            // disabled.
            try
            {
                pre.Close();
            }
            finally
            {
                this.mbOnClose = false;
            }
        }

        void OpenPresentation(
            string fileFullName,
            bool bOpenAsReadOnly)
        {
            Office.MsoTriState readOnly = (
                bOpenAsReadOnly ?
                    Office.MsoTriState.msoTrue : Office.MsoTriState.msoFalse);

            // The arguments are the file name, read-only, untitled (false) and with window (true),
            // so the presentation opens in a visible window under its own file name.
            mApplication.Presentations.Open(
                fileFullName,
                readOnly,
                Office.MsoTriState.msoFalse,
                Office.MsoTriState.msoTrue);
        }

        void IOpenRevisionsProvider.Open(string path)
        {
            // Revisions passed here, as temporary files or the working file, are always opened
            // read-only.
            this.OpenPresentation(path, true);
        }

        /// <summary>
        /// Occurs when no presentation is active.
        /// </summary>
        public event EventHandler NoPresentationActive;

        /// <summary>
        /// Occurs when a presentation is active.
        /// </summary>
        public event EventHandler PresentationActive;

        // MS Power Point Object
        PowerPoint.Application mApplication;
        object missing = Type.Missing;

        ActionController mController;
        ArrayList mPresentations = new ArrayList();

        // for avoid the change event when closing a document
        bool mbOnClose = false;
    }
}
