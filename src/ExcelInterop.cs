/*
 * Connects Excel to an ActionController. Whenever a workbook or sheet is activated or a sheet
 * changes, the active workbook's full path becomes the controller's current item, which starts a
 * background status refresh. Before add, checkout and checkin the workbook is saved, with a Save
 * As prompt first when adding a never-saved workbook. Before update the workbook is closed and
 * afterwards reopened; a read-only change closes it, clears the file's attributes and reopens it.
 * Revisions requested through IOpenRevisionsProvider open as read-only workbooks. While a workbook
 * is closing, mbOnClose stops the item from being switched.
 */
using System;
using System.Text;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using System.Collections;
using Codice.CM.Common;

using System.IO;

namespace OfficeFrontend
{
    public class ExcelInterop: IOpenRevisionsProvider
    {
        #region members

        ActionController mController;
        static ArrayList mWorkBooks = new ArrayList();
        Excel.Application mApplication;

        /// <summary>
        /// Passed for every optional COM parameter left at Excel's default.
        /// </summary>
        object missing = System.Reflection.Missing.Value;

        /// <summary>
        /// True only while CloseWorkbook is closing a workbook; OnChange ignores events during that
        /// time.
        /// </summary>
        bool mbOnClose = false;

        public ExcelInterop(Excel.Application application)
        {
            mApplication = application;

            // Workbooks of old revisions are opened, but no differences are shown.
            mController = new ActionController(this, null);
            // Checkin and checkout share one handler, which re-syncs the item and saves pending
            // changes.
            mController.BeforeCheckin += Controller_GenericBeforeAction;
            mController.BeforeCheckout += Controller_GenericBeforeAction;
            mController.BeforeAdd += Controller_BeforeAdd;
            mController.BeforeRefresh += Controller_BeforeRefresh;
            mController.BeforeUpdate += Controller_BeforeUpdate;
            mController.AfterUpdate += Controller_AfterUpdate;
            mController.ChangeReadOnly += mController_ChangeReadOnly;

            mApplication.SheetChange += Application_SheetChange;
            mApplication.SheetActivate += Application_SheetActivate;
            mApplication.WorkbookActivate += Application_WorkbookActivate;
            mApplication.WorkbookDeactivate += mApplication_WorkbookDeactivate;
        }

        //
        //------------Events
        //

        public ActionController ActionController
        {
            get
            {
                return mController;
            }
        }

        #region public events
        //"Client interface" events
        public event EventHandler NoWorkbookActive;
        public event EventHandler WorkbookActive;

        #endregion


        #region private event handling

        /// <summary>
        /// Fires on every cell edit. The controller ignores the repeated same path, so this stays
        /// cheap.
        /// </summary>
        private void Application_SheetChange(object Sh, Excel.Range Target)
        {
            OnChange();
        }

        private void Application_SheetActivate(object Sh)
        {
            OnChange();
        }

        /// <summary>
        /// WorkbookActive is raised before the item switches to the newly active workbook.
        /// </summary>
        private void Application_WorkbookActivate(Microsoft.Office.Interop.Excel.Workbook Wb)
        {
            if (WorkbookActive != null)
                WorkbookActive(this, EventArgs.Empty);

            OnChange();
        }

        /// <summary>
        /// Only notifies listeners; the controller keeps the last workbook's path as its item.
        /// </summary>
        private void mApplication_WorkbookDeactivate(Microsoft.Office.Interop.Excel.Workbook Wb)
        {
            if (NoWorkbookActive != null)
                NoWorkbookActive(this, EventArgs.Empty);
        }

        /// <summary>
        /// The active workbook is read only while at least one workbook is open.
        /// </summary>
        private void OnChange()
        {
            if (!mbOnClose)
            {
                if (mApplication.Workbooks.Count > 0)
                    UpdateItemName(mApplication.ActiveWorkbook);
            }
        }

        /// <summary>
        /// Re-syncs the item with the active workbook. When the refresh was started by the
        /// ItemFullPath setter itself, the path is unchanged and the setter returns at once.
        /// </summary>
        private void Controller_BeforeRefresh(object sender, EventArgs e)
        {
            UpdateItemName(mApplication.ActiveWorkbook);
        }

        /// <summary>
        /// An empty Path means the workbook was never saved. A cancelled Save As throws
        /// OPERATION_CANCELED into AddAction's outer catch, which skips the add and AfterAdd.
        /// Otherwise the item is re-pointed at the saved file, e.g. from "Book1" to
        /// C:\docs\report.xlsx. AddAction reads mItem only after this handler returns, so the add
        /// targets that file.
        /// </summary>
        private void Controller_BeforeAdd(object sender, EventArgs e)
        {
            Excel.Workbook workbook = mApplication.ActiveWorkbook;

            //check
            if (workbook.Path == string.Empty)
            {
                MessageBox.Show(
                    Localization.GetString("SAVE_FOR_ADD"),
                    "Plastic SCM",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                Excel.Dialog dialog = mApplication.Dialogs[Excel.XlBuiltInDialog.xlDialogSaveAs];
                bool bRes = dialog.Show(
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing,
                    missing);

                // Cancelling Save As cancels the add, with nothing saved.
                if (!bRes)
                    throw new CmException("OPERATION_CANCELED");
            }

            UpdateItemName(workbook);

            //workaround for saving workbook when added.
            if (!workbook.Saved)
                workbook.Save();
            //--- end of workaround.
        }

        private void Controller_GenericBeforeAction(object sender, EventArgs e)
        {
            Excel.Workbook workbook = mApplication.ActiveWorkbook;

            UpdateItemName(workbook);

            //workaround for saving workbook when added.
            if (!workbook.Saved)
                workbook.Save();
            //--- end of workaround.
        }


        /// <summary>
        /// Closing may ask the user and throw OPERATION_CANCELED before anything changes. Attribute
        /// errors are only shown; the file is still reopened writable.
        /// </summary>
        public void mController_ChangeReadOnly(object sender, AfterOperationEventArgs e)
        {
            Excel.Workbook workbook = mApplication.ActiveWorkbook;

            //The file is read-only. This does not occur when checking out.
            CloseWorkbook(workbook);

            try
            {
                ActionController.SetNonReadOnlyAttributes(e.FileFullName);
            }
            catch (Exception ex)
            {
                ActionController.ShowMessage(ex.Message);
            }

            OpenWorkBook(e.FileFullName, false);
        }

        /// <summary>
        /// The workbook is closed so the update can replace the file. A cancel thrown by
        /// CloseWorkbook reaches UpdateAction's outer catch, which skips the update and
        /// AfterUpdate.
        /// </summary>
        private void Controller_BeforeUpdate(object sender, EventArgs e)
        {
            Excel.Workbook workbook = mApplication.ActiveWorkbook;

            UpdateItemName(workbook);

            CloseWorkbook(workbook);
        }

        /// <summary>
        /// Reopens the updated file writable, even when the update failed or was declined.
        /// </summary>
        private void Controller_AfterUpdate(object sender, AfterOperationEventArgs e)
        {
            OpenWorkBook(e.FileFullName, false);
        }

        #endregion

        #endregion

        #region public methods

        public void UpdateItemName(Excel.Workbook wb)
        {
            mController.ItemFullPath = GetWorkbookFullPath(wb);
        }

        #endregion

        #region private methods

        /// <summary>
        /// A never-saved workbook has an empty Path, so this yields just its name. IsValidFileName
        /// accepts such a name because it has no separator.
        /// </summary>
        string GetWorkbookFullPath(Excel.Workbook wb)
        {
            return Path.Combine(wb.Path, wb.Name);
        }

        /// <summary>
        /// Only the file name and the read-only flag are set; every other option is left at its
        /// default.
        /// </summary>
        Excel.Workbook OpenWorkBook(string fullPath, bool bOpenAsReadOnly)
        {
            return mApplication.Workbooks.Open(
                fullPath,
                missing,
                bOpenAsReadOnly,
                missing,
                missing,
                missing,
                missing,
                missing,
                missing,
                missing,
                missing,
                missing,
                missing,
                missing,
                missing);
        }

        /// <summary>
        /// Unsaved changes in a writable workbook are saved first. In a read-only workbook the user
        /// must agree to discard them; a No answer throws before anything is closed. Close then
        /// runs with SaveChanges false.
        /// </summary>
        void CloseWorkbook(Excel.Workbook wb)
        {
            if (!wb.Saved)
            {
                if (wb.ReadOnly)
                {
                    if (!ActionController.YesNoQuestion(
                            Localization.GetString("READONLY_CHANGED")))
                        throw new CmException("OPERATION_CANCELED");
                }
                else
                    wb.Save();
            }

            // Set before closing and cleared in finally, so events raised during the close are
            // ignored even if Close throws.
            mbOnClose = true;

            try
            {
                wb.Close(
                    false,
                    GetWorkbookFullPath(wb),
                    true);
            }
            finally
            {
                mbOnClose = false;
            }
        }

        #endregion

        #region IOpenRevisionsProvider Members

        /// <summary>
        /// Opens the revision file with ReadOnly set to true.
        /// </summary>
        void IOpenRevisionsProvider.Open(string path)
        {
            OpenWorkBook(path,true);
        }

        #endregion
    }
}
