/*
 * Window where the signed-in user sets a new password. Init fetches the minimum password length
 * and the show-policy flag from the API, hides the policy text when the flag is -1, and passes the
 * length to the view model. The OK handler checks the password locally, saves through the view
 * model and turns "error:" results into messages. On success it closes every DXWindow, signs the
 * user out and opens a fresh LoginWindow.
 */
using DevExpress.Xpf.Core;
using Nordetra.Models.Company;
using Nordetra.Repository;
using Nordetra.Services;
using System;
using System.ComponentModel;
using System.Windows;
using Nordetra.Helpers;
using Nordetra.Models;
using System.Net.Http;
using System.Net;
using System.Net.Http.Headers;
using System.Windows.Interop;
using Nordetra.Views.Main;
using Nordetra.Views.Login;
using Nordetra.Models.Master;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace Nordetra.Views.Admin
{
    public partial class MaintainUserCredential : DXWindow
    {
        private readonly MaintainUserCredentialModel _vm;
        /// <summary>
        /// A value of -1 hides the policy text and turns off the local regex check. It stays 0
        /// until Init's request completes, so a click before then still runs the check.
        /// </summary>
        private int showPasswordPolicy;

        public event EventHandler<MessageEventArgs> NewMessage;

        public MaintainUserCredential()
        {
            try
            {
                InitializeComponent();

                // Init is async void and is not awaited, so the window appears before the server
                // values arrive. Errors inside Init are caught and shown there.
                _vm = new MaintainUserCredentialModel(AuthenticationToken.Username);
                _vm.OnRequestClose += (s, e) => Close();
                DataContext = _vm;

                Init();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        public async void Init()
        {
            try
            {
                int passwordLength = 6;
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);
                    string baseUrl = Branding.ApiBaseUri.ToString();
                    client.BaseAddress = new Uri(baseUrl);

                    // A failed request, or a body that is not numeric, throws before _vm.Init
                    // runs. The error is then shown, and the view model never receives a length.
                    HttpResponseMessage result = await client.GetAsync($"api/resetpassword/0/GetPasswordPolicyLength");
                    var resultContent = await result.Content.ReadAsStringAsync();
                    passwordLength = Convert.ToInt32(resultContent);


                    HttpResponseMessage result2 = await client.GetAsync($"api/mstSettings/0/GetShowPasswordPolicy");
                    var resultContent2 = await result2.Content.ReadAsStringAsync();
                    showPasswordPolicy = Convert.ToInt32(resultContent2);
                    if (showPasswordPolicy == -1)
                    {
                        policyString.Visibility = Visibility.Hidden;
                    }

                }

                await _vm.Init(passwordLength);
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void password_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                // Pushes the confirmation field's current value back to its bound source each time
                // the password changes, so any check on the pair sees the new password.
                var binding = passwordConfirm.GetBindingExpression(
                    DevExpress.Xpf.Editors.TextEdit.EditValueProperty);
                if (binding == null)
                    return;

                binding.UpdateSource();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void MaintainUserCredential_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }



        private async void ElementOkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.IsEnabled = false;

                _vm.WaitIndicatorText = "Saving...";
                _vm.IsWaitIndicatorVisible = true;

                if (showPasswordPolicy != -1)
                {
                    // The lookaheads require at least one lowercase letter, one uppercase letter,
                    // one digit and one character that is neither, plus the minimum length. With a
                    // minimum of 8, "Abcdef1!" passes and "abcdef1!" fails because it has no
                    // uppercase letter.
                    var pattern = @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[^\da-zA-Z]).{" + _vm.MinimumPasswordLength.ToString() + ",}$";
                    var rg = new Regex(pattern);

                    // The user name "admin", in any letter case, skips the regex, but the
                    // confirmation check still applies.
                    if (_vm.UserName.ToLower() != "admin")
                    {
                        if (!rg.IsMatch(password.Text))
                        {
                            MessageBox.Show("Password does not match the specified PasswordPolicy", "Reset Password", MessageBoxButton.OK, MessageBoxImage.Hand);
                            password.Text = string.Empty;
                            passwordConfirm.Text = string.Empty;
                            password.Focus();
                            return;
                        }
                    }
                }

                if (password.Text != passwordConfirm.Text)
                {
                    MessageBox.Show("Please verify your password!", "Reset Password", MessageBoxButton.OK, MessageBoxImage.Hand);
                    passwordConfirm.Text = string.Empty;
                    passwordConfirm.Focus();
                    return;
                }
                // Call back end to save
                var result = await _vm.SaveChanges();
                // A result that starts with "error:" in any letter case is a failure. The first
                // seven characters are cut off, so "error: password_length" becomes
                // "password_length".
                if (result.ToLower().StartsWith("error:"))
                {
                    var error = result.Substring("error: ".Length);
                    if (error == "password_mismatch")
                    {
                        MessageBox.Show("Passwords do not matchy. Kindly correct the error and retry!", "Reset Password", MessageBoxButton.OK, MessageBoxImage.Hand);
                        password.Text = string.Empty;
                        passwordConfirm.Text = string.Empty;
                        password.Focus();
                        return;
                    }
                    if (error == "password_length" || error == "password_mismatch")
                    {
                        MessageBox.Show("Password does not match the specified PasswordPolicy", "Reset Password", MessageBoxButton.OK, MessageBoxImage.Hand);
                        password.Text = string.Empty;
                        passwordConfirm.Text = string.Empty;
                        passwordConfirm.Focus();
                        return;
                    }

                    // Any other error text is shown to the user as it is.
                    MessageBox.Show(error, "Reset Password Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    password.Text = string.Empty;
                    passwordConfirm.Text = string.Empty;
                    passwordConfirm.Focus();
                    return;
                }

                MessageBox.Show("Your password has been successfully changed. Click OK to ReLogin!", "Reset Password", MessageBoxButton.OK, MessageBoxImage.Information);

                // Closes every DXWindow, including this one. The code then resets the token, logs
                // out, frees the main window's resources and replaces the entity manager provider
                // before showing a new login window as MainWindow.
                foreach (Window window in Application.Current.Windows)
                {
                    DXWindow frm = window as DXWindow;
                    frm?.Close();
                }

                AuthenticationToken.reset();
                RepositoryServer.Logout();

                MainWindow mwin = Application.Current.MainWindow as MainWindow;
                if (mwin != null)
                {
                    mwin.releaseResources();
                }
                App.EntityManagerProvider = new EntityManagerProvider();
                Application.Current.MainWindow = new LoginWindow();
                Application.Current.MainWindow.Show();

                return;
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                // Runs on every path, including the early returns, so the window is re-enabled and
                // the indicator hidden.
                this.IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        private void ElementCancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsThreadModal is true when the window was opened with ShowDialog. Setting
                // DialogResult then closes it and returns true to the code that opened it.
                if (ComponentDispatcher.IsThreadModal)
                    DialogResult = true;
                else
                    Close();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
    }
}
