/*
 * Edits one notification and its participant list in the company's repository context. The
 * constructor locks the controls when the dialog is not editable and starts Init, which either
 * loads the notification from the server or creates a new one for the current user. Init then
 * builds one Participant row per company user, skipping the user named system in any casing, and
 * ticks the row when that user is already a participant. OK validates the input, deletes
 * participant entities of unticked users, creates entities for newly ticked users and saves the
 * context. Cancel calls RejectChanges for the company once a notification exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Breeze.Sharp;
using Nordetra.Helpers;
using Nordetra.Models.Company;
using Nordetra.Repository;
using Nordetra.Services;

namespace Nordetra.Views.TaskDialogs
{
    /// <summary>
    /// Creates a notification on a document or folder for the ticked users (no id given), or
    /// shows one (id given); with isEditable the text and the users can be changed and saved.
    /// </summary>
    public partial class MaintainNotificationView
    {
        private readonly long _companyId;
        private ComNotification _comNotification;
        /// <summary>
        /// Starts empty, so an OK pressed before Init finishes finds no ticked user and stops at
        /// the participant check instead of reaching a null notification.
        /// </summary>
        private List<Participant> _participants = new List<Participant>();

        /// <summary>A user of the company and whether the notification goes to him.</summary>
        public class Participant
        {
            public string Sid { get; set; }
            public string UserName { get; set; }
            public bool IsSelected { get; set; }
        }

        public long? ComNotificationId { get; private set; }

        public MaintainNotificationView(long companyId, long? comNotificationId, long? comDocumentId, long? comFolderId, string memoText, bool isEditable)
        {
            InitializeComponent();
            _companyId = companyId;
            ComNotificationId = comNotificationId;
            ElementMemoText.IsReadOnly = !isEditable;
            ElementParticipants.IsEnabled = ButtonOk.IsEnabled = isEditable;
            Init(comNotificationId, comDocumentId, comFolderId, memoText);
        }

        /// <summary>
        /// Because this is async void, the constructor does not wait for it: the dialog can show
        /// before the data arrives, and any failure appears in a message box instead of reaching
        /// the caller.
        /// </summary>
        private async void Init(long? comNotificationId, long? comDocumentId, long? comFolderId, string memoText)
        {
            try
            {
                if (comNotificationId.HasValue)
                {
                    _comNotification = await RepositoryServer.GetComNotification_ById(_companyId, comNotificationId.Value);
                }
                else
                {
                    var user = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
                    _comNotification = RepositoryCreator.NewComNotification(_companyId, comDocumentId, user.Sid, comFolderId);
                    _comNotification.MemoText = memoText;
                    _comNotification.CreatedDateTime = DateTimeOffset.Now;
                }
                ElementMemoText.Text = _comNotification.MemoText;
                // A set of the sids already on the notification gives each company user its
                // initial tick in constant time.
                var selected = new HashSet<string>(_comNotification.ComNotificationParticipants.Select(p => p.ComUserSid));
                // ToLower makes the exclusion match any casing of the system account name, such as
                // System or SYSTEM.
                _participants = RepositoryLocal.GetComUser_All(_companyId)
                    .Where(p => p.UserName.ToLower() != "system")
                    .Select(p => new Participant { Sid = p.Sid, UserName = p.UserName, IsSelected = selected.Contains(p.Sid) })
                    .ToList();
                ElementParticipants.ItemsSource = _participants;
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
                    MessageBox.Show("Enter the text of the notification.", "Notification");
                    return;
                }
                if (!_participants.Any(p => p.IsSelected))
                {
                    MessageBox.Show("Tick the users to be notified.", "Notification");
                    return;
                }
                _comNotification.MemoText = ElementMemoText.Text;
                // ToList takes a copy so that the loop does not walk the same collection that
                // deleting participant entities alters.
                foreach (var participant in _comNotification.ComNotificationParticipants.ToList())
                {
                    // Example: existing participants A and B, with B and C ticked. A is deleted
                    // here, B is kept, and the next loop adds only C, so ticks that did not change
                    // produce no entity changes.
                    if (!_participants.Any(p => p.IsSelected && p.Sid == participant.ComUserSid))
                        participant.EntityAspect.Delete();
                }
                foreach (var participant in _participants.Where(p => p.IsSelected))
                {
                    if (!_comNotification.ComNotificationParticipants.Any(p => p.ComUserSid == participant.Sid))
                        RepositoryCreator.NewComNotificationParticipant(_companyId, _comNotification.Id, participant.Sid);
                }
                // Disabling the window blocks a second OK while the save is awaited; the finally
                // block re-enables it after success, after failure and after the early returns.
                IsEnabled = false;
                await RepositoryContext.SaveChanges(_companyId);
                // Set only after a successful save, so a caller sees an id only when the
                // notification was stored.
                ComNotificationId = _comNotification.Id;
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
            // _comNotification is still null when Init has not finished or has failed, and then
            // nothing of this dialog is in the context to reject.
            if (_comNotification != null)
            {
                RepositoryContext.RejectChanges(_companyId);
            }
            // DialogResult may only be set on a window shown with ShowDialog; when the thread is
            // not modal, the window is closed instead.
            if (System.Windows.Interop.ComponentDispatcher.IsThreadModal)
                DialogResult = false;
            else
                Close();
        }
    }
}
