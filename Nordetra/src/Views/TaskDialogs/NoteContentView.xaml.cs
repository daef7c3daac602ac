/*
 * Shows or writes one note of a document or folder. Init either loads the note from the server and
 * shows its author and creation time, or creates a new note in the company context, stamped with
 * the current user and time. OK saves the edited text and exposes the note's id. When the dialog
 * is not editable, the OK button is hidden rather than disabled. Cancel rejects the pending
 * changes of the company, which also discards a note created here.
 */
using System;
using System.Windows;
using Nordetra.Helpers;
using Nordetra.Models.Company;
using Nordetra.Repository;
using Nordetra.Services;

namespace Nordetra.Views.TaskDialogs
{
    /// <summary>
    /// Shows a note of a document or folder (id given) with who wrote it and when, or writes a
    /// new one (no id); with isEditable the text can be changed and saved.
    /// </summary>
    public partial class NoteContentView
    {
        private readonly long _companyId;
        private ComNote _comNote;

        public long? ComNoteId { get; private set; }

        public NoteContentView(long companyId, long? comNoteId, long? comDocumentId, long? comFolderId, string memoText, bool isEditable)
        {
            InitializeComponent();
            _companyId = companyId;
            ComNoteId = comNoteId;
            ElementMemoText.IsReadOnly = !isEditable;
            ButtonOk.Visibility = isEditable ? Visibility.Visible : Visibility.Collapsed;
            Init(comNoteId, comDocumentId, comFolderId, memoText);
        }

        private async void Init(long? comNoteId, long? comDocumentId, long? comFolderId, string memoText)
        {
            try
            {
                if (comNoteId.HasValue)
                {
                    _comNote = await RepositoryServer.GetComNote_ById(_companyId, comNoteId.Value);
                    // A null author gives an empty name before the time; the time is converted to
                    // local and then formatted with the current culture.
                    ElementCreated.Text = _comNote.CreatedByComUser?.UserName + "  " + _comNote.CreatedDateTime.ToLocalTime();
                }
                else
                {
                    var user = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
                    _comNote = RepositoryCreator.NewComNote(_companyId);
                    _comNote.ComDocumentId = comDocumentId;
                    _comNote.ComFolderId = comFolderId;
                    _comNote.CreatedByComUserSid = user.Sid;
                    _comNote.CreatedDateTime = DateTimeOffset.Now;
                    // A null memoText becomes an empty string, so the text box and the blank check
                    // in OK always receive a string.
                    _comNote.MemoText = memoText ?? "";
                }
                ElementMemoText.Text = _comNote.MemoText;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ExceptionHelper.GetCustomMessage(ex), "Error");
            }
        }

        private async void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(ElementMemoText.Text))
                {
                    MessageBox.Show("Enter the text of the note.", "Note");
                    return;
                }
                _comNote.MemoText = ElementMemoText.Text;
                // Disabling the window blocks a second OK during the save; the finally block
                // re-enables it.
                IsEnabled = false;
                await RepositoryContext.SaveChanges(_companyId);
                // Set only after a successful save, so a caller sees an id only when the note was
                // stored.
                ComNoteId = _comNote.Id;
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ExceptionHelper.GetCustomMessage(ex), "Error");
            }
            finally
            {
                IsEnabled = true;
            }
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            RepositoryContext.RejectChanges(_companyId);
            // DialogResult may only be set on a window shown with ShowDialog; when the thread is
            // not modal, the window is closed instead.
            if (System.Windows.Interop.ComponentDispatcher.IsThreadModal)
                DialogResult = false;
            else
                Close();
        }
    }
}
