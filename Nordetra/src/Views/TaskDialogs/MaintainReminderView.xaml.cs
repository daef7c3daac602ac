/*
 * Edits one reminder in the company's repository context. Init loads the reminder from the server
 * or creates one for the current user, then shows its text, date and HH:mm time. OK parses the
 * date and time back into RemindOn and saves the context. Cancel discards only the reminder
 * entity: a new reminder is detached, and a loaded one has its own edits rejected.
 */
using System;
using System.Globalization;
using System.Windows;
using Breeze.Sharp;
using Nordetra.Helpers;
using Nordetra.Models.Company;
using Nordetra.Repository;
using Nordetra.Services;

namespace Nordetra.Views.TaskDialogs
{
    /// <summary>
    /// Creates a reminder on a document or folder (no id given) or shows one (id given); with
    /// isEditable the text and time can be changed and saved.
    /// </summary>
    public partial class MaintainReminderView
    {
        private readonly long _companyId;
        private ComReminder _comReminder;

        public long? ComReminderId { get; private set; }

        public MaintainReminderView(long companyId, long? comReminderId, long? comDocumentId, long? comFolderId, string memoText, bool isEditable)
        {
            InitializeComponent();
            _companyId = companyId;
            ComReminderId = comReminderId;
            ElementMemoText.IsReadOnly = !isEditable;
            ElementRemindOnDate.IsEnabled = ElementRemindOnTime.IsEnabled = ButtonOk.IsEnabled = isEditable;
            Init(comReminderId, comDocumentId, comFolderId, memoText);
        }

        private async void Init(long? comReminderId, long? comDocumentId, long? comFolderId, string memoText)
        {
            try
            {
                if (comReminderId.HasValue)
                {
                    _comReminder = await RepositoryServer.GetComReminder_ById(_companyId, comReminderId.Value);
                }
                else
                {
                    var user = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
                    _comReminder = RepositoryCreator.NewComReminder(_companyId, comDocumentId, user.Sid, comFolderId);
                    _comReminder.MemoText = memoText;
                }
                ElementMemoText.Text = _comReminder.MemoText;
                // The time is shown in local time; a missing RemindOn falls back to the current
                // moment, so a new reminder opened at 14:07 shows today's date and 14:07.
                var remindOn = (_comReminder.RemindOn ?? DateTimeOffset.Now).ToLocalTime();
                ElementRemindOnDate.SelectedDate = remindOn.Date;
                ElementRemindOnTime.Text = remindOn.ToString("HH:mm");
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
                TimeSpan time;
                // The date is checked first, so the time is parsed only when a date is picked. The
                // exact format needs hours and minutes only: "09:30" passes, while "09:30:00"
                // fails.
                if (ElementRemindOnDate.SelectedDate == null
                    || !TimeSpan.TryParseExact(ElementRemindOnTime.Text, "hh\\:mm", CultureInfo.InvariantCulture, out time))
                {
                    MessageBox.Show("Enter the date and the time (HH:mm) to be reminded on.", "Reminder");
                    return;
                }
                if (string.IsNullOrWhiteSpace(ElementMemoText.Text))
                {
                    MessageBox.Show("Enter the text of the reminder.", "Reminder");
                    return;
                }
                _comReminder.MemoText = ElementMemoText.Text;
                // Date plus time gives a DateTime without an offset, which the DateTimeOffset
                // constructor treats as local. For example, the picked day plus 09:30 becomes
                // 09:30 on that day with the machine's UTC offset.
                _comReminder.RemindOn = new DateTimeOffset(ElementRemindOnDate.SelectedDate.Value.Date + time);
                // Disabling the window blocks a second OK during the save; the finally block
                // re-enables it whatever the outcome.
                IsEnabled = false;
                await RepositoryContext.SaveChanges(_companyId);
                // Set only after a successful save, so a caller sees an id only when the reminder
                // was stored.
                ComReminderId = _comReminder.Id;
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
            // Detaching an unsaved reminder removes it from the context, so a later save of the
            // company does not insert it; a loaded reminder has only its own edits undone, and
            // other pending changes of the company stay.
            if (_comReminder != null && _comReminder.EntityAspect.EntityState == EntityState.Added)
            {
                _comReminder.EntityAspect.EntityState = EntityState.Detached;
            }
            else
            {
                _comReminder?.EntityAspect.RejectChanges();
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
