/*
 * Adds one memo to a task's notes. With no note id, OK first creates a note for the document and
 * attaches the memo to it; otherwise the memo joins the given note. Both entities are created only
 * when OK is pressed.
 */
using System;
using System.Windows;
using Nordetra.Helpers;
using Nordetra.Repository;
using Nordetra.Services;

namespace Nordetra.Views.TaskDialogs
{
    /// <summary>
    /// Writes a memo on a task: a new note of the task (no note id), or one more memo on an
    /// existing note ("add more").
    /// </summary>
    public partial class MaintainTaskNoteView
    {
        private readonly long _companyId;
        private readonly long _comDocumentId;
        private readonly long? _comTaskNoteId;

        public MaintainTaskNoteView(long companyId, long comDocumentId, long? comTaskNoteId)
        {
            InitializeComponent();
            _companyId = companyId;
            _comDocumentId = comDocumentId;
            _comTaskNoteId = comTaskNoteId;
        }

        private async void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(ElementMemoText.Text))
                {
                    MessageBox.Show("Enter the text of the note.", "Task note");
                    return;
                }
                var user = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
                // The new note is created in the context before the save and its Id is used at
                // once to link the memo to it.
                var comTaskNoteId = _comTaskNoteId ?? RepositoryCreator.NewComTaskNote(_companyId, _comDocumentId).Id;
                RepositoryCreator.NewComTaskNoteMemo(_companyId, comTaskNoteId, ElementMemoText.Text, user.Sid);
                IsEnabled = false;
                await RepositoryContext.SaveChanges(_companyId);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // Rejecting the company's pending changes on failure keeps a half-made note or
                // memo from being saved by a later save.
                RepositoryContext.RejectChanges(_companyId);
                MessageBox.Show(ExceptionHelper.GetCustomMessage(ex), "Error");
            }
            finally
            {
                IsEnabled = true;
            }
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Entities are created only on OK, and a failed OK rejects them, so Cancel has nothing
            // to undo.
            DialogResult = false;
        }
    }
}
