/*
 * Connects a Word application to an ActionController by serving as its diff and open-revision
 * provider and handling its events. Before checkin, checkout, add, refresh or update, a handler
 * points the controller's ItemFullPath at the active document and, where needed, saves or closes
 * it. After an update or a read-only change, the document is reopened writable from the path
 * carried in the event arguments. Comparisons open one revision in Word and call Compare2002
 * against another path.
 */
using Microsoft.Office.Interop.Word;

namespace OfficeFrontend
{
  public class WordInterop : IDifferencesProvider, IOpenRevisionsProvider
  {
    public WordInterop(Microsoft.Office.Interop.Word.Application application)
    {
      mApplication = application;

      // The same object is passed as both the differences provider and the open-revisions
      // provider.
      mController = new ActionController(this, this);
      mController.BeforeCheckin += Controller_GenericBeforeAction;
      mController.BeforeCheckout += Controller_GenericBeforeAction;
      mController.BeforeAdd += Controller_BeforeAdd;
      mController.BeforeRefresh += Controller_BeforeRefresh;
      mController.BeforeUpdate += Controller_BeforeUpdate;
      mController.AfterUpdate += Controller_GenericAfterAction;
      mController.ChangeReadOnly += Controller_ChangeReadOnly;
    }

    public ActionController ActionController
    {
      get { return mController; }
    }

    string GetDocumentFullPath(Microsoft.Office.Interop.Word.Document doc)
    {
      // For a document never saved, Path is empty, so the result is just the document name.
      return System.IO.Path.Combine(doc.Path, doc.Name);
    }

    void Controller_BeforeRefresh(object sender, System.EventArgs e)
    {
      UpdateItemName(mApplication.ActiveDocument);
    }

    void Controller_BeforeAdd(object sender, System.EventArgs e)
    {
      Microsoft.Office.Interop.Word.Document activeDoc = mApplication.ActiveDocument;
      // An empty path means the document has no file on disk yet, so there is nothing to add until
      // the user saves it.
      if (activeDoc.Path == string.Empty)
      {
        try
        {
          System.Windows.Forms.MessageBox.Show(
                Codice.CM.Common.Localization.GetString("SAVE_FOR_ADD"),
                "Plastic SCM",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Information);
          activeDoc.Save();
        }
        catch (System.Runtime.InteropServices.COMException ex)
        {
          //The user did not save the file
          if (ex.ErrorCode == -2146824090)
            throw new Codice.CM.Common.CmException("OPERATION_CANCELED");
          // Any other COM failure is rethrown; the user declining the save cancels the add.
          throw;
        }
      }

      // The name is read only after saving, so it includes the folder chosen during the save.
      UpdateItemName(activeDoc);

      // Pending edits are written first so the file the controller adds matches what Word shows.
      if (!activeDoc.Saved)
      {
        activeDoc.Save();
      }
    }

    void Controller_BeforeUpdate(object sender, System.EventArgs e)
    {
      Microsoft.Office.Interop.Word.Document activeDoc = mApplication.ActiveDocument;

      UpdateItemName(activeDoc);

      // The document is closed so the file can be replaced on disk; AfterUpdate reopens it. A
      // cancel from CloseDocument propagates out of this handler.
      CloseDocument(activeDoc);
    }

    void Controller_GenericBeforeAction(object sender, System.EventArgs e)
    {
      Microsoft.Office.Interop.Word.Document doc = mApplication.ActiveDocument;
      UpdateItemName(doc);

      if (!doc.Saved)
      {
        doc.Save();
      }
    }

    /// <summary>
    /// The document is closed, its file is made writable, and it is reopened. A failure to clear
    /// the attributes is only shown to the user, and the document is still reopened.
    /// </summary>
    public void Controller_ChangeReadOnly(object sender, AfterOperationEventArgs e)
    {
      Microsoft.Office.Interop.Word.Document doc = mApplication.ActiveDocument;
      CloseDocument(doc);

      try
      {
        ActionController.SetNonReadOnlyAttributes(e.FileFullName);
      }
      catch (System.Exception ex)
      {
        ActionController.ShowMessage(ex.Message);
      }

      OpenDocument(e.FileFullName, false);
    }

    void Controller_GenericAfterAction(object sender, AfterOperationEventArgs e)
    {
      OpenDocument(e.FileFullName, false);
    }

    void CloseDocument(Microsoft.Office.Interop.Word.Document doc)
    {
      // Unsaved edits are kept on close, and an already saved document closes without saving.
      object saveOptions = 
        doc.Saved ? WdSaveOptions.wdDoNotSaveChanges : WdSaveOptions.wdSaveChanges;

      // A read-only document cannot save its edits back to its file, so the user must agree to
      // discard them. Declining throws OPERATION_CANCELED, and the document stays open.
      if (doc.ReadOnly && !doc.Saved)
      {
        if (!ActionController.YesNoQuestion(Codice.CM.Common.Localization.GetString("READONLY_CHANGED")))
          throw new Codice.CM.Common.CmException("OPERATION_CANCELED");

        saveOptions = WdSaveOptions.wdDoNotSaveChanges;
      }

      object originalFormat = WdOriginalFormat.wdOriginalDocumentFormat;
      object bRouteDocument = true;
      doc.Close(ref saveOptions, ref originalFormat, ref bRouteDocument);
    }

    /// <summary>
    /// Discards any edits unconditionally, leaving the other close arguments at their defaults.
    /// </summary>
    void CloseDocumentWithoutSave(Microsoft.Office.Interop.Word.Document doc)
    {
      object saveOptions = WdSaveOptions.wdDoNotSaveChanges;
      doc.Close(ref saveOptions, ref missing, ref missing);
    }

    Microsoft.Office.Interop.Word.Document OpenDocument(string fileFullName, bool bOpenAsReadOnly)
    {
      object fileName = fileFullName;
      object readOnly = bOpenAsReadOnly;

      // Only FileName and ReadOnly are set; every other optional COM parameter gets the shared
      // Missing value by reference.
      return mApplication.Documents.Open(ref fileName, ref missing, ref readOnly, ref missing,
                                         ref missing, ref missing, ref missing, ref missing,
                                         ref missing, ref missing, ref missing, ref missing,
                                         ref missing, ref missing, ref missing, ref missing);
    }

    public void UpdateItemName(Microsoft.Office.Interop.Word.Document doc)
    {
      mController.ItemFullPath = GetDocumentFullPath(doc);
    }

    void IDifferencesProvider.DiffWithCurrent(string path)
    {
      // The active document's name is captured before Open, because the newly opened document
      // becomes active.
      string actPath = mApplication.ActiveDocument.FullName;
      Microsoft.Office.Interop.Word.Document doc = OpenDocument(path, false);
      object value = false;
      object compareTargetValue = WdCompareTarget.wdCompareTargetCurrent;
      doc.Compare2002(actPath, ref missing, ref compareTargetValue, ref missing, ref missing, ref value);
    }

    void IDifferencesProvider.DiffRevisions(string path1, string path2)
    {
      // path1 is opened writable, and path2 is compared against it, with the differences marked in
      // the opened document.
      Microsoft.Office.Interop.Word.Document doc = OpenDocument(path1, false);
      object value = false;
      object compareTargetValue = WdCompareTarget.wdCompareTargetCurrent;
      doc.Compare2002(path2, ref missing, ref compareTargetValue, ref missing, ref missing, ref value);
    }

    void IOpenRevisionsProvider.Open(string path)
    {
      // Revisions open read-only, so a viewed revision is not saved over.
      OpenDocument(path, true);
    }

    ActionController mController;
    Microsoft.Office.Interop.Word.Application mApplication;
    /// <summary>
    /// Held in a field because COM optional parameters are passed by ref and need a variable.
    /// </summary>
    object missing = System.Type.Missing;
  }
}
