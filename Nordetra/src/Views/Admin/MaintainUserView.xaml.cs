/*
 * Lets an administrator view, create and edit a user account, switch its roles and company access,
 * and reset its password, with a DevExpress window driving a MaintainUserViewModel. The
 * constructor makes the view model the DataContext and starts the asynchronous Init. Init reads
 * the minimum password length from the API, initialises the view model, and caches the user's role
 * links and accessible companies in userRolesDb and companiesDb. Those two caches feed the unbound
 * checkbox columns of the roles and companies grids. Checkbox edits save to the server, reload the
 * caches and call RefreshData so the columns are worked out again. Handlers show exceptions
 * through ExceptionHelper in a message box, and long operations disable the window and show the
 * wait indicator until a finally block restores both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;
using Nordetra.Helpers;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Services;

namespace Nordetra.Views.Admin
{
    /// <summary>
    /// Interaction logic for MaintainUserView.xaml
    /// </summary>
    public partial class MaintainUserView : DXWindow
    {
        /// <summary>
        /// Serves as the DataContext as well; raising its OnRequestClose event closes this window.
        /// </summary>
        private readonly MaintainUserViewModel _vm;

        /// <summary>
        /// User-role links for the current company, read by the roles grid's unbound column;
        /// reloaded in Init and after every role toggle.
        /// </summary>
        List<ComUserRole> userRolesDb = new List<ComUserRole>();
        /// <summary>
        /// Companies the user can access, read by the companies grid's unbound column; reloaded
        /// after each role or company toggle.
        /// </summary>
        List<MstCompany> companiesDb = new List<MstCompany>();

        public MaintainUserView(long currentCompanyId, string userName)
        {
            try
            {
                InitializeComponent();

                this._vm = new MaintainUserViewModel();
                this._vm.OnRequestClose += (s, e) => this.Close();
                this.DataContext = this._vm;

                // Init is async void, so the constructor returns before the API call and
                // repository loads complete; the caches stay empty lists until they do.
                Init(currentCompanyId, userName);

                this.Loaded += Form_Loaded;

            }
            catch (Exception ex)
            {
               
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Finds the template's close button by its part name and makes it invisible and
        /// unclickable, so the window is closed only through the form's own buttons, and those
        /// still pass through the closing check.
        /// </summary>
        void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Button closeButton = (Button)LayoutHelper.FindElementByName(this, ButtonParts.PART_CloseButton.ToString());
            closeButton.IsHitTestVisible = false;
            closeButton.Opacity = 0;
        }

        /// <summary>
        /// Runs as fire-and-forget from the constructor, so failures can only surface through this
        /// method's own catch block.
        /// </summary>
        public async void Init(long currentCompanyId, string userName)
        {
            try
            {

                var showPasswordPolicyKey =
                   RepositoryLocal.GetMstSystemSetting_ById(4);

                // A value of "-1" in system setting 4 hides the policy text; the insert and save
                // handlers test the same value before applying the password regex.
                if (showPasswordPolicyKey.VariableValue == "-1")
                {
                    policyString.Visibility = Visibility.Collapsed;
                }

                int passwordLength = 6;
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);

                    string baseUrl = Branding.ApiBaseUri.ToString();
                    client.BaseAddress = new Uri(baseUrl);
                    var result = await client.GetAsync("api/resetpassword/0/GetPasswordPolicyLength");
                    var resultContent = await result.Content.ReadAsStringAsync();
                    // The response body must be a plain integer; a body that Convert.ToInt32
                    // cannot parse throws, and the catch then skips the view model Init and both
                    // cache loads.
                    passwordLength = Convert.ToInt32(resultContent);
                }

                // Must run first because the two loads below read MstUser.Sid and MstUser.UserName
                // from the initialised view model.
                await this._vm.Init(currentCompanyId, userName, passwordLength);
                userRolesDb = await RepositoryServer.GetComUserRole_ByUserId(
                    currentCompanyId, _vm.MstUser.Sid);

                companiesDb = await RepositoryServer.GetMstCompanies_AccessibleByUserName(_vm.MstUser.UserName);

            }
            catch (Exception ex)
            {
              
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Each time the password editor changes, sends the confirm editor's current value to its
        /// source again, so that binding is re-evaluated against the new password; nothing happens
        /// when the confirm editor has no binding.
        /// </summary>
        private void password_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                BindingExpression bindingExpression =
                    passwordConfirm.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty);
                if (bindingExpression == null)
                    return;

                bindingExpression.UpdateSource();
            }
            catch (Exception ex)
            {

                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        async private void ElementInsertButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {

               

                // Checked before the window is disabled, so with no free license the form stays
                // usable and nothing else runs.
                var unusedLicenseCount = await RepositoryServer.GetUnusedLicenseCount();
                if (unusedLicenseCount < 1)
                {
                    MessageBox.Show("All the licenses have been consumed, please contact NordeTra for additional licenses!", "License Manager", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                IsEnabled = false;
                _vm.WaitIndicatorText = "Creating User...";
                _vm.IsWaitIndicatorVisible = true;

                // Breeze entity validation errors are shown on their own and end the insert; the
                // manual checks below run only when there are none.
                var errors = _vm.MstUser.EntityAspect.Validate().ToList();
                string errorDescription = "";
                if (errors.Count > 0)
                {
                    for (int i = 0; i < errors.Count; i++)
                    {
                        errorDescription += errors[i].Message + "\n";
                    }

                    MessageBox.Show(this, errorDescription, "Validation Errors");
                    return;
                }

                // A null FullName, UserName or password makes Trim throw, which goes to the catch
                // block rather than into errorDescription.
                if (string.IsNullOrWhiteSpace(_vm.MstUser.FullName.Trim()))
                {
                    errorDescription += "Fullname is required.\n";
                }

                if (string.IsNullOrWhiteSpace(_vm.MstUser.UserName.Trim()))
                {
                    errorDescription += "UserId is required.\n";
                }

                if (string.IsNullOrWhiteSpace(_vm.MstUser.Password.Trim()))
                {
                    errorDescription += "Password is required.\n";
                }

                if (string.IsNullOrWhiteSpace(_vm.MstUser.PasswordConfirm.Trim()))
                {
                    errorDescription += "Confirm Password is required.\n";
                }


                // The mismatch test runs only when both fields are filled, so an empty field
                // yields only its "required" message; values are compared after trimming, so
                // "Abc1! " equals "Abc1!".
                if (!string.IsNullOrWhiteSpace(_vm.MstUser.Password.Trim())
                    && !string.IsNullOrWhiteSpace(_vm.MstUser.PasswordConfirm.Trim()))
                {
                    if (string.Compare(_vm.MstUser.Password.Trim(), _vm.MstUser.PasswordConfirm.Trim()) != 0)
                    {
                        errorDescription += "Please verify your password!\n";
                    }
                }

                var showPasswordPolicyKey =
                   RepositoryLocal.GetMstSystemSetting_ById(4);

                if (showPasswordPolicyKey.VariableValue != "-1")
                {
                    // With MinimumPasswordLength 8, the pattern needs a lowercase letter, an
                    // uppercase letter, a digit, a character that is none of these, and at least 8
                    // characters: "Passw0rd!" matches, while "password1!" fails for lack of an
                    // uppercase letter.
                    string pattern = @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[^\da-zA-Z]).{"
                                     + _vm.MinimumPasswordLength + ",}$";
                    Regex rg = new Regex(pattern);
                    // Tests the editor text, not the model property, and runs before the collected
                    // errors are shown, so a policy failure clears both fields and returns without
                    // listing those errors.
                    if (!rg.IsMatch(password.Text))
                    {
                        MessageBox.Show("Password does not match the specified PasswordPolicy", "Reset Password", MessageBoxButton.OK, MessageBoxImage.Error);
                        password.Text = string.Empty;
                        passwordConfirm.Text = string.Empty;
                        password.Focus();
                        return;
                    }
                }


                // All collected field messages appear together in one box.
                if (!string.IsNullOrWhiteSpace(errorDescription))
                {
                    MessageBox.Show(this, errorDescription, "Validation Errors");
                    IsEnabled = true;
                    return;
                }



                var result = await _vm.AddUser();

                // Refreshing lets the unbound checkbox columns recompute for the user just added.
                ElementCompaniesGrid.RefreshData();
                ElementRolesGrid.RefreshData();


            }
            catch (Exception ex)
            {
              
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                // Runs on every exit, including the early returns above, so the window is
                // re-enabled and the wait indicator hidden.
                IsEnabled = true;
                _vm.WaitIndicatorText = "Creating User...";
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        private void ElementCloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ElementEditButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.EditRecord();
            }
            catch (Exception ex)
            {
               
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        async private void ElementSaveButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
               

                IsEnabled = false;
                _vm.WaitIndicatorText = "Saving...";
                _vm.IsWaitIndicatorVisible = true;

                string errorDescription = "";
                // Compares the raw editor texts, without trimming; on a mismatch both fields are
                // cleared and the password editor focused before the message is shown.
                if (password.Text != passwordConfirm.Text)
                {
                    this.password.Text = string.Empty;
                    this.passwordConfirm.Text = string.Empty;
                    this.password.Focus();
                     errorDescription += "Passwords do not matchy. Kindly correct the error and retry!\n";
                }

                if (string.IsNullOrWhiteSpace(_vm.MstUser.FullName.Trim()))
                {
                    errorDescription += "Fullname is required.\n";
                }

                if (!string.IsNullOrWhiteSpace(errorDescription))
                {
                    MessageBox.Show(this, errorDescription, "Validation Errors");
                     _vm.IsWaitIndicatorVisible = false;
                    IsEnabled = true;
                    return;
                }

                // The password policy applies only when the view model has a reset pending;
                // otherwise the plain save branch below runs.
                if (_vm.ResetPassword)
                {
                    var showPasswordPolicyKey =
                        RepositoryLocal.GetMstSystemSetting_ById(4);

                    if (showPasswordPolicyKey.VariableValue != "-1")
                    {
                        string pattern = @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[^\da-zA-Z]).{"
                                         + _vm.MinimumPasswordLength + ",}$";
                        Regex rg = new Regex(pattern);
                        // A user named "admin" in any letter case, such as "Admin" or "ADMIN", is
                        // exempt from the pattern.
                        if (_vm.MstUser.UserName.ToLower() != "admin" && !rg.IsMatch(password.Text))
                        {
                            MessageBox.Show("Password does not match the specified PasswordPolicy", "Reset Password", MessageBoxButton.OK, MessageBoxImage.Error);
                            password.Text = string.Empty;
                            passwordConfirm.Text = string.Empty;
                            password.Focus();
                            return;
                        }
                    }


                    // Non-empty text in the strength-confirm block stops the save: the confirm
                    // field is cleared and focused, and no message is shown.
                    if (tbPasswordStrengthConfirm.Text != string.Empty)
                    {
                       
                        passwordConfirm.Text = string.Empty;
                        passwordConfirm.Focus();
                    }
                    else
                    {
                        // After saving, the confirm value is cleared, the reset flag is dropped
                        // and the entity is marked Unchanged, so clearing PasswordConfirm is not
                        // left as a pending change.
                        await _vm.SaveChanges();
                        passwordConfirm.Text = null;
                        _vm.MstUser.PasswordConfirm = null;
                        _vm.ResetPassword = false;
                        _vm.MstUser.EntityAspect.EntityState = Breeze.Sharp.EntityState.Unchanged;

                        ElementCompaniesGrid.RefreshData();
                        ElementRolesGrid.RefreshData();
                    }
                }
                else
                {
                    // Without a reset pending, other edits are saved with no password checks.
                    await _vm.SaveChanges();

                    ElementCompaniesGrid.RefreshData();
                    ElementRolesGrid.RefreshData();
                }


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
        /// Refreshes only the grid of the newly selected tab so its unbound checkbox column
        /// reflects the caches; does nothing until the view model has a MstUser.
        /// </summary>
        async private void ElementTabControl_OnSelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                if (_vm?.MstUser == null)
                    return;

                if (e.NewSelectedItem == ElementRolesTab)
                {
                    ElementRolesGrid.RefreshData();
                    return;
                }

                if (e.NewSelectedItem == ElementCompaniesTab)
                {
                    ElementCompaniesGrid.RefreshData();
                }

            }
            catch (Exception ex)
            {
               
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Reverts through the view model and refreshes both grids; userRolesDb and companiesDb are
        /// not reloaded here.
        /// </summary>
        async private void ElementCancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                
 

                await _vm.CancelChanges();
                ElementRolesGrid.RefreshData();
                ElementCompaniesGrid.RefreshData();
            }
            catch (Exception ex)
            {
               
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Closing is allowed only in the "View" and "EmptyView" modes; any other mode shows a
        /// prompt and cancels. If _vm is null, the exception is shown and the close goes ahead.
        /// </summary>
        private void MaintainUserView_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                if (_vm.PrimaryModeOfOperation == "View" ||
                    _vm.PrimaryModeOfOperation == "EmptyView") return;
                MessageBox.Show("Kindly complete the operation before closing this window");
                e.Cancel = true;
            }
            catch (Exception ex)
            {
             
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Computes IsRoleAssignedState for each role row. When the user's Sid is "-na-", the value
        /// is left unset.
        /// </summary>
        private void ElementRolesGrid_OnCustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            try
            {
                if (this._vm.MstUser.Sid == "-na-") return;

                if (e.IsGetData)
                {
                    if (e.Column.FieldName == "IsRoleAssignedState")
                    {
                        // For a row whose Sid is "R1", the cell is true only if userRolesDb holds
                        // a link with ComRoleSid "R1" for this user's Sid; otherwise it is false.
                        string roleSid = Convert.ToString(e.GetListSourceFieldValue("Sid"));
                        var userRole = userRolesDb.FirstOrDefault(p =>
                            p.ComRoleSid == roleSid && p.ComUserSid == _vm.MstUser.Sid);
                        if (userRole == null)
                        {
                            e.Value = false;
                            return;
                        }

                            e.Value = userRole != null;

                    }

                }
            }
            catch (Exception ex)
            {
             
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Handles a role checkbox edit: grants or revokes the role on the server, reloads both
        /// caches, signals the view model and refreshes both grids.
        /// </summary>
        async  private void ElementRolesView_OnCellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                IsEnabled = false;
                _vm.WaitIndicatorText = "Saving...";
                _vm.IsWaitIndicatorVisible = true;

                var mstRole = ElementRolesGrid.CurrentItem as MstRole;
                var col = ElementRolesGrid.CurrentColumn;
                // Returning here still passes through the finally block, which re-enables the
                // window.
                if (mstRole == null) return;

                //To save the database first and after that to re-create the grid
                if (Convert.ToBoolean(e.Value))
                {
                    // A checked cell grants the role; an unchecked cell revokes it.
                    await _vm.GrantRole(mstRole.Sid);
                }
                else
                {
                    await _vm.RevokeRole(mstRole.Sid);
                    // After a revoke, the user's server session is ended as well.
                    await RepositoryServer.KillUserSession(_vm.MstUser.Sid);
                }

                // Reloads using the view model's current company id, whereas Init used the id
                // passed to the constructor.
                userRolesDb = await RepositoryServer.GetComUserRole_ByUserId(_vm.CurrentCompany.Id, _vm.MstUser.Sid);
                companiesDb =
                    await RepositoryServer.GetMstCompanies_AccessibleByUserName(_vm.MstUser.UserName);

                _vm.raiseMessage("MstUser");
                _vm.raiseMessage("MstCompanies");
                _vm.raiseMessage("MstRoles");

                ElementRolesGrid.RefreshData();
                ElementCompaniesGrid.RefreshData();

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
        /// Computes IsCompanyAssignedState for each company row: no local ComUser for that company
        /// leaves the value unset, a company missing from companiesDb gives false, and otherwise
        /// the cell is true.
        /// </summary>
        private void ElementCompaniesGrid_OnCustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            try
            {
                if (this._vm.MstUser.Sid == "-na-") return;
                if (e.IsGetData)
                {
                    if (e.Column.FieldName == "IsCompanyAssignedState")
                    {
                        // The Id is converted with ToInt32 and then widened to long; an Id outside
                        // the int range throws and is shown by the catch.
                        long companyId = Convert.ToInt32(e.GetListSourceFieldValue("Id"));
                        var comUser = RepositoryLocal.GetComUser_ByUserName(companyId, _vm.MstUser.UserName);
                        if (comUser == null) return;

                        var comParent = companiesDb.FirstOrDefault(p => p.Id == companyId);
                        if (comParent == null)
                        {
                            e.Value = false;
                            return;
                        }

                        e.Value = comUser == null ? false : true;

                    }

                }
            }
            catch (Exception ex)
            {
              
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Handles a company checkbox edit by setting the server ComUser's RecordState to 1 when
        /// checked or 0 when unchecked. The change is saved in that company's repository context,
        /// and companiesDb is then reloaded.
        /// </summary>
        private async void ElementCompaniesView_OnCellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                IsEnabled = false;
                _vm.WaitIndicatorText = "Saving...";
                _vm.IsWaitIndicatorVisible = true;

                var mstCompany = ElementCompaniesGrid.CurrentItem as MstCompany;
                if (mstCompany == null) return;

                // If no ComUser comes back, setting RecordState throws and the outer catch
                // refreshes the grid so the checkbox redraws.
                var comUser = await RepositoryServer.GetComUser_ByUserName(mstCompany.Id, _vm.MstUser.UserName);
                if (Convert.ToBoolean(e.Value))
                {
                    comUser.RecordState = 1;
                }
                else
                {
                    comUser.RecordState = 0;

                }

                try
                {
                    var result = await RepositoryContext.SaveChanges(mstCompany.Id);
                }
                catch
                {
                    // A failed save rolls the local entity back to its previous RecordState before
                    // the error is rethrown to the outer handler.
                    comUser.EntityAspect.RejectChanges();
                    throw;
                }


                if (comUser.RecordState == 0)
                {
                    // Removing access also ends the user's server session.
                    await RepositoryServer.KillUserSession(comUser.Sid);
                }

                companiesDb =
                    await RepositoryServer.GetMstCompanies_AccessibleByUserName(_vm.MstUser.UserName);
                ElementCompaniesGrid.RefreshData();
            }
            catch (Exception ex)
            {
               
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
                // Refreshing after an error redraws the checkbox from the unchanged caches.
                ElementCompaniesGrid.RefreshData();
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }

        }

        private async void ElementCompaniesGrid_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            if (e.NewItem == null) return;
            try
            {
               
                var companyId = ((MstCompany)e.NewItem).Id;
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

        private async void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// For a checkbox that has just been checked, asks the server for unused licenses; if none
        /// remain, warns the user and unchecks it. Unchecking never queries licenses.
        /// </summary>
        private async void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                if (((CheckBox)sender).IsChecked ?? false)
                {
                    var unusedLicenseCount = await RepositoryServer.GetUnusedLicenseCount();
                    if (unusedLicenseCount < 1)
                    {
                        MessageBox.Show("All the licenses have been consumed, please contact NordeTra for additional licenses!", "License Manager", MessageBoxButton.OK, MessageBoxImage.Warning);
                        ((CheckBox)sender).IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the Loaded handler attached in the constructor.
        /// </summary>
        private void MaintainUserView_OnClosed(object sender, EventArgs e)
        {
            this.Loaded -= Form_Loaded;
        }
    }
}
