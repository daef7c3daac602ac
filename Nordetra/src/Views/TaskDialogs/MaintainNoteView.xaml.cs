/*
 * A WPF dialog that lists and creates the notes, notifications, reminders and tasks attached to
 * one document or folder. The constructor builds the view model, binds it as DataContext and
 * starts Init, which loads the view model and sets the type selector from the notice type.
 * getNoticeData rebuilds an OData instant-feedback source for the selected type, and the grid
 * reads its rows through thread-safe proxies. The create buttons check folder permissions on the
 * server, reject root, settings and table-favorite folders, and then save through the view model
 * or a child dialog. After a save they refresh the source and move the selector to the new item's
 * type, and SetDateTimeHeader relabels the columns to match.
 */
#pragma warning disable 1591
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using AppModel.Company;
using DevExpress.Spreadsheet;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Properties;
using Nordetra.Repository;
using Nordetra.Services;
using Nordetra.Views.Admin;
using Nordetra.Views.Main;
using View = Nordetra.Views.Admin;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core.ServerMode;
using DevExpress.Xpf.Bars;
using System.ComponentModel;
// Grid rows come from the OData service (PseudoComNotice is the OData proxy class); folders and documents come
// from the Breeze repository.
using PseudoComNotice = AppModel.Company.PseudoComNotice;
using ComFolder = Nordetra.Models.Company.ComFolder;
using ComDocument = Nordetra.Models.Company.ComDocument;

namespace Nordetra.Views.TaskDialogs
{
	/// <summary>
	/// Interaction logic for MaintainNoteView.xaml
	/// </summary>
	public partial class MaintainNoteView
	{
		#region Constructors
		/// <summary>
		/// Shared state for every handler: the company id, the object kind, the document or folder
		/// id, the memo text being typed and the logged-in user all come from here.
		/// </summary>
		private readonly MaintainNoteViewModel _vm;

		/// <summary>
		/// Set after each successful create to the id of the new note, notification, reminder or
		/// task. It is public, so the id can be read from outside once the window has closed.
		/// </summary>
		public long? ComNoteId;
		/// <summary>
		/// Replaced on every getNoticeData call. The create handlers call Refresh on whichever
		/// source is current, so a grid load has to come before any create.
		/// </summary>
		private ODataInstantFeedbackDataSource comNotesSource;

		/// <summary>
		/// InitializeComponent must run first because Init and SetDateTimeHeader touch named
		/// controls. Init is async void, so the constructor returns before the view model has
		/// loaded, and SetDateTimeHeader runs here against the selector's initial index and runs
		/// again inside Init once loading completes.
		/// </summary>
		public MaintainNoteView(long companyId, int objectKind, long objectId, NoticeTypeEnum noticeTypeEnum,string fullPath)
		{
			this.InitializeComponent();
			_vm = new MaintainNoteViewModel();
			// Lets the view model close this window without holding a reference to it. The Closing
			// handler still applies, so pending memo text blocks this close as well.
			_vm.OnRequestClose += (s, e) => Close();
			DataContext = _vm;
			Init(companyId, objectKind, objectId, noticeTypeEnum,fullPath);
			SetDateTimeHeader();
			this.Loaded += Form_Loaded;
			
		}



		/// <summary>
		/// Detaching the grid drops its reference to the instant-feedback data, so no further rows
		/// are requested from the service.
		/// </summary>
		public void ReleaseResources()
		{
			GridControlNotes.ItemsSource = null;
		}

		/// <summary>
		/// The DXWindow template part only exists once the template has been applied, so the lookup
		/// waits for Loaded. The title-bar close button is hidden and made unclickable, which
		/// leaves ElementCloseButton, with its memo confirmation, as the visible way out.
		/// </summary>
		private void Form_Loaded(object sender, RoutedEventArgs e)
		{
			var b = (System.Windows.Controls.Button)DevExpress.Xpf.Core.Native.LayoutHelper.FindElementByName(this, DXWindow.ButtonParts.PART_CloseButton.ToString());
			b.IsHitTestVisible = false;
			b.Opacity = 0.0;
		}
		#endregion

		/// <summary>
		/// All four branches follow one pattern. Each clears the grid and its filter, builds a new
		/// source and a new OData container whose address is the API base plus the company id,
		/// attaches the bearer-token hook, and binds the data. The objectKind parameter picks which
		/// query option receives the id. For example, objectKind 1 with ComDocumentId 42 sends
		/// ComDocumentId=42 and an empty ComFolderId. An operationType that matches no branch
		/// leaves the current grid untouched.
		/// </summary>
		public async void getNoticeData( long companyId, int objectKind, NoticeTypeEnum operationType)
		{
			try
			{
				long? objectId;
				// The id is read from the view model at call time. Kind 1 is a document, as in
				// Init, and every other kind uses the folder id.
				if (_vm.ObjectKind == 1)
				{
					objectId = _vm.ComDocumentId;
				}
				else
				{
					objectId = _vm.ComFolderId;
				}

				if (operationType == NoticeTypeEnum.Reminder)
				{
					// The old source is unbound before the new one replaces it, and the filter
					// string is cleared so a filter set through ShowFilterRows does not carry over
					// to the new type.
					GridControlNotes.ItemsSource = null;
					GridControlNotes.FilterString = "";
					comNotesSource = new ODataInstantFeedbackDataSource();
					var svc = new Default.Container(new Uri(Branding.ApiBaseUri + _vm.CompanyId));

					svc.BuildingRequest += OnBuildingRequest;
					// The lambda captures svc and objectId. Queries built later by the source
					// therefore use this container and this id, even if the view model changes
					// afterwards.
					comNotesSource.GetSource += (d, e) =>
					{
						// Instant feedback needs a key to identify rows across its background
						// loads, and Id serves as that key.
						e.KeyExpressions = new String[] { "Id" };
						if (objectKind == 1)
						{
							e.Query = svc.ComReminders
								.AddQueryOption("ComDocumentId", objectId)
								.AddQueryOption("ComFolderId", "")
								.AddQueryOption("includeAll", false);
						}
						else {
							e.Query = svc.ComReminders
								.AddQueryOption("ComFolderId", objectId)
								.AddQueryOption("ComDocumentId", "")
								.AddQueryOption("includeAll", false);
						}

						e.Handled = true;
					};

					// Rows arrive asynchronously, wrapped in thread-safe proxies or as not-loaded
					// placeholders. This is why the selection and double-click handlers unwrap
					// OriginalRow and skip NotLoadedObject.
					GridControlNotes.ItemsSource = comNotesSource.Data;
				}
				else if (operationType == NoticeTypeEnum.Notification)
				{

					GridControlNotes.ItemsSource = null;
					GridControlNotes.FilterString = "";
					comNotesSource = new ODataInstantFeedbackDataSource();
					var svc = new Default.Container(new Uri(Branding.ApiBaseUri + _vm.CompanyId));

					svc.BuildingRequest += OnBuildingRequest;
					comNotesSource.GetSource += (d, e) =>
					{
						e.KeyExpressions = new String[] { "Id" };
						if (objectKind == 1)
						{
							// Notification queries send no includeAll option, unlike reminders and
							// tasks.
							e.Query = svc.ComNotifications
								.AddQueryOption("ComDocumentId", objectId)
								.AddQueryOption("ComFolderId", "");
						}
						else {
							e.Query = svc.ComNotifications
								.AddQueryOption("ComFolderId", objectId)
								.AddQueryOption("ComDocumentId", "");
						}

						e.Handled = true;
					};

					GridControlNotes.ItemsSource = comNotesSource.Data;
				
				}
				else if (operationType == NoticeTypeEnum.Note)
				{
					GridControlNotes.ItemsSource = null;
					GridControlNotes.FilterString = "";
					comNotesSource = new ODataInstantFeedbackDataSource();
					var svc = new Default.Container(new Uri(Branding.ApiBaseUri + _vm.CompanyId));

					svc.BuildingRequest += OnBuildingRequest;
					comNotesSource.GetSource += (d, e) =>
					{
						e.KeyExpressions = new String[] { "Id" };
						if (objectKind == 1)
						{
							e.Query = svc.ComNotes
								.AddQueryOption("ComDocumentId", objectId)
								.AddQueryOption("ComFolderId", "");
						}
						else {
							e.Query = svc.ComNotes
								.AddQueryOption("ComFolderId", objectId)
								.AddQueryOption("ComDocumentId", "");
						}

						e.Handled = true;
					};

					GridControlNotes.ItemsSource = comNotesSource.Data;
				}
				else if (operationType == NoticeTypeEnum.Task)
				{
					GridControlNotes.ItemsSource = null;
					GridControlNotes.FilterString = "";
					comNotesSource = new ODataInstantFeedbackDataSource();
					var svc = new Default.Container(new Uri(Branding.ApiBaseUri + _vm.CompanyId));

					svc.BuildingRequest += OnBuildingRequest;
					comNotesSource.GetSource += (d, e) =>
					{
						e.KeyExpressions = new String[] { "Id" };
						if (objectKind == 1)
						{
							// Task queries are also narrowed to the logged-in user's Sid.
							e.Query = svc.ComTasks
								.AddQueryOption("ComDocumentId", objectId)
								.AddQueryOption("ComFolderId", "")
								.AddQueryOption("includeAll", false)
								.AddQueryOption("ComUserSid", _vm.LoggedInUser.Sid);
						}
						else
						{
							e.Query = svc.ComTasks
								.AddQueryOption("ComFolderId", objectId)
								.AddQueryOption("ComDocumentId", "")
								.AddQueryOption("includeAll", false)
								.AddQueryOption("ComUserSid", _vm.LoggedInUser.Sid);
						}

						e.Handled = true;
					};

					GridControlNotes.ItemsSource = comNotesSource.Data;
				}

			}

			catch (Exception)
			{

				throw;
			}
		}
		/// <summary>
		/// The ShowFilterRows command takes the proxy type, because grid rows reach it wrapped in
		/// that proxy. The task button is hidden when the object is a document (kind 1). The
		/// selector is set only after the view model has finished loading.
		/// </summary>
		public async void Init(long companyId, int objectKind, long objectId, NoticeTypeEnum noticeTypeEnum,string fullPath )
		{
			try
			{
				this._vm.ShowFilterRows =
				new DelegateCommand<DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread>(ShowFilterRows);

				ElementTaskButton.Visibility = Visibility.Visible;

				if (objectKind == 1) //document
				{
					ElementTaskButton.Visibility = Visibility.Collapsed;
				}

				await _vm.Init(companyId, objectKind, objectId, noticeTypeEnum,fullPath);
				// The selector index is the enum value minus one. This matches SetDateTimeHeader's
				// order, with notes at 0, notifications at 1, reminders at 2 and tasks at 3. For
				// example, a Reminder with value 3 selects index 2, which gives the RemindOn
				// header.
				rdoOperationType.SelectedIndex = ((int)noticeTypeEnum) - 1;

				SetDateTimeHeader();




			}
			catch (Exception ex)
			{
				var msg = ExceptionHelper.GetCustomMessage(ex);
				MessageBox.Show(msg, "Error");
			}
		}
		/// <summary>
		/// Narrows the grid to rows that share the clicked row's ObjectName. A null row or a null
		/// name leaves the current filter in place.
		/// </summary>
		public void ShowFilterRows(DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread item)
		{

			try
			{
				var t = item.OriginalRow;
				var data = (PseudoComNotice)t;

				if (data == null)
					return;
				if (data.ObjectName == null)
					return;

				// Single quotes are doubled so the name stays one criteria literal. For example,
				// O'Brien becomes 'O''Brien'.
				GridControlNotes.FilterString = "ObjectName = '" + data.ObjectName.Replace("'", "''") + "'";
			}
			catch (Exception ex)
			{
				var msg = ExceptionHelper.GetCustomMessage(ex);
				MessageBox.Show(msg, "Error");
			}
		}

		/// <summary>
		/// Runs for every OData request, so the token is read at request time rather than when the
		/// container was built.
		/// </summary>
		private void OnBuildingRequest(object sender, Microsoft.OData.Client.BuildingRequestEventArgs e)
		{
			e.Headers.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);
		}
		#region Buttons Events
		//saving memo text
		private async void ElementInsertButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{  //chcek permissions
				// A note on a document is checked against the document's containing folder.
				// Otherwise the view model's folder id is used.
				ComFolder selectedFolder = null;
				if (this._vm.ComDocumentId != null)
				{
					ComDocument d = await RepositoryServer.GetComDocument_ById(_vm.CompanyId, this._vm.ComDocumentId.Value);
					ComFolder t = await  RepositoryServer.GetFolder(this._vm.CompanyId, d.ComFolderId, "", "");

					selectedFolder = t;
				}
				else {
					ComFolder t = await RepositoryServer.GetFolder(this._vm.CompanyId, this._vm.ComFolderId.Value, "", "");

					selectedFolder = t;
				}
				// The allowed operations come back as one comma-separated string of numeric
				// permission ids. Matching is exact string equality, so "2,5" splits into "2" and
				// "5", and a padded " 5" would not match.
				var task = Task.Run(() => { return RepositoryServer.GetAllowedOperations_ByFolderId(_vm.CompanyId, selectedFolder.Id); });
				var tmp = task.Result;
				var ops = tmp.Split(',').ToList();
				if (!ops.Any(o => o == ((int)ComPermissionEnum.Edit).ToString()))
				{
					// The enum name becomes the exception message, and the catch below turns it
					// into user text through ExceptionHelper.
					throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
				}

				//check null
				if (selectedFolder != null)
				{
					// Root, settings and table-favorite folders cannot hold notes, so the save
					// stops with a message instead of an error.
					if (selectedFolder.FolderKind == (int)FolderKindEnum.Root ||
						selectedFolder.FolderKind == (int)FolderKindEnum.Settings ||
						selectedFolder.FolderKind == (int)FolderKindEnum.TableFavorite)
					{
						MessageBox.Show("Select a folder to create note!", null, MessageBoxButton.OK,
							MessageBoxImage.Information);
						return;
					}
				}

				if (string.IsNullOrEmpty(_vm.MemoText))
				{
					MessageBox.Show("Memotext is required!", null, MessageBoxButton.OK,
					   MessageBoxImage.Information);
					return;
				}
				// On success the view model's ComNote carries the new id.
				bool flg = await _vm.AddComNoteMemo();

				if (flg)
				{
					ComNoteId = _vm.ComNote.Id;
					// The new note is selected at row 0 and scrolled into view after the reload.
					comNotesSource.Refresh();
					GridControlNotes.SelectItem(0);
					this.GridControlNotes.View.ScrollIntoView(0);

					// Index 0 is the notes list, which is where the new note belongs.
					rdoOperationType.SelectedIndex = 0;
					SetDateTimeHeader();

				}
			}
			catch (Exception ex)
			{
				// Discards entity changes still pending in the company's local context, so a
				// failed add is not saved later by another operation.
				RepositoryContext.RejectChanges(_vm.CompanyId);
				var msg = ExceptionHelper.GetCustomMessage(ex);
				MessageBox.Show(msg, "Error");
			}
			finally
			{
				// Runs on every path, including the early returns, so the wait indicator is always
				// cleared.
				_vm.WaitIndicatorText = null;
				_vm.IsWaitIndicatorVisible = false;
			}
		}

		/// <summary>
		/// Computes unbound column values row by row from the list-source fields. Only IsGetData is
		/// handled, so edits in these columns are never written back.
		/// </summary>
		private void GridControlNotes_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
		{
			try
			{
				if (e.IsGetData)
				{
					if (e.Column.FieldName == "NoticeTypeId")
					{
						// During export the icon columns are left without a value, so image
						// objects are not written to the file.
						if (flgExport) return;
						if (e.GetListSourceFieldValue("NoticeType") == null || e.GetListSourceFieldValue("NoticeType").ToString() == "")
						{
							e.Value = null;
							return;
						}


						// Type 1 gets the notes image, type 3 the reminder icon and type 4 no
						// icon. Any other value, such as 2, falls through to the announcement
						// icon.
						var noticeType = Convert.ToInt32(e.GetListSourceFieldValue("NoticeType"));
						if (noticeType == 1)  //notes
						{
							e.Value = new BitmapImage(new Uri("/Nordetra;component/Images/custom/custom notes.png", UriKind.Relative));
							return;
						}
						if (noticeType == 3)  //reminders
						{
							e.Value =
										new DXImageExtension()
										{ Image = new DXImageConverter().ConvertFrom("Reminder_16x16.png") as DXImageInfo }
											.ProvideValue(null) as ImageSource;
							return;
						}
						if (noticeType == 4)  //task
						{
							e.Value = null;
							return;
						}
						e.Value =
									new DXImageExtension()
									{ Image = new DXImageConverter().ConvertFrom("Announcement_16x16.png") as DXImageInfo }
										.ProvideValue(null) as ImageSource;
						return;
					}
					if (e.Column.FieldName == "ObjectIcon")
					{
						if (flgExport) return;
						if (e.GetListSourceFieldValue("ObjectKind") == null || e.GetListSourceFieldValue("ObjectKind").ToString() == "")
						{
							return;
						}
						// A folder row whose ObjectId equals the MyFavorites setting gets no icon.
						if (e.GetListSourceFieldValue("ObjectKind").ToString() == ((int)FileSystemObjectsEnum.Folder).ToString() && e.GetListSourceFieldValue("ObjectId").ToString() == ((long)FolderSettingEnum.MyFavorites).ToString())
						{
							return;
						}

						// A custom icon from the local icon cache takes priority. Dual-state icons
						// show their closed bitmap.
						if (e.GetListSourceFieldValue("ComIconId") != null)
						{
							var icon = Convert.ToInt32(e.GetListSourceFieldValue("ComIconId"));
							var data = RepositoryLocal.GetComIconById(_vm.CompanyId, icon);
							if (data != null)
							{
								if (data.IsDualState != true)
								{
									e.Value = data.Bitmap;

								}
								else
								{
									e.Value = data.BitmapClose;
								}


							}

						}
						else  //look for doc class icon
						{
							// Without a custom icon, a document class whose action on modification
							// is NewTask shows the task icon. Any other class gets the icon
							// registered for the ObjectName's file extension.
							var docClassId = Convert.ToInt32(e.GetListSourceFieldValue("ComDocumentClassId"));
							var docClass = RepositoryLocal.GetComDocumentClass_ById(_vm.CompanyId, docClassId);
							if (docClass.ActionOnModification == (int)DocumentClassActionOnModificationEnum.NewTask)
							{
								e.Value =
											new DXImageExtension()
											{ Image = new DXImageConverter().ConvertFrom("BOTask_16x16.png") as DXImageInfo }
												.ProvideValue(null) as ImageSource;
							}
							else
							{

								var fn = Convert.ToString(e.GetListSourceFieldValue("ObjectName"));
								e.Value = FileIconManager.FindIconForFilename(fn, false);
							}
						}




					}
					else if (e.Column.FieldName == "DocumentSizePretty")
					{
						if (e.GetListSourceFieldValue("DocumentSize") == null || e.GetListSourceFieldValue("DocumentSize").ToString() == "")
						{
							return;
						}
						// For example, a DocumentSize of 2048 becomes its human-readable form
						// through ToPrettySize. A null or empty size leaves the cell blank.
						e.Value = Convert.ToInt64(e.GetListSourceFieldValue("DocumentSize")).ToPrettySize();
					}

					else if (e.Column.FieldName == "Attachment")
					{
						// Rows with attachments get the attach icon. Other rows get the file-type
						// icon for their Name.
						if (Convert.ToBoolean(e.GetListSourceFieldValue("HasAttachments")))
						{
							e.Value =
									new DXImageExtension()
									{ Image = new DXImageConverter().ConvertFrom("Attach_16x16.png") as DXImageInfo }
										.ProvideValue(null) as ImageSource;
						}
						else
						{
							var fn = Convert.ToString(e.GetListSourceFieldValue("Name"));
							e.Value = FileIconManager.FindIconForFilename(fn, false);

						}

					}

					else if (e.Column.FieldName == "Notes")
					{
						if (!Convert.ToBoolean(e.GetListSourceFieldValue("HasNotes")))
														{
							e.Value = null;
							return;

						}
						e.Value =
									new DXImageExtension()
									{ Image = new DXImageConverter().ConvertFrom("BONote_16x16.png") as DXImageInfo }
										.ProvideValue(null) as ImageSource;
						return;
					}

				}
			}
			catch (Exception ex)
			{
				// This handler runs for each cell it computes, so the error box appears for every
				// cell whose calculation fails.
				string msg = ExceptionHelper.GetCustomMessage(ex);
				MessageBox.Show(msg, "Error");
			}

		}
		//showing memotext
		private void GridControlNotes_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
		{
			try
			{

				var selectedItem = GridControlNotes.GetFocusedRow();
				if (selectedItem == null)
					return;
				// A placeholder shows while instant feedback is still fetching the row, and it has
				// no data to display yet.
				if (selectedItem is DevExpress.Data.NotLoadedObject)
					return;
				var t = ((DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)selectedItem).OriginalRow;
				var data = (PseudoComNotice)t;

				// A task row shows its ObjectName in the memo viewer, while every other type shows
				// its MemoText.
				if (data.NoticeType == 4) //if it is task
				{
					_vm.MemoTextToView = data.ObjectName;
				}
				else
				{
					_vm.MemoTextToView = data.MemoText;

				}

			}
			catch (Exception ex)
			{
				var msg = ExceptionHelper.GetCustomMessage(ex);
				MessageBox.Show(msg, "Error");
			}
		}
		//closing windows
		private void ElementCloseButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// When the user answers Yes, the memo is cleared before DialogResult is set.
				// Without that step the Closing handler would see pending text and cancel the
				// close.
				if (!string.IsNullOrEmpty(_vm.MemoText))
				{
					var result =
						System.Windows.Forms.MessageBox.Show(
							"Closing the winodw willl discard your memotext! Do you want to close it?", "Error",
							System.Windows.Forms.MessageBoxButtons.YesNo);
					if (result == System.Windows.Forms.DialogResult.Yes)
					{
						_vm.MemoText = string.Empty;
						// Setting DialogResult closes the window and reports true to the
						// ShowDialog caller.
						DialogResult = true;
					}
				}
				else
				{
					DialogResult = true;
				}
			}
			catch (Exception ex)
			{
				string msg = ExceptionHelper.GetCustomMessage(ex);
				MessageBox.Show(msg, "Error");
			}

		}
		//cannot close while memo text is pending
		private void MaintainNoteView_Closing(object sender, CancelEventArgs e)
		{
			try
			{
				// Every close path is blocked while memo text is pending, including the title bar,
				// the keyboard and the view model's close request.
				if (!string.IsNullOrEmpty(_vm.MemoText))
				{
					MessageBox.Show("Kindly complete the operation before closing this window");
					e.Cancel = true;
				}
			}
			catch (Exception ex)
			{
				string msg = ExceptionHelper.GetCustomMessage(ex);
				MessageBox.Show(msg, "Error");
			}

		}

		/// <summary>
		/// Uses the same folder resolution, Edit permission check and folder-kind check as the note
		/// save, and then hands the typed memo to the notification dialog.
		/// </summary>
		private async void ElementNotificationButton_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{     //chcek permissions
				ComFolder selectedFolder = null;
				if (this._vm.ComDocumentId != null)
				{
					ComDocument d = await RepositoryServer.GetComDocument_ById(_vm.CompanyId, this._vm.ComDocumentId.Value);
					ComFolder t = await RepositoryServer.GetFolder(this._vm.CompanyId, d.ComFolderId, "", "");

					selectedFolder = t;
				}
				else {
					ComFolder t = await RepositoryServer.GetFolder(this._vm.CompanyId, this._vm.ComFolderId.Value, "", "");

					selectedFolder = t;
				}
				var task = Task.Run(() => { return RepositoryServer.GetAllowedOperations_ByFolderId(_vm.CompanyId, selectedFolder.Id); });
				var tmp = task.Result;
				var ops = tmp.Split(',').ToList();
				if (!ops.Any(o => o == ((int)ComPermissionEnum.Edit).ToString()))
				{
					throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
				}

				//check null
				if (selectedFolder != null)
				{
					if (selectedFolder.FolderKind == (int)FolderKindEnum.Root ||
						selectedFolder.FolderKind == (int)FolderKindEnum.Settings ||
						selectedFolder.FolderKind == (int)FolderKindEnum.TableFavorite)
					{
						MessageBox.Show("Select a folder to create notification!", null, MessageBoxButton.OK,
							MessageBoxImage.Information);
						return;
					}
				}
				// A null id makes the dialog create a new notification, and the memo text becomes
				// its starting content.
				MaintainNotificationView frm = new MaintainNotificationView(_vm.CompanyId, null, _vm.ComDocumentId,
					_vm.ComFolderId, _vm.MemoText, true);
				frm.Owner = null;
				var r = frm.ShowDialog();
				if (r == true)
				{
					// The child dialog's new id is stored here, just as the note save stores its
					// note id.
					ComNoteId = frm.ComNotificationId;
					comNotesSource.Refresh();
					GridControlNotes.SelectItem(0);
					GridControlNotes.View.ScrollIntoView(0);

					// The memo has been handed to the child dialog, so it is cleared here.
					// Otherwise the Closing handler would keep the window open.
					_vm.MemoText = string.Empty;
					// Index 1 switches the list to notifications, where the new item appears.
					rdoOperationType.SelectedIndex = 1;
					SetDateTimeHeader();


				}
				else { return; }


			}


			catch (Exception ex)
			{
				var msg = ExceptionHelper.GetCustomMessage(ex);
				MessageBox.Show(msg, "Error");
			}


		}

		/// <summary>
		/// Mirrors the notification button, but opens the reminder dialog and then switches the
		/// selector to index 2.
		/// </summary>
		private async void ElementReminderButton_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{

				//chcek permissions
				ComFolder selectedFolder = null;
				if (this._vm.ComDocumentId != null)
				{
					ComDocument d = await RepositoryServer.GetComDocument_ById(_vm.CompanyId, this._vm.ComDocumentId.Value);
					ComFolder t = await RepositoryServer.GetFolder(this._vm.CompanyId, d.ComFolderId, "", "");

					selectedFolder = t;
				}
				else {
					ComFolder t = await RepositoryServer.GetFolder(this._vm.CompanyId, this._vm.ComFolderId.Value, "", "");

					selectedFolder = t;
				}
				var task = Task.Run(() => { return RepositoryServer.GetAllowedOperations_ByFolderId(_vm.CompanyId, selectedFolder.Id); });
				var tmp = task.Result;
				var ops = tmp.Split(',').ToList();
				if (!ops.Any(o => o == ((int)ComPermissionEnum.Edit).ToString()))
				{
					throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
				}

				//check null
				if (selectedFolder != null)
				{
					if (selectedFolder.FolderKind == (int)FolderKindEnum.Root ||
						selectedFolder.FolderKind == (int)FolderKindEnum.Settings ||
						selectedFolder.FolderKind == (int)FolderKindEnum.TableFavorite)
					{
						MessageBox.Show("Select a folder to create reminder!", null, MessageBoxButton.OK,
							MessageBoxImage.Information);
						return;
					}
				}
				MaintainReminderView frm = new MaintainReminderView(_vm.CompanyId, null, _vm.ComDocumentId, _vm.ComFolderId, _vm.MemoText, true);
				frm.Owner = null;
				var r = frm.ShowDialog();
				if (r == true)
				{
					ComNoteId = frm.ComReminderId;
					comNotesSource.Refresh();
					GridControlNotes.SelectItem(0);
					GridControlNotes.View.ScrollIntoView(0);

					_vm.MemoText = string.Empty;
					rdoOperationType.SelectedIndex = 2;
					SetDateTimeHeader();
				}
				else { return; }
			}
			catch (Exception ex)
			{
				var msg = ExceptionHelper.GetCustomMessage(ex);
				MessageBox.Show(msg, "Error");
			}
		}

		/// <summary>
		/// Opens the editor that matches the row's type. Notes, reminders and tasks open without
		/// blocking this window, while notifications open modally.
		/// </summary>
		private void TableView_OnRowDoubleClick(object sender, RowDoubleClickEventArgs e)
		{
			var selectedItem = GridControlNotes.CurrentItem;
			if (selectedItem == null)
				return;
			if (selectedItem is DevExpress.Data.NotLoadedObject)
				return;
			var t = ((DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)selectedItem).OriginalRow;
			if (t == null) return;
			var data = (PseudoComNotice)t;

			if (data.NoticeType == (int)NoticeTypeEnum.Note)
			{
				// For example, a row with ObjectKind Document and ObjectId 17 gives docid 17 and
				// folderid null, and a folder row gives the reverse.
				var docid = data.ObjectKind == (int)FileSystemObjectsEnum.Document ? data.ObjectId : (long?)null;
				var folderid = data.ObjectKind == (int)FileSystemObjectsEnum.Folder ? data.ObjectId : (long?)null;
				NoteContentView frm = new NoteContentView(_vm.CompanyId, data.ComNoteId, docid, folderid, null, false);
				frm.Owner = null;
				frm.Show();
			}
			else if (data.NoticeType == (int)NoticeTypeEnum.Reminder)
			{
				var docid = data.ObjectKind == (int)FileSystemObjectsEnum.Document ? data.ObjectId : (long?)null;
				var folderid = data.ObjectKind == (int)FileSystemObjectsEnum.Folder ? data.ObjectId : (long?)null;
				MaintainReminderView frm = new MaintainReminderView(_vm.CompanyId, data.ComReminderId, docid, folderid, null, false);
				frm.Owner = null;
				frm.Show();
			}
			else if (data.NoticeType == (int)NoticeTypeEnum.Notification)
			{
				var docid = data.ObjectKind == (int)FileSystemObjectsEnum.Document ? data.ObjectId : (long?)null;
				var folderid = data.ObjectKind == (int)FileSystemObjectsEnum.Folder ? data.ObjectId : (long?)null;
				MaintainNotificationView frm = new MaintainNotificationView(_vm.CompanyId, data.ComNotificationId, docid, folderid, null, true);
				var r = frm.ShowDialog();
				if (r == true) //notification saved
				{
					return;
				}


			}
			else if (data.NoticeType == (int)NoticeTypeEnum.Task)
			{
				var docid = data.ObjectKind == (int)FileSystemObjectsEnum.Document ? data.ObjectId : (long?)null;
				var folderid = data.ObjectKind == (int)FileSystemObjectsEnum.Folder ? data.ObjectId : (long?)null;
				// The task window receives the row's document id.
				VeltevikTaskWindow frm = new VeltevikTaskWindow(_vm.CompanyId, docid.Value);
				frm.Show();

			}

			return;
		}

		#endregion


		/// <summary>
		/// The user picks a live folder, and the view model switches to folder mode with no
		/// document selected. The task button is shown again because a folder is now the target.
		/// </summary>
		private async void BrowseButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				FolderSelectorView dlg = new FolderSelectorView(_vm.CompanyId, ObjectStatesEnum.Live, null, null);
				var result = dlg.ShowDialog();
				if (result == true)
				{
					ElementTaskButton.Visibility = Visibility.Visible;
					var c = await RepositoryComFolder.FetchFolder(_vm.CompanyId, dlg.SelectedFolderId.Value, "", "");

					_vm.ComFolderId = c.Id;
					_vm.ObjectKind = (int)FileSystemObjectsEnum.Folder;
					_vm.ComDocumentId = null;
					if (c.Id != (long)FolderSettingEnum.MyFavorites)
					{
						// MyFavorites shows no location path, while any other folder shows its
						// NamePath.
						_vm.Location = c.NamePath;
					}
					else
					{
						_vm.Location = null;
					}
					GridControlNotes.ItemsSource = null;
					// The selected item's text is compared case-insensitively. For example,
					// "Reminders" maps to Reminder, and any text that matches none of the three
					// names falls back to Note.
					var operationType = (((ListBoxEditItem)rdoOperationType.SelectedItem).Content.ToString());
					NoticeTypeEnum noticeTypeEnum = NoticeTypeEnum.Note;
					if (operationType.ToString().ToLower() == "reminders")
					{
						noticeTypeEnum = NoticeTypeEnum.Reminder;
					}
					else if (operationType.ToString().ToLower() == "notifications")
					{
						noticeTypeEnum = NoticeTypeEnum.Notification;
					}
					else if (operationType.ToString().ToLower() == "tasks")
					{
						noticeTypeEnum = NoticeTypeEnum.Task;
					}
					getNoticeData(_vm.CompanyId, _vm.ObjectKind,
					  noticeTypeEnum);
				}
			}
			catch (Exception ex)
			{
				var msg = ExceptionHelper.GetCustomMessage(ex);
				MessageBox.Show(msg, "Error");

			}
		}
		/// <summary>
		/// Maps the selector's new text to a notice type in the same way as BrowseButton_Click. The
		/// headers are set before the grid reloads.
		/// </summary>
		private void rdoOperationType_EditValueChanged(object sender, EditValueChangedEventArgs e)
		{
			var selectedNoticeType = e.NewValue;
			NoticeTypeEnum noticeTypeEnum = NoticeTypeEnum.Note;
			if (selectedNoticeType.ToString().ToLower() == "reminders")
			{
				noticeTypeEnum = NoticeTypeEnum.Reminder;
			}
			else if (selectedNoticeType.ToString().ToLower() == "notifications")
			{
				noticeTypeEnum = NoticeTypeEnum.Notification;
			}
			else if (selectedNoticeType.ToString().ToLower() == "tasks")
			{
				noticeTypeEnum = NoticeTypeEnum.Task;
			}
			SetDateTimeHeader();
			getNoticeData(_vm.CompanyId, _vm.ObjectKind,
				noticeTypeEnum);
		}

		/// <summary>
		/// Creating a task requires the AddItems permission rather than Edit. The target is always
		/// the view model's folder, because Init hides this button for documents.
		/// </summary>
		private async void ElementTaskButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var selectedFolder = await RepositoryComFolder.FetchFolder(_vm.CompanyId, _vm.ComFolderId.Value, "", "");
				//check permission for selected object
				var task = Task.Run(() => { return RepositoryServer.GetAllowedOperations_ByFolderId(_vm.CompanyId, selectedFolder.Id); });
				var tmp = task.Result;
				var ops = tmp.Split(',').ToList();
				if (!ops.Any(o => o == ((int)ComPermissionEnum.AddItems).ToString()))
				{
					throw new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
				}

				//check folder kind
				if (selectedFolder.FolderKind == (int)FolderKindEnum.Root ||
					selectedFolder.FolderKind == (int)FolderKindEnum.Settings ||
					selectedFolder.FolderKind == (int)FolderKindEnum.TableFavorite)
				{
					MessageBox.Show("Select a folder to create task!", null, MessageBoxButton.OK,
						MessageBoxImage.Information);
					return;
				}
				MaintainTaskDocumentView frm = new MaintainTaskDocumentView(_vm.CompanyId, _vm.ComFolderId.Value, _vm.ComDocumentId, _vm.MemoText);
				frm.Owner = null;
				var r = frm.ShowDialog();
				if (r == true)
				{
					ComNoteId = frm.ComTaskId;
					comNotesSource.Refresh();
					GridControlNotes.SelectItem(0);
					GridControlNotes.View.ScrollIntoView(0);
					_vm.MemoText = string.Empty;

					// Index 3 shows the task list, where the new task appears.
					rdoOperationType.SelectedIndex = 3;

					SetDateTimeHeader();

				}
			}
			catch (Exception ex)
			{
				var msg = ExceptionHelper.GetCustomMessage(ex);
				MessageBox.Show(msg, "Error");
			}

		}

		/// <summary>
		/// True only while an export is running. The unbound-column handler reads it to leave the
		/// icon cells empty.
		/// </summary>
		private bool flgExport = false;
		/// <summary>
		/// The extension checks rely on substring matching, so their order matters. For example,
		/// "a.xlsx" contains ".xls" but fails the second branch because of its exclusion, and then
		/// matches the third. A name typed with .pdf reaches the PDF branch, and any other
		/// extension is refused.
		/// </summary>
		private void BarButtonExportSearchResult_ItemClick(object sender, ItemClickEventArgs e)
		{
			try
			{
				flgExport = true;
				SaveFileDialog d = new SaveFileDialog();
				d.Filter = "Data Files (*.csv)|*.csv|Execl files (*.xls)|*.xls;*.xlsx";
				// AddExtension appends .csv only when the typed name has no extension.
				d.DefaultExt = "csv"; // Default file extension
				d.AddExtension = true;
				if (d.ShowDialog() == true)
				{
					if (System.IO.Path.GetExtension(d.FileName).Contains(".csv"))
					{
						DevExpress.XtraPrinting.CsvExportOptions opt = new DevExpress.XtraPrinting.CsvExportOptions();
						opt.SkipEmptyColumns = true;
						opt.SkipEmptyRows = true;
						// Best fit is turned on before the CSV export writes the table.
						this.tableDiary.AllowBestFit = true;
						tableDiary.ExportToCsv(d.FileName, opt);
					}
					else if (System.IO.Path.GetExtension(d.FileName).Contains(".xls") && !System.IO.Path.GetExtension(d.FileName).Contains(".xlsx"))
					{
						DevExpress.XtraPrinting.XlsExportOptionsEx optOrder = new DevExpress.XtraPrinting.XlsExportOptionsEx();
						this.tableDiary.ExportToXls(d.FileName, optOrder);
					}
					else if (System.IO.Path.GetExtension(d.FileName).Contains(".xlsx"))
					{
						DevExpress.XtraPrinting.XlsxExportOptionsEx opt = new DevExpress.XtraPrinting.XlsxExportOptionsEx();
						tableDiary.ExportToXlsx(d.FileName, opt);

					}
					else if (System.IO.Path.GetExtension(d.FileName).Contains(".pdf"))
					{
						DevExpress.XtraPrinting.PdfExportOptions opt = new DevExpress.XtraPrinting.PdfExportOptions();
						tableDiary.ExportToPdf(d.FileName, opt);
					}
					else
					{
						MessageBox.Show("The given extension is not allowed to export data.");
						return;
					}

					// Opens the exported file with the program the shell associates with its
					// extension.
					Process.Start(d.FileName);
				}
			}
			catch (Exception ex)
			{
				string msg = ExceptionHelper.GetCustomMessage(ex);
				MessageBox.Show(msg, "Error");
			}
			finally
			{
				// Reset in finally so icons come back even if the export fails.
				flgExport = false;
			}
		}

		/// <summary>
		/// Exposes the view model's folder id. BrowseButton_Click can change it to a different
		/// folder while the window is open.
		/// </summary>
		public long? ComFolderId
		{
			get { return _vm.ComFolderId; }
		}


		public long? ComDocumentId
		{
			get { return _vm.ComDocumentId; }
		}

		#region Column headers for notes, notifications, reminders and tasks
		/// <summary>
		/// Relabels the shared columns for the selected type. Reminders show RemindOn, tasks show
		/// DueDate and hide the memo column, and notes and notifications show CreationDate and
		/// CreatedBy. Any index outside 0 to 3 leaves the headers unchanged.
		/// </summary>
		private void SetDateTimeHeader()
		{
			if (rdoOperationType.SelectedIndex == 2) //reminder is selected
			{
				DateTimeColumn.Header = "RemindOn";
				UserColumn.Header = "Owner";
				MemoTextColumn.Visible = true;
			}
			if (rdoOperationType.SelectedIndex == 3) //task is selected
			{
				DateTimeColumn.Header = "DueDate";
				UserColumn.Header = "Owner";
				MemoTextColumn.Visible = false;
			}
			if (rdoOperationType.SelectedIndex == 0) //Note is selected
			{
				DateTimeColumn.Header = "CreationDate";
				UserColumn.Header = "CreatedBy";
				MemoTextColumn.Visible = true;
			}
			if (rdoOperationType.SelectedIndex == 1) //Notification is selected
			{
				DateTimeColumn.Header = "CreationDate";
				UserColumn.Header = "CreatedBy";
				MemoTextColumn.Visible = true;
			}
		}

		#endregion
	}
}
