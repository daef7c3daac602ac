/*
 * Drives a company maintenance dialog: it creates or edits a company record, manages the company's
 * users, groups and the links between them, grants or revokes folder permissions, creates archive
 * databases and lists or ends active user sessions. Each button, grid and tab handler calls into
 * the MaintainCompanyViewModel held in _vm, or straight into the repository classes, then
 * refreshes the matching grid. The user-group and group-user checkbox grids keep a cached list of
 * link rows in userGroupsDb or groupUsersDb, and their unbound columns read those lists, so each
 * list must be reloaded before its grid is refreshed. Long operations disable the window and show
 * the view model's wait indicator, and a finally block undoes both. Tab data loads lazily on first
 * selection, and the permissions tab rebuilds its folder tree control each time it is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Microsoft.Win32;
using NHotkey;
using NHotkey.Wpf;
using Nordetra.Extensions;
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Views.Main.TreeViewHelpers;
using Breeze.Sharp;

namespace Nordetra.Views.Admin
{
    public partial class MaintainCompanyView : DXWindow
    {
        /// <summary>
        /// View model shared by every handler and used as DataContext; it is created in the
        /// constructor before any event can fire, so handlers use it without a null check.
        /// </summary>
        public readonly MaintainCompanyViewModel _vm;
        /// <summary>
        /// Folder tree shown on the permissions tab; it stays null until that tab is first selected
        /// and is released and cleared when the window closes.
        /// </summary>
        private FolderHierarchyView folderHierarchyView = null;

        /// <summary>
        /// Id of the company after a successful create or save, stored on the public field where
        /// the code that opened the dialog can read it.
        /// </summary>
        public long? CurrentCompanyId = null;

        /// <summary>
        /// Wires the view model's close request and the user and group commands before DataContext
        /// is set, then starts loading the company and hooks Loaded to hide the title-bar close
        /// button.
        /// </summary>
        public MaintainCompanyView(long? mstCompanyId)
        {
            InitializeComponent();

            _vm = new MaintainCompanyViewModel();
            // Setting DialogResult closes the window when it was shown with ShowDialog; WPF throws
            // if it was shown another way.
            _vm.OnRequestClose += (s, e) => DialogResult = false;
            _vm.ShowComUser =new DelegateCommand<ComUser>(ShowComUser);
            _vm.ShowComGroup = new DelegateCommand<ComGroup>(ShowComGroup);
            DataContext = _vm;
            
            // Init is async void and is not awaited, so the constructor returns while the company
            // data is still loading.
            Init(mstCompanyId);

            base.Loaded += Form_Loaded;

        }

        /// <summary>
        /// Finds the DXWindow close button by its part name and hides it, making it invisible and
        /// unclickable, so the dialog's own buttons are the visible way to leave it.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            var button = (System.Windows.Controls.Button)DevExpress.Xpf.Core.Native.LayoutHelper.FindElementByName(this, DXWindow.ButtonParts.PART_CloseButton.ToString());
            button.IsHitTestVisible = false;
            button.Opacity = 0;

        }
        
        /// <summary>
        /// Loads the company through the view model; a null id is passed straight through, and any
        /// failure is shown as a message instead of escaping from this async void method.
        /// </summary>
        public async void Init(long? mstCompanyId)
        {
         
            try
            {
                await _vm.Init(mstCompanyId);
                // Show permission selector if company alread created
                if (mstCompanyId != null)
                {
                    // The permission command is set only after loading finishes and only for an
                    // existing company, so for a new company it stays unset.
                    _vm.ShowRolebasedPermissionView = new DelegateCommand<PseudoComFolderRole>(ShowRolebasedPermissionView);
                }
            }
            catch (Exception e)
            {
                string msg = ExceptionHelper.GetCustomMessage(e);

                System.Windows.MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Opens the group editor modally for the clicked group, then reloads the groups, since
        /// changes made in the other window are not reported back here.
        /// </summary>
        public async void ShowComGroup(ComGroup item)
        {
            MaintainGroupView newWin = null;

            try
            {
                // Owner makes the editor an owned window of this dialog, so it stays above it
                // while open.
                newWin = new MaintainGroupView(_vm.MstCompany.Id, item.Name)
                {
                    Owner = Window.GetWindow(this)
                };
                // ShowDialog blocks here until the editor closes, so the reload below sees what
                // the editor saved.
                newWin.ShowDialog();
                // The owner link is cleared once the editor has closed.
                newWin.Owner = null;

                // calls everytime because viewmodel cannot be called from another window
                await _vm.InitGroups(true);
                
                // After InitGroups the grid data is refreshed and Groups change is raised so
                // bindings re-read the collection.
                ElementGroupsGrid.RefreshData();
                _vm.RaisePropertyChanged("Groups");
                // Tries to reselect the group that was opened, so the user keeps their place in
                // the list.
                ElementGroupsGrid.CurrentItem = item;  
            }
            catch (Exception e)
            {
                string msg = ExceptionHelper.GetCustomMessage(e);

                System.Windows.MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Same flow as ShowComGroup for a user: modal MaintainUserView, then InitUsers, grid
        /// refresh, change notice and reselection of the edited user.
        /// </summary>
        public async void ShowComUser(ComUser item)
        {
            MaintainUserView usersView = null;

            try
            {
                usersView = new MaintainUserView(_vm.MstCompany.Id, item.UserName)
                {
                    Owner = Window.GetWindow(this)
                };
                usersView.ShowDialog();
                usersView.Owner = null;

                // calls everytime because viewmodel cannot be called from another window
                await _vm.InitUsers(true);
                
                ElementUsersGrid.RefreshData();
                _vm.RaisePropertyChanged("Users");
                ElementUsersGrid.CurrentItem = item;
            }
            catch (Exception e)
            {
                string msg = ExceptionHelper.GetCustomMessage(e);
                System.Windows.MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Creates the company: entity validation runs first, then required-text checks on name and
        /// abbreviation, and only when both pass does it call CreateCompany and record the new id.
        /// </summary>
        private async void ElementInsertButton_Click(object sender, RoutedEventArgs e)
        {
            

            try
            {
                // The window is disabled during the whole operation; the finally block re-enables
                // it even on the early returns below, because a return inside try still runs
                // finally.
                IsEnabled = false;


                // Breeze entity validation collects every rule failure so all messages appear in
                // one box, one per line.
                List<ValidationError> errors = _vm.MstCompany.EntityAspect.Validate().ToList();
                string errorDescription = "";
                if (errors.Count > 0)
                {
                    foreach (var error in errors)
                    {
                        errorDescription += error.Message + "\n";
                    }
                    System.Windows.MessageBox.Show(this, errorDescription, "Validation Errors");
                    return;
                }
                else
                {
                    // The manual checks run only when entity validation passed; Trim plus
                    // IsNullOrWhiteSpace treats a name of only spaces as missing.
                    if (string.IsNullOrWhiteSpace(_vm.MstCompany.Name.Trim()))
                    {
                        errorDescription += "Company name  is required.\n";
                    }
                    
                    if (string.IsNullOrWhiteSpace(_vm.MstCompany.Abbreviation.Trim()))
                    {
                        errorDescription += "Company abbreviation is required.\n";
                    }


                    // Both missing-field messages are accumulated first so the user sees them
                    // together.
                    if (!string.IsNullOrWhiteSpace(errorDescription))
                    {
                        System.Windows.MessageBox.Show(this, errorDescription, "Validation Errors");
                        return;
                    }
                }

    
                _vm.WaitIndicatorText = "Creating Company...";
                _vm.IsWaitIndicatorVisible = true;


                // CurrentCompanyId is read from the entity after CreateCompany returns, so it
                // carries whatever id the entity holds at that point.
                bool result = await _vm.CreateCompany();
                CurrentCompanyId = _vm.MstCompany.Id;
              

            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
              
            }
        }

        /// <summary>
        /// Closing with true tells the opener the dialog ended through its Close button rather than
        /// Cancel.
        /// </summary>
        private void ElementCloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ElementEditButton_OnClick(object sender, RoutedEventArgs e)
        {
            _vm.EditRecord();
        }

        /// <summary>
        /// Saves edits to an existing company; validation failures stop the save before the wait
        /// indicator is shown, so nothing needs hiding on that path.
        /// </summary>
        private async void ElementSaveButton_OnClick(object sender, RoutedEventArgs e)
        {

            List<ValidationError> errors = _vm.MstCompany.EntityAspect.Validate().ToList();
            if (errors.Count() > 0)
            {
                string errorDescription = "";
                foreach (var error in errors)
                {
                    errorDescription += error.Message + "\n";
                }
                System.Windows.MessageBox.Show(this, errorDescription, "Validation Error");
                return;
            }

            _vm.WaitIndicatorText = "Saving...";
            _vm.IsWaitIndicatorVisible = true;
            try
            {


                // CurrentCompanyId is set only when SaveChanges completes without throwing.
                await _vm.SaveChanges();
                CurrentCompanyId = _vm.MstCompany.Id;
                
           
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
            // This line runs after the catch as well as after success, because the catch shows the
            // message and does not rethrow.
            _vm.IsWaitIndicatorVisible = false;
        }
        
        /// <summary>
        /// Starts a new company record in the same window.
        /// </summary>
        private void ElementNewButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The three child collections are emptied before NewRecord so the grids do not
                // keep showing the previous company's users, groups and links.
                _vm.Users.Clear();
                _vm.Groups.Clear();
                _vm.UserGroups.Clear();

                _vm.NewRecord();

            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);

                System.Windows.MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// CancelChanges is called before either branch; MaintainCompanyView_OnClosing refuses to
        /// close while RepositoryContext.HasChanges() is true, so in New mode the pending changes
        /// are cancelled before DialogResult closes the window.
        /// </summary>
        private void ElementCancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            _vm.CancelChanges();
            // In any mode other than New or Edit only CancelChanges runs.
            if (_vm.PrimaryModeOfOperation == "New")
            {
                DialogResult = false;
            }
            else if (_vm.PrimaryModeOfOperation == "Edit")
            {
                _vm.PrimaryModeOfOperation = "View";
                // Edit mode returns to View and reloads the company; the null-conditional passes
                // null to Init if there is no company.
                Init(_vm.MstCompany?.Id);
            }
        }

        /// <summary>
        /// Opens an empty user editor for this company, then rebuilds the user list from the server
        /// once the editor closes.
        /// </summary>
        private async void ElementAddUserButton_OnClick(object sender, RoutedEventArgs e)
        {
            MaintainUserView newWin = null;

            try
            {

                newWin = new MaintainUserView(_vm.MstCompany.Id, null)
                {
                    Owner = Window.GetWindow(this)
                };
                newWin.ShowDialog();

                // Get the latest list of master users
                List<MstUser> masterUsers = await RepositoryServer.GetMstUser_All();

                // Query the user list for the active company
                List<ComUser> users = await RepositoryServer.GetComUser_All(_vm.MstCompany.Id);
                // Built-in users are left out of the list, the same filter the refresh button
                // applies.
                users = users.Where(q => q.IsBuiltIn == false).ToList();

                // Repopulate the observable collection rather than assigning a new list
                _vm.Users = new ObservableCollection<ComUser>(users);

                
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Opens an empty group editor for this company, then rebuilds the group list from the
        /// server once it closes.
        /// </summary>
        private async void ElementAddGroupButton_OnClick(object sender, RoutedEventArgs e)
        {
            MaintainGroupView newWin = null;

            try
            {


                newWin = new MaintainGroupView(_vm.MstCompany.Id, null)
                {
                    Owner = Window.GetWindow(this)
                };
                newWin.ShowDialog();


                // make sure the group list in the grid is updated
                List<MstGroup> lst = await RepositoryServer.GetMstGroup_All();

                // Unlike the user list, the group list keeps every row returned for the company,
                // with no built-in filter.
                List<ComGroup> groups = await RepositoryServer.GetComGroup_All(_vm.MstCompany.Id);
                _vm.Groups = new ObservableCollection<ComGroup>(groups);

            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Reloads the company's non-built-in users into the existing Users collection.
        /// </summary>
        private async void ElementRefreshUsersButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // make sure the user list in the grid is updated
                List<MstUser> lst = await RepositoryServer.GetMstUser_All();

                List<ComUser> users = await RepositoryServer.GetComUser_All(_vm.MstCompany.Id);
                users = users.Where(q => q.IsBuiltIn == false).ToList();
                // Clearing and refilling keeps the same collection instance the grid is bound to,
                // rather than replacing it.
                _vm.Users.Clear();
                _vm.Users.AddRange(users);

            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Saves a user's active checkbox at once: checked sets RecordState to 1, unchecked to 0,
        /// then the company's pending changes are saved.
        /// </summary>
        private async void ElementUsersView_OnCellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                IsEnabled = false;
                _vm.WaitIndicatorText = "Saving data...";
                _vm.IsWaitIndicatorVisible = true;

                // Nothing is saved when the grid's current item is not a ComUser.
                if (ElementUsersGrid.CurrentItem is ComUser comUser)
                {
                    
             
                    // Convert.ToBoolean returns false for a null value, so a cleared cell takes
                    // the archived branch.
                    if (Convert.ToBoolean(e.Value))
                    {
                        comUser.RecordState = 1; //Live
                    }
                    else
                    {
                        comUser.RecordState = 0; // Archived (Disabled)
                    }



                    // SaveChanges is keyed by company id, so it saves the pending changes for this
                    // company, not just this user row.
                    var result = await RepositoryContext.SaveChanges(_vm.MstCompany.Id);

                    
                }
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }


        /// <summary>
        /// Link rows for the user currently selected in ElementUsersGrid;
        /// ElementUserGroupsGrid_OnCustomUnboundColumnData reads it to tick group checkboxes.
        /// </summary>
        List<ComUserGroup> userGroupsDb = new List<ComUserGroup>();
        /// <summary>
        /// When the selected user changes, locks group editing for administrator kinds, reloads
        /// that user's link rows and then refreshes the view model's user-group data.
        /// </summary>
        private async void ElementUsersGrid_OnCurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {

            // A null new item, as when the grid is emptied, skips the reload and keeps the
            // previous link list.
            if (e.NewItem == null)
                return;
            try
            {
                _vm.IsWaitIndicatorVisible = true;

                // System and company administrators get the group grid disabled; every other user
                // kind enables it again.
                if (e.NewItem is ComUser comUser)
                {
                    // if user is admin then disable the group edit rights for the user
                    if (comUser.UserKind == UserKindsEnum.SystemAdministrator || comUser.UserKind == UserKindsEnum.CompanyAdministrator)
                        ElementUserGroupsGrid.IsEnabled = false;
                    else
                        ElementUserGroupsGrid.IsEnabled = true;

                    // userGroupsDb must be replaced before InitUserGroups so the unbound column
                    // reads the new user's links when the grid redraws.
                    userGroupsDb = await RepositoryServer.GetComUserGroup_ByUserId(_vm.MstCompany.Id, comUser.Sid);

                }

                await _vm.InitUserGroups();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }


        /// <summary>
        /// Supplies the unbound assigned checkbox for each group row by looking the row's group id
        /// up in userGroupsDb for the current user.
        /// </summary>
        private void ElementUserGroupsGrid_OnCustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            try
            {
                // With no current user every cell is left without a value.
                ComUser itm = ElementUsersGrid.CurrentItem as ComUser;
                if (itm == null)
                    return;

                // Only reads are answered; values the grid pushes back are handled by
                // ElementUserGroupsView_OnCellValueChanging.
                if (e.IsGetData)
                {
                    if (e.Column.FieldName == nameof(ComGroup.IsGroupAssignedState))
                    {
                        // The Id field is read from the row's source, converted to int and widened
                        // to long for the match.
                        long groupId = Convert.ToInt32(e.GetListSourceFieldValue("Id"));

                        // is the user-group assigned?
                        ComUserGroup userGroup = userGroupsDb.FirstOrDefault(p => p.ComGroupId == groupId && p.ComUserSid == itm.Sid);
                        // Example: current user Sid "S1", row Id 7; a cached link with ComGroupId
                        // 7 and ComUserSid "S1" ticks the box, any other case leaves it false.
                        if (userGroup == null)
                        {
                            // grid cell will not have any value
                            e.Value = false;
                            return;
                        }

                        // else set the value to true
                        e.Value = true;
                    }
                }

            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Turns a tick in the user's group grid into a link row insert, and an untick into a
        /// ToBeDeleted mark, then saves and reloads the link list.
        /// </summary>
        private async void ElementUserGroupsView_OnCellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                IsEnabled = false;
                _vm.WaitIndicatorText = "Saving...";
                _vm.IsWaitIndicatorVisible = true;

                // Both early returns happen after the window is disabled; the finally block
                // re-enables it and hides the indicator.
                var comUser = ElementUsersGrid.CurrentItem as ComUser;
                if (comUser == null)
                    return;

                var comGroup = ElementUserGroupsGrid.CurrentItem as ComGroup;
                if (comGroup == null)
                    return;

                ComUserGroup comUserGroup;
                // Checked means the user should belong to the group, so a new link entity is
                // created for this company, user Sid and group id.
                if (Convert.ToBoolean(e.Value))
                {

                    // The checkbox is checked = add row IN SERVER DB
                    comUserGroup = RepositoryCreator.NewComUserGroup(_vm.MstCompany.Id, comUser.Sid, comGroup.Id);
                }
                else
                {
                    // ExecuteQueryLocally searches only entities already cached in the company's
                    // Breeze EntityManager, with no server call, so the link must already be
                    // loaded there to be found.
                    EntityManager em = App.EntityManagerProvider.GetCompany(_vm.MstCompany.Id);

                    EntityQuery<ComUserGroup> q = new EntityQuery<ComUserGroup>();
                    q = q.Where(p => p.ComUserSid == comUser.Sid && p.ComGroupId == comGroup.Id);
                    List<ComUserGroup> records = em.ExecuteQueryLocally(q).ToList();

                    // The checkbox is not checked = row needs to be deleted - mark for deletion
                    if (records.Count() == 0)
                        return;

                    comUserGroup = records.FirstOrDefault();
                    // Deletion is requested through the ToBeDeleted flag on the entity, which is
                    // then saved like any other change.
                    comUserGroup.ToBeDeleted = 1;
                }



                // A failed save is handled here and not shown: added or modified link entities are
                // reverted with RejectChanges so the cache no longer holds the failed change.
                try
                {
                    var result = await RepositoryContext.SaveChanges(_vm.MstCompany.Id);
                }
                catch (Exception ex)
                {

                    if (comUserGroup.EntityAspect.EntityState == EntityState.Added || comUserGroup.EntityAspect.EntityState == EntityState.Modified)
                    {
                        comUserGroup.EntityAspect.RejectChanges();
                    }
                }


                // The link list is reloaded after success or failure and the grid refreshed, so
                // the unbound checkboxes are recomputed from the reloaded list.
                userGroupsDb = await RepositoryServer.GetComUserGroup_ByUserId(_vm.MstCompany.Id, comUser.Sid);
                ElementUserGroupsGrid.RefreshData();


            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Link rows for the group currently selected in ElementGroupsGrid;
        /// ElementGroupUsersGrid_OnCustomUnboundColumnData reads it to tick user checkboxes.
        /// </summary>
        List<ComUserGroup> groupUsersDb = new List<ComUserGroup>();
        /// <summary>
        /// When the selected group changes, reloads its link rows and then the view model's
        /// group-user data, mirroring the user-side handler.
        /// </summary>
        private async void ElementGroupsGrid_OnCurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
  
            if (e.NewItem == null)
                return;

            try
            {
                _vm.IsWaitIndicatorVisible = true;
            
                if (e.NewItem is ComGroup comGroup)
                {
                    // groupUsersDb is replaced before InitGroupUsers so the unbound column sees
                    // the new group's links.
                    groupUsersDb = await RepositoryServer.GetComUserGroup_ByGroupId(_vm.MstCompany.Id, comGroup.Id);
                }

              await _vm.InitGroupUsers();



            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
            finally
            {
                _vm.IsWaitIndicatorVisible = false;
                IsEnabled = true;
            }
        }


        /// <summary>
        /// Supplies the unbound assigned checkbox for each user row by looking the row's Sid up in
        /// groupUsersDb for the current group.
        /// </summary>
        private void ElementGroupUsersGrid_OnCustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            try
            {
                ComGroup itm = ElementGroupsGrid.CurrentItem as ComGroup;
                if (itm == null)
                    return;

                if (e.IsGetData)
                {
                    if (e.Column.FieldName == nameof(ComUser.IsGroupAssignedState))
                    {
                        // Example: current group Id 4, row Sid "S2"; a cached link with ComUserSid
                        // "S2" and ComGroupId 4 gives true, otherwise false.
                        string userSid = Convert.ToString(e.GetListSourceFieldValue("Sid"));

                        // is the user-group assigned?
                        ComUserGroup userGroup = groupUsersDb.FirstOrDefault(p => p.ComUserSid == userSid && p.ComGroupId == itm.Id);
                        if (userGroup == null)
                        {
                            // grid cell will not have any value
                            e.Value = false;
                            return;
                        }

                        // else set the value to true
                        e.Value = true;
                    }
                }

            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
        }


        /// <summary>
        /// Group-side twin of ElementUserGroupsView_OnCellValueChanging: a tick inserts a link for
        /// this group and user, an untick marks the cached link ToBeDeleted, then it saves and
        /// reloads groupUsersDb.
        /// </summary>
        private async void ElementGroupUsersView_OnCellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                IsEnabled = false;
                _vm.WaitIndicatorText = "Saving...";
                _vm.IsWaitIndicatorVisible = true;

                // Returns here leave the window disabled only until the finally block runs.
                var comGroup = ElementGroupsGrid.CurrentItem as ComGroup;
                if (comGroup == null)
                    return;

                var comUser = ElementGroupUsersGrid.CurrentItem as ComUser;
                if (comUser == null)
                    return;


                

                ComUserGroup comUserGroup;
                if (Convert.ToBoolean(e.Value))
                {

                    // The checkbox is checked = add row
                    comUserGroup = RepositoryCreator.NewComUserGroup(_vm.MstCompany.Id, comUser.Sid, comGroup.Id);
                }
                else
                {
                    // The match is found only among links already cached in the company's
                    // EntityManager.
                    EntityManager em = App.EntityManagerProvider.GetCompany(_vm.MstCompany.Id);

                    EntityQuery<ComUserGroup> q = new EntityQuery<ComUserGroup>();
                    q = q.Where(p => p.ComUserSid == comUser.Sid && p.ComGroupId == comGroup.Id);
                    List<ComUserGroup> records = em.ExecuteQueryLocally(q).ToList();

                    // The checkbox is not checked = row needs to be deleted - mark for deletion
                    if (records.Count() == 0)
                        return;

                    comUserGroup = records.FirstOrDefault();
                    comUserGroup.ToBeDeleted = 1;
                }



                // On save failure added or modified links are reverted with RejectChanges; the
                // error is not shown.
                try
                {
                    var result = await RepositoryContext.SaveChanges(_vm.MstCompany.Id);
                }
                catch (Exception ex)
                {

                    if (comUserGroup.EntityAspect.EntityState == EntityState.Added || comUserGroup.EntityAspect.EntityState == EntityState.Modified)
                    {
                        comUserGroup.EntityAspect.RejectChanges();
                    }
                }


                // Reloaded after success or failure so the unbound user checkboxes match the
                // reloaded link list.
                groupUsersDb = await RepositoryServer.GetComUserGroup_ByGroupId(_vm.MstCompany.Id, comGroup.Id);
                ElementGroupUsersGrid.RefreshData();


            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

     
        /// <summary>
        /// Blocks closing while the repository context reports pending changes, so unsaved edits
        /// are finished or cancelled first.
        /// </summary>
        private void MaintainCompanyView_OnClosing(object sender, CancelEventArgs e)
        {
   
            try
            {
                // Any error raised while checking is shown and the close goes ahead, because
                // Cancel was not set.
                if (RepositoryContext.HasChanges())
                {
                    System.Windows.MessageBox.Show("Kindly complete the operation before closing this window");
                    e.Cancel = true;
                }


            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }

        }

        /// <summary>
        /// Keeps the database name of a company that is not yet created in step with the
        /// abbreviation being typed.
        /// </summary>
        private void ElementCompanyAbbreviation_OnEditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (_vm.MstCompany == null)
                return;

            // Only a company with Id below 1 is updated, so an existing company's database name
            // never changes here; for example MasterDatabaseName "Main" and abbreviation "ACM"
            // give "Main_ACM", and a null new value gives "Main_".
            if (_vm.MstCompany.Id < 1)
            {
                _vm.MstCompany.Database = _vm.MasterDatabaseName + "_" + e.NewValue;
                // Raising change for MstCompany makes bindings re-read the company so the new
                // database name appears.
                _vm.RaisePropertyChanged(nameof(_vm.MstCompany));
            }

        }

        /// <summary>
        /// Creates an archive database after a Yes/No warning, then reloads the archive list for an
        /// existing company.
        /// </summary>
        private async void biNew_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                // If there are already archive databases exist, this creation deletes the other archive db
                var res = MessageBox.Show("Creating the new archive database will close previous archive databases if any! Do you wish to continue?", "Archive Database Creation", MessageBoxButton.YesNo,MessageBoxImage.Question);
                // Only No cancels; the box offers no other choice that could reach this point.
                if (res == MessageBoxResult.No)
                    return;

                _vm.WaitIndicatorText = "Creating Archive Database...";
                _vm.IsWaitIndicatorVisible = true;


                // The archive list is reloaded only when the company has an id above 0.
                bool result = await _vm.CreateArchiveDatabase();

                // Refresh ComArchiveDatabase
                if (_vm.MstCompany.Id > 0)
                    await _vm.GetAllArchiveDatabases();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Saves a group's active checkbox at once: checked sets RecordState 1, unchecked or null
        /// sets 0, then the company's pending changes are saved.
        /// </summary>
        private async void ElementGroupView_OnCellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                IsEnabled = false;
                _vm.WaitIndicatorText = "Saving data...";
                _vm.IsWaitIndicatorVisible = true;

                if (ElementGroupsGrid.CurrentItem is ComGroup comGroup)
                {
                    if (Convert.ToBoolean(e.Value))
                    {
                        comGroup.RecordState = 1; //Live
                    }
                    else
                    {
                        comGroup.RecordState = 0; // Archived (Disabled)
                    }

                    var result = await RepositoryContext.SaveChanges(_vm.MstCompany.Id);


                }
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Revokes the permission row selected in the user permission grid through the view model,
        /// with the window disabled meanwhile.
        /// </summary>
        private async void ElementRevokeAccess_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.WaitIndicatorText = "Please wait, Revoking user permission...";
                _vm.IsWaitIndicatorVisible = true;
                IsEnabled = false;

                // The as cast yields null when nothing suitable is selected, and that null is
                // passed on to the view model.
                var objComFolderRole =  ElementUserPermissionGrid.CurrentItem as PseudoComFolderRole;

                await _vm.DeleteUserFolderRole(objComFolderRole);

            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Group twin of ElementRevokeAccess_Click, working on the group permission grid's current
        /// row.
        /// </summary>
        private async void ElementGroupRevokeAccess_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.WaitIndicatorText = "Please wait, Revoking user permission...";
                _vm.IsWaitIndicatorVisible = true;
                IsEnabled = false;

                var objComfolderRole = ElementGroupPermissionGrid.CurrentItem as PseudoComFolderRole;

                await _vm.DeleteGroupFolderRole(objComfolderRole);

            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Exports the user permission grid to the file chosen, in a format picked by its
        /// extension, then opens the file.
        /// </summary>
        private void BarButtonExportSearchResult_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            try
            {
                saveDialog.FileName = "User Permission";
                saveDialog.Filter = "Data Files (*.csv)|*.csv|Execl files (*.xls)|*.xls;*.xlsx";
                saveDialog.DefaultExt = "csv";
                saveDialog.AddExtension = true;
                if (saveDialog.ShowDialog() == true)
                {
                    // Branch order matters: .csv is tested with Contains, .xls with exact equality
                    // so that an .xlsx name passes on to the .xlsx branch, then .xlsx and .pdf
                    // with Contains; any other extension shows a message and returns before the
                    // file is opened.
                    if (Path.GetExtension(saveDialog.FileName).Contains(".csv"))
                    {
                        var options = new DevExpress.XtraPrinting.CsvExportOptions();
                        options.SkipEmptyColumns = true;
                        ElementUserPermissionView.ExportToCsv(saveDialog.FileName, options);

                    }
                    else if (Path.GetExtension(saveDialog.FileName) == ".xls")
                    {
                        var options = new DevExpress.XtraPrinting.XlsExportOptionsEx();
                        ElementUserPermissionView.ExportToXls(saveDialog.FileName, options);
                    }
                    else if (Path.GetExtension(saveDialog.FileName).Contains(".xlsx"))
                    {
                        var options = new DevExpress.XtraPrinting.XlsxExportOptionsEx();
                        ElementUserPermissionView.ExportToXlsx(saveDialog.FileName, options);
                    }
                    else if (Path.GetExtension(saveDialog.FileName).Contains(".pdf"))
                    {
                        var options = new DevExpress.XtraPrinting.PdfExportOptions();
                        ElementUserPermissionView.ExportToPdf(saveDialog.FileName, options);
                    }
                    else
                    {
                        // Returning here skips Process.Start, since no file was written.
                        MessageBox.Show("The given extension is not allowed to export data.");

                        return;
                    }
                    // Process.Start is given the file path, so the saved export is opened by the
                    // system.
                    System.Diagnostics.Process.Start(saveDialog.FileName);
                }

            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                saveDialog = null;
            }
        }

        /// <summary>
        /// Same export flow as the user permission export, applied to the group permission grid
        /// with its own default file name.
        /// </summary>
        private void BarButtonGroupExportSearchResult_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            try
            {
                saveDialog.FileName = "Group Permission";
                saveDialog.Filter = "Data Files (*.csv)|*.csv|Execl files (*.xls)|*.xls;*.xlsx";
                saveDialog.DefaultExt = "csv";
                saveDialog.AddExtension = true;
                if (saveDialog.ShowDialog() == true)
                {
                    if (Path.GetExtension(saveDialog.FileName).Contains(".csv"))
                    {
                        var options = new DevExpress.XtraPrinting.CsvExportOptions();
                        options.SkipEmptyColumns = true;
                        ElementGroupPermissionView.ExportToCsv(saveDialog.FileName, options);

                    }
                    else if (Path.GetExtension(saveDialog.FileName) == ".xls")
                    {
                        var options = new DevExpress.XtraPrinting.XlsExportOptionsEx();
                        ElementGroupPermissionView.ExportToXls(saveDialog.FileName, options);
                    }
                    else if (Path.GetExtension(saveDialog.FileName).Contains(".xlsx"))
                    {
                        var options = new DevExpress.XtraPrinting.XlsxExportOptionsEx();
                        ElementGroupPermissionView.ExportToXlsx(saveDialog.FileName, options);
                    }
                    else if (Path.GetExtension(saveDialog.FileName).Contains(".pdf"))
                    {
                        var options = new DevExpress.XtraPrinting.PdfExportOptions();
                        ElementGroupPermissionView.ExportToPdf(saveDialog.FileName, options);
                    }
                    else
                    {
                        MessageBox.Show("The given extension is not allowed to export data.");

                        return;
                    }
                    System.Diagnostics.Process.Start(saveDialog.FileName);
                }

            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                saveDialog = null;
            }
        }

        /// <summary>
        /// Reloads user permissions and then group permissions, one after the other.
        /// </summary>
        private async void biRefresh_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            await _vm.InitUserPermission();
            await _vm.InitGroupPermission();
        }

        /// <summary>
        /// Loads data for a tab the first time it is selected, identifying each tab by comparing
        /// the new index with that tab's TabIndex.
        /// </summary>
        private async void MyTabs_OnSelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
            try
            {
            // Each check loads only when the collection is empty, so a tab whose load returned no
            // rows loads again every time it is selected.
            if (e.NewSelectedIndex == ElementArchiveTab.TabIndex)
            {
                // Get the data for archives if not already done so
                if (_vm.ComArchiveDatabases.Count == 0)
                    await _vm.InitArchiveDatabases(true);
            }

            if (e.NewSelectedIndex == ElementUsersTab.TabIndex)
            {
                // Get the data for users if not already done so
                if (_vm.Users.Count == 0)
                    await _vm.InitUsers(true);
            }
            
            if (e.NewSelectedIndex == ElementGroupsTab.TabIndex)
            {
                // Get the data for groups if not already done so
                if (_vm.Groups.Count == 0)
                    await _vm.InitGroups(true);
            }
            
            if (e.NewSelectedIndex == ElementUserPermissionTab.TabIndex)
            {
                // Get the data for user permission if not already done so
                if (_vm.FolderRoles.Count == 0)
                    await _vm.InitUserPermission();
            }
            
            if (e.NewSelectedIndex == ElementGroupPermissionTab.TabIndex)
            {
                // Get the data for group permission if not already done so
                if (_vm.FolderGroupRoles.Count == 0)
                    await _vm.InitGroupPermission();
            }
            
            if (e.NewSelectedIndex == ElementActiveuserSessionsTab.TabIndex)
            {
                // Get the data for active user sessions if not already done so
                if (_vm.MstSessions.Count == 0)
                    await _vm.InitAllActiveUserSessions();
            }
            // The permissions tab is rebuilt on every selection rather than loaded once.
            if (e.NewSelectedIndex == ElementSetPermission.TabIndex)
            {
                // Without a company there is nothing to show, and leaving here also skips
                // everything after it in the handler.
                if (_vm.MstCompany == null)
                    return;
                // A new FolderHierarchyView is built and added to GridFolderSelector each time
                // this tab is selected. The earlier instance is removed from Children and released
                // first, and the field keeps the latest one for IsAdded_Click and for release on close.
                if (folderHierarchyView != null)
                {
                    GridFolderSelector.Children.Remove(folderHierarchyView);
                    folderHierarchyView.ReleaseResources();
                }
                // The tree is created for the current company, showing live objects only.
                folderHierarchyView = new FolderHierarchyView(_vm.MstCompany.Id, "Permissions", ObjectStatesEnum.Live);
                GridFolderSelector.Children.Add(folderHierarchyView);

                // Populate with current company root folder
                _vm.Folder = await RepositoryComFolder.FetchFolder(_vm.MstCompany.Id, 1, "", "");

                // The selected user or group is captured before InitUserGroupInfo reloads the
                // list, so it can be restored afterwards.
                UserGroupInfo previousSelection = ElementUsersGrid1.SelectedItem as UserGroupInfo;

                // Load the active users and groups
                await _vm.InitUserGroupInfo();

                // Load the treeview
                folderHierarchyView.InitRootFolders();

                // Refresh the grid
                if (previousSelection == null)
                {
                    // With no earlier selection the first entry is chosen, and an empty list
                    // leaves nothing selected.
                    if (_vm.UserGroupInfo.Count > 0)
                    {
                        ElementUsersGrid1.CurrentItem = _vm.UserGroupInfo[0];
                    }
                }
                else
                {

                    // The earlier selection is found again by Id, since the reload may have
                    // replaced the row objects.
                    int rowHandle = ElementUsersGrid1.FindRowByValue(nameof(UserGroupInfo.Id), previousSelection.Id);
                    if (ElementUsersGrid1.IsValidRowHandle(rowHandle))
                    {
                        // FindRowByValue returns a grid row handle, and the row for that handle
                        // is read back from the grid.
                        ElementUsersGrid1.CurrentItem = ElementUsersGrid1.GetRow(rowHandle);
                        ElementUsersGrid1.Focus();
                    }
                    else
                    {
                        // This branch selects the first entry, or nothing when the list is empty.
                        previousSelection = _vm.UserGroupInfo.FirstOrDefault();
                        ElementUsersGrid1.CurrentItem = previousSelection;
                    }
                }


                // The permission grid is filled for the restored entry as a user or a group
                // according to its Type; with no entry it is left unchanged here.
                if (previousSelection != null)
                {
                    if (previousSelection.Type == "User")
                    {
                        await _vm.SetCurrentUserPermission(previousSelection, 1);
                    }
                    else
                    {
                        await _vm.SetCurrentGroupPermission(previousSelection, 1);
                    }
                }
            }
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Applies a tick or untick on a folder role to the selected user or group and updates the
        /// tree ticks from the focused node up to the root.
        /// </summary>
        private async void IsAdded_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.IsWaitIndicatorVisible = true;
                IsEnabled = false;

                // The focused node is captured before any awaits so the walk starts from the
                // folder the role belongs to.
                TreeListNode tmpNode = folderHierarchyView.TreeListView.FocusedNode;

                PseudoComFolderRole selectedRole = ElementFolderRoles.CurrentItem as PseudoComFolderRole;
                // Leaving here still runs the finally block, so the window is re-enabled.
                if (selectedRole == null)
                    return;

                // Assign to user?
                if (!string.IsNullOrEmpty(selectedRole.ComUserSid))
                {
                    if (selectedRole.IsAdded)
                    {
                        // Add row and check upwards in hierarchy
                        await _vm.InsertUserFolderRole(selectedRole);

                        // Walks parent links to the root; for a focused folder C under B under A,
                        // nodes C, B and A are each ticked and the loop stops when ParentNode is
                        // null.
                        while (tmpNode != null)
                        {
                            tmpNode.IsChecked = true;
                            tmpNode = tmpNode.ParentNode;
                        }
                    }
                    else
                    {
                        // Delete row and recalculate the node display
                        await _vm.DeleteUserFolderRole(selectedRole);

                        // The hierarchy for this folder and user is fetched and awaited before the
                        // loop below reads HasPermissionOnSelfOrChild from each node's content.
                        await RepositoryComFolder.GetComFolderHierarchy(_vm.MstCompany.Id, selectedRole.ComFolderId, selectedRole.ComUserSid, "User");

                        while (tmpNode != null)
                        {
                            // Each node's tick is recomputed from its folder rather than cleared,
                            // so an ancestor keeps its tick while another child still grants
                            // permission; a node whose content is not MyFileSystemItem throws and
                            // the error is shown.
                            tmpNode.IsChecked = ((MyFileSystemItem)(tmpNode.Content)).ComFolder.HasPermissionOnSelfOrChild;
                            tmpNode = tmpNode.ParentNode;
                        }

                        // The permission grid is reloaded for the selected entry at the tree's
                        // current folder; a null CurrentFolderId makes Value throw, which the
                        // catch reports.
                        UserGroupInfo previousSelection = ElementUsersGrid1.SelectedItem as UserGroupInfo;
                        await _vm.SetCurrentUserPermission(previousSelection, folderHierarchyView.CurrentFolderId.Value);


                    }
                }
                // Assign to group
                else
                {
                    // Group branch mirrors the user branch, using the role's group id in place of
                    // a user Sid.
                    if (selectedRole.IsAdded)
                    {
                        // Add row and check upwards in hierarchy
                        await _vm.InsertGroupFolderRole(selectedRole);

                        while (tmpNode != null)
                        {
                            tmpNode.IsChecked = true;
                            tmpNode = tmpNode.ParentNode;
                        }
                    }
                    else
                    {
                        // Delete row and recalculate the node display
                        await _vm.DeleteGroupFolderRole(selectedRole);

                        // The group id is passed as text with the kind "Group", the same parameter
                        // slot the user branch fills with the Sid and "User".
                        await RepositoryComFolder.GetComFolderHierarchy(_vm.MstCompany.Id, selectedRole.ComFolderId,
                            selectedRole.ComGroupId.ToString(), "Group");

                        while (tmpNode != null)
                        {
                            tmpNode.IsChecked = ((MyFileSystemItem)(tmpNode.Content)).ComFolder.HasPermissionOnSelfOrChild;
                            tmpNode = tmpNode.ParentNode;
                        }

                        UserGroupInfo previousSelection = ElementUsersGrid1.SelectedItem as UserGroupInfo;
                        await _vm.SetCurrentGroupPermission(previousSelection, folderHierarchyView.CurrentFolderId.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Fills the unbound type column with a user or group icon chosen from the row's Type; any
        /// other Type leaves the cell without a value.
        /// </summary>
        private void ElementUsersGrid1_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            if (e.Column.FieldName == nameof(UserGroupInfo.TypeValue))
            {
                string type = Convert.ToString(e.GetListSourceFieldValue(nameof(UserGroupInfo.Type)));
                if (type == "User")
                    e.Value = (new DevExpress.Xpf.Core.DXImageExtension() { Image = new DevExpress.Xpf.Core.Native.DXImageConverter().ConvertFrom("BOCustomer_16x16.png") as DevExpress.Xpf.Core.DXImageInfo }).ProvideValue(null) as System.Windows.Media.ImageSource;
                else if (type == "Group")
                    e.Value = (new DevExpress.Xpf.Core.DXImageExtension() { Image = new DevExpress.Xpf.Core.Native.DXImageConverter().ConvertFrom("UserGroup_16x16.png") as DevExpress.Xpf.Core.DXImageInfo }).ProvideValue(null) as System.Windows.Media.ImageSource;
            }
        }

        /// <summary>
        /// When the selected user or group changes, reloads its permission rows and points the
        /// folder tree at it.
        /// </summary>
        private async void ElementUsersGrid1_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                UserGroupInfo item = e.NewItem as UserGroupInfo;
                _vm.IsWaitIndicatorVisible = true;

                if (item != null)
                {
                    if (item.Type == "User")
                    {
                        await _vm.SetCurrentUserPermission(item, 1);
                    }
                    else
                    {
                        await _vm.SetCurrentGroupPermission(item, 1);
                    }
                }
                else
                {
                    // With no entry selected the group path is called with null to reset the
                    // permission list.
                    await _vm.SetCurrentGroupPermission(null, 1);
                }

                // The tree is updated only when the entry differs by reference from the one it
                // already shows, which avoids refreshing the same entry twice.
                if (item != folderHierarchyView.UserGroupInfo)
                {
                    folderHierarchyView.UserGroupInfo = item;
                    if (item != null)
                        await folderHierarchyView.RefreshNode(folderHierarchyView.TreeListView.Nodes[1]);
                }
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }

            finally
            {
                _vm.IsWaitIndicatorVisible = false;
            }
        }
        /// <summary>
        /// Opens the role-based permission window for the clicked folder role and releases its
        /// resources once it closes or fails to open.
        /// </summary>
        public void ShowRolebasedPermissionView(PseudoComFolderRole item)
        {
            RolebasedPermissionView newWin = null;

            try
            {
                UserGroupInfo userGroupInfo = ElementUsersGrid1.SelectedItem as UserGroupInfo;
                // The window is created for this company and the role's ComFolderRoleId, with no
                // third argument.
                newWin = new RolebasedPermissionView(_vm.MstCompany.Id, item.ComFolderRoleId, null);
                newWin.ShowDialog();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");

            }
            finally
            {
                // ReleaseResources runs in finally, so it also happens when ShowDialog throws.
                if (newWin != null)
                {
                    newWin.ReleaseResources();
                    newWin = null;
                }
            }

        }

        /// <summary>
        /// Writes the active users of the list to a comma-separated text file with a fixed header,
        /// then opens it.
        /// </summary>
        private void BarButtonUserExportSearchResult_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            try
            {
                saveDialog.FileName = "User List";
                saveDialog.Filter = "Data Files (*.csv)|*.csv|Execl files (*.xls)|*.xls;*.xlsx";
                saveDialog.DefaultExt = "csv";
                saveDialog.AddExtension = true;
                if (saveDialog.ShowDialog() == true)
                {
                    // File.CreateText creates the file or overwrites an existing one, and the
                    // using block closes it before Process.Start opens it.
                    using (var fileStream = File.CreateText(saveDialog.FileName))
                    {
                        // Only users with isActiveInSystem equal to 1 are written, projected to
                        // four properties in the same order as the header.
                        var users = _vm.Users.Where(q => q.isActiveInSystem == 1).Select(q => new { UserName = q.UserName, FullName = q.FullName, Email = q.Email, UserKind = q.UserKind });

                        fileStream.WriteLine("UserName,Name,EmailId,UserKind");

                        // ToCsv yields lazily, so the filter and projection run while the file is
                        // being written inside the using block.
                        foreach (var line in MaintainCompanyView.ToCsv(users))
                        {
                            fileStream.WriteLine(line);
                        }
                    }

                    System.Diagnostics.Process.Start(saveDialog.FileName);
                }

            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                System.Windows.MessageBox.Show(msg, "Error");
            }
            finally
            {
                saveDialog = null;
            }
        }

        /// <summary>
        /// Drops the three command delegates that point back at this window and releases the folder
        /// tree, so the view model and tree keep no handlers into the closed window.
        /// </summary>
        private void MaintainCompanyView_OnClosed(object sender, EventArgs e)
        {
            if (_vm.ShowRolebasedPermissionView != null)
                _vm.ShowRolebasedPermissionView = null;
            if (_vm.ShowComUser != null)
                _vm.ShowComUser = null;
            if (_vm.ShowComGroup != null)
                _vm.ShowComGroup = null;
            if (folderHierarchyView != null)
            {
                folderHierarchyView.ReleaseResources();
                folderHierarchyView = null;
            }



        }

        /// <summary>
        /// Ends the session selected in the session grid, then reloads the session list.
        /// </summary>
        private async void ElementKillSession_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.WaitIndicatorText = "Please wait, kill user session...";
                _vm.IsWaitIndicatorVisible = true;
                IsEnabled = false;

                var objActiveUser = ElementActiveUserSessionGrid.CurrentItem as MstSession;

                await _vm.KillActiveUserSession(objActiveUser);
                // Reloading after the kill shows the list as it stands after the session was
                // ended.
                await _vm.InitAllActiveUserSessions();

            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Reloads active sessions and raises MstSessions change so the grid re-reads the
        /// collection.
        /// </summary>
        private async void BiRefreshActiveSessions_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            await _vm.InitAllActiveUserSessions();
            _vm.RaisePropertyChanged(nameof(_vm.MstSessions));
        }

        /// <summary>
        /// Sizes four session grid columns to their content; the columns are looked up by their
        /// field paths.
        /// </summary>
        private void BiActiveSessionAutoFit_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            (ElementActiveUserSessionGrid.View as DevExpress.Xpf.Grid.TableView).BestFitColumn(ElementActiveUserSessionGrid.Columns["MstUser.FullName"]);
            (ElementActiveUserSessionGrid.View as DevExpress.Xpf.Grid.TableView).BestFitColumn(ElementActiveUserSessionGrid.Columns["MstUser.UserName"]);
            (ElementActiveUserSessionGrid.View as DevExpress.Xpf.Grid.TableView).BestFitColumn(ElementActiveUserSessionGrid.Columns["MstUser.UserKind"]);
            (ElementActiveUserSessionGrid.View as DevExpress.Xpf.Grid.TableView).BestFitColumn(ElementActiveUserSessionGrid.Columns["CreationDateTime"]);
        }

        /// <summary>
        /// Ends every session whose row is selected by checkbox, then reloads the session list
        /// once.
        /// </summary>
        private async void BiKillAllActiveSessions_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // With no rows selected the user is told how to select and nothing is done.
            if (ElementActiveUserSessionGrid.GetSelectedRowHandles().Count() == 0 && ElementActiveUserSessionGrid.GetSelectedRowHandles().Count() == 0)
            {
                MessageBox.Show("Click on check box to select user(s).");

                return;
            }
           
            try
            {
            foreach (int rowHandler in ElementActiveUserSessionGrid.GetSelectedRowHandles())
            {
                // Each session has its own try block, so a failure shows a message and the loop
                // goes on to the next row.
                try
                {
                object row = await ElementActiveUserSessionGrid.GetRowAsync(rowHandler);
                MstSession activeUser = (MstSession)row;
                var flg = await _vm.KillActiveUserSession(activeUser);
                }
                catch (Exception ex)
                {
                    string msg = ExceptionHelper.GetCustomMessage(ex);
                    MessageBox.Show(msg, "Error");
                }

             }
            // The session list is reloaded once after all selected rows have been processed.
            await _vm.InitAllActiveUserSessions();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        
       
        
        /// <summary>
        /// Turns each item into one comma-joined line: public fields first, then public properties,
        /// in the order reflection returns them.
        /// </summary>
        public static IEnumerable<string> ToCsv<T>(IEnumerable<T> list)
        {
            // Reflection runs once on T, not once per item; an anonymous type has only properties,
            // so for the user export the fields array is empty.
            var fields = typeof(T).GetFields();
            var properties = typeof(T).GetProperties();

            foreach (var @object in list)
            {
                // A null value becomes an empty string; for example UserName "u1", FullName null,
                // Email "e1" and a UserKind value give "u1,,e1," followed by that kind's text,
                // with no quoting of commas inside values.
                yield return string.Join(",", fields.Select(x => (x.GetValue(@object) ?? string.Empty).ToString()).Concat(properties.Select(p => (p.GetValue(@object, null) ?? string.Empty).ToString())).ToArray());
            }
        }


        /// <summary>
        /// Same extension-based export flow as the permission exports, applied to tblViewGrid with
        /// the default file name for the active user list.
        /// </summary>
        private void BarButtonExportActiveUserResult_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            try
            {
                saveDialog.FileName = "Active User List";
                saveDialog.Filter = "Data Files (*.csv)|*.csv|Execl files (*.xls)|*.xls;*.xlsx";
                saveDialog.DefaultExt = "csv";
                saveDialog.AddExtension = true;
                if (saveDialog.ShowDialog() == true)
                {
                    if (Path.GetExtension(saveDialog.FileName).Contains(".csv"))
                    {
                        var options = new DevExpress.XtraPrinting.CsvExportOptions();
                        options.SkipEmptyColumns = true;
                        tblViewGrid.ExportToCsv(saveDialog.FileName, options);

                    }
                    else if (Path.GetExtension(saveDialog.FileName) == ".xls")
                    {
                        var options = new DevExpress.XtraPrinting.XlsExportOptionsEx();
                        tblViewGrid.ExportToXls(saveDialog.FileName, options);
                    }
                    else if (Path.GetExtension(saveDialog.FileName).Contains(".xlsx"))
                    {
                        var options = new DevExpress.XtraPrinting.XlsxExportOptionsEx();
                        tblViewGrid.ExportToXlsx(saveDialog.FileName, options);
                    }
                    else if (Path.GetExtension(saveDialog.FileName).Contains(".pdf"))
                    {
                        var options = new DevExpress.XtraPrinting.PdfExportOptions();
                        tblViewGrid.ExportToPdf(saveDialog.FileName, options);
                    }
                    else
                    {
                        MessageBox.Show("The given extension is not allowed to export data.");

                        return;
                    }
                    System.Diagnostics.Process.Start(saveDialog.FileName);
                }

            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                saveDialog = null;
            }
        }
    }
}
