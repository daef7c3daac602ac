/*
 * Drives the sign-in screen. The constructor binds a LoginViewModel and starts its async
 * initialisation, and the sign-in click runs the whole login sequence. That sequence checks the
 * entered id, makes sure registry preferences exist, and requests an API token, retrying with a
 * forced login when a session already exists. It then puts a bearer header on the master entity
 * manager's HTTP client, checks pending operations, builds the master cache and builds a cache for
 * each accessible company. The number of accessible companies decides the end: one logs straight
 * in, while several reveal a company picker whose Enter button completes the login, and a timer
 * opens that picker's popup once it becomes visible.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Breeze.Sharp;
using DevExpress.Xpf.Editors.Settings;
using Newtonsoft.Json;
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Services;
using Nordetra.ViewModels;
using Nordetra.Views.Admin;


namespace Nordetra.Views.Login
{
	[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
	public partial class LoginView : UserControl
	{
		/// <summary>
		/// View model that is also the DataContext; created in the constructor and read by every
		/// handler.
		/// </summary>
		private readonly LoginViewModel vm;

		/// <summary>
		/// One-shot delay timer: started when the company combo becomes visible and stopped on its
		/// first tick, so focusing and opening the popup happen after about 100 ms.
		/// </summary>
		private readonly DispatcherTimer focusTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(100) };

		[SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
		[SuppressMessage("ReSharper", "UnusedVariable")]
		public LoginView()
		{
			// Any failure during setup is shown in a message box instead of escaping the
			// constructor, so the control is still created.
			try
			{
				InitializeComponent();
				vm = new LoginViewModel();
				DataContext = vm;
				vm.Version = "Version: 8.2.3";

				// Init is async void and not awaited, so the constructor goes on to set keyboard
				// focus while the view model may still be loading.
				Init();
				FocusManager.SetFocusedElement(this, LoginIdText);
				Keyboard.Focus(LoginIdText);
			}
			catch (Exception exc)
			{
				var msg = ExceptionHelper.GetCustomMessage(exc);
				MessageBox.Show(msg, "Error");
			}
		}

		/// <summary>
		/// Hooks the timer handler and awaits the view model's initialisation; because it is async
		/// void, no caller can observe its errors, so they are caught and shown here.
		/// </summary>
		public async void Init()
		{
			try
			{
				focusTimer.Tick += FocusTimerOnTick;
				await vm.Init();

			}
			catch (Exception exc)
			{
				var msg = ExceptionHelper.GetCustomMessage(exc);
				MessageBox.Show(msg, "Error");
			}
		}

		/// <summary>
		/// Stops the timer first so the handler runs once per Start, then focuses the company combo
		/// and opens its dropdown.
		/// </summary>
		private void FocusTimerOnTick(object sender, EventArgs eventArgs)
		{
			focusTimer.Stop();
			ComboBoxEditCompanies.Focus();
			ComboBoxEditCompanies.IsPopupOpen = true;
		}

		/// <summary>
		/// The control is disabled and the wait indicator shown only after the input checks pass;
		/// the finally block re-enables both on every exit path, including early returns and
		/// cancelled dialogs.
		/// </summary>
		private async void signInButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var entityManager = App.EntityManagerProvider.GetMaster();
				// Clears any bearer header left from an earlier attempt, so the later Add does not
				// put a second Authorization value on the client.
				entityManager.DataService.HttpClient.DefaultRequestHeaders.Remove("Authorization");

				// Only a null id is rejected here; an empty string passes this check.
				if (vm.LoginId == null)
				{
					MessageBox.Show("Enter Username and Password!", "Login Info", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
				// The "system" account is refused with the same message as a bad password,
				// compared case-insensitively through ToLower.
				if (vm.LoginId.ToLower() == "system")
				{
					MessageBox.Show("Incorrect login or password! Please retry!", "Login Info", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				this.IsEnabled = false;
				vm.IsWaitIndicatorVisible = true;
				vm.WaitIndicatorText = "Verifying Your Credentials...";

				// When required registry values are missing, the preferences dialog is shown as
				// the new main window; a false result aborts the login, while true or null
				// continues.
				var result =await RegistryHelper.CheckRequiredValuesForSuccessfullLogin(true);
				if (!result)
				{
					Application.Current.MainWindow = new MaintainPreferences(null);
					if (Application.Current.MainWindow.ShowDialog() == false)
					{
						return;
					}
				}

				LoginWindow loginWindow = Window.GetWindow(this) as LoginWindow;
				System.Diagnostics.Debug.Assert(loginWindow != null, "loginWindow != null");
				bool forceLogin = false;
				// Loops only to retry the token request: a normal response breaks out, and the
				// "session_exists" error sets forceLogin and continues, so the next request asks
				// for the other session to be ended.
				while (true)
				{
					try
					{
						// The token request runs on a thread-pool thread with the client id and
						// secret from app settings, keeping the UI thread free during the call.
						var resultJson = await Task.Run(() => vm.GetApiToken(System.Configuration.ConfigurationManager.AppSettings["ClientId"], System.Configuration.ConfigurationManager.AppSettings["ClientSecret"], forceLogin));
						var result2 = JsonConvert.DeserializeObject<AuthenticationToken>(resultJson);
						entityManager.DataService.HttpClient.DefaultRequestHeaders.Add("Authorization",
							"Bearer " + AuthenticationToken.AccessToken);

						// The same JSON is read again as a flat string dictionary to pick up an
						// optional "usage" entry; a password-policy or expiry usage opens the
						// credential dialog, then drops the header and ends the login.
						var values = JsonConvert.DeserializeObject<Dictionary<string, string>>(resultJson);
						var usage = values.FirstOrDefault(p => p.Key == "usage").Value;

						if (usage != null)
						{
							if (usage == "password_policy" || usage == "password_expired")
							{
								var newWin = new MaintainUserCredential { Owner = Window.GetWindow(this) };
								var dlg = newWin.ShowDialog();
								entityManager.DataService.HttpClient.DefaultRequestHeaders.Remove("Authorization");
								return;
							}
						}

						break;
					}
					catch (Exception ex)
					{
						// Login refusals arrive as exceptions whose Message is an error code; each
						// known code gets its own message and ends the click, and any other
						// exception is rethrown to the outer handler.
						var exception = ex;
						if (exception.Message == "password_policy")
						{
							MessageBox.Show("Your Password does not match password Policy. Kindly set new password!", "Password Policy",
								MessageBoxButton.OK, MessageBoxImage.Error);
							var newWin = new MaintainUserCredential { Owner = Window.GetWindow(this) };
							var dlg = newWin.ShowDialog();
							// A dialog result of true exits the process; cancelling returns to the
							// login screen.
							if (dlg == true)
							{
								Environment.Exit(0);
							}
							return;
						}
						if (exception.Message == "password_expired")
						{
							MessageBox.Show("Your Password has expired. Kindly set new password!", "Password Expired",
								MessageBoxButton.OK, MessageBoxImage.Error);
							var newWin = new MaintainUserCredential { Owner = Window.GetWindow(this) };
							var dlg = newWin.ShowDialog();
							if (dlg == true)
							{
								Environment.Exit(0);
							}
							return;
						}
						if (exception.Message == "invalid_client_version")
						{
							FocusManager.SetFocusedElement(this, LoginIdText);
							Keyboard.Focus(LoginIdText);
							MessageBox.Show("Client and server version mismatch. Kindly contact your administrator/nordetra to resolve the issue!", "Error",
								MessageBoxButton.OK, MessageBoxImage.Error);
							return;
						}
						if (exception.Message == "licenses_exceeded")
						{
							FocusManager.SetFocusedElement(this, LoginIdText);
							Keyboard.Focus(LoginIdText);
							MessageBox.Show("Number of users exceed license count, please contact NordeTra for additional licenses!", "License Manager",
								MessageBoxButton.OK, MessageBoxImage.Warning);
							return;
						}
						if (exception.Message == "session_exists")
						{
							// Answering No keeps the existing session and ends the click; Yes
							// retries with forceLogin set.
							if (MessageBox.Show("There is already a session for this user, which will be terminated if you proceed. Do you wish to proceed?", "",
								MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                            {
								return;
							}
							forceLogin = true;
							continue;
						}
						FocusManager.SetFocusedElement(this, LoginIdText);
						Keyboard.Focus(LoginIdText);
						throw;
					}
				}

				// A non-null result lists objects that need corrections; it is shown and the
				// process exits before any cache is built.
				var requiredCorrections = await RepositoryServer.CheckPendingOperations();

				if (requiredCorrections != null)
				{
					MessageBox.Show(requiredCorrections, "Following objects require corrections!", MessageBoxButton.OK,
						MessageBoxImage.Error);
					Environment.Exit(0);
				}

				vm.WaitIndicatorText = "Building Master Cache...";
				await RepositoryBuildCache.RefreshMstCache();

				// Users flagged for first login must change their credentials here; a successful
				// change exits the process, and cancelling returns to the login screen.
				MstUser loggedInUser = await RepositoryServer.GetMstUser_ByUserName(AuthenticationToken.Username);
				if (loggedInUser.IsFirstLogin)
				{
					var newWin = new MaintainUserCredential { Owner = Window.GetWindow(this) };
					var dlg = newWin.ShowDialog();
					if (dlg == true)
					{
						Environment.Exit(0);
					}
					return;
				}

				vm.WaitIndicatorText = "Building Company Cache...";
				var accessibleCompanies = await RepositoryServer.GetMstCompanies_Loggable();
				App.AccessibleCompanies = accessibleCompanies;
				// Each company's cache is built in turn, awaited one at a time; a company with no
				// system setting of id 6 stops the application.
				foreach (var accessibleCompany in accessibleCompanies)
				{
					await RepositoryBuildCache.RefreshComCache(accessibleCompany.Id);
					ComSystemSetting optimizeFolderDocumentEntry = RepositoryLocal.GetComSystemSetting_ById(accessibleCompany.Id, 6);
					if (optimizeFolderDocumentEntry == null)
					{
						MessageBox.Show("Run 'UpdateAttribute' script For Company " + accessibleCompany.Name + ".");
						Environment.Exit(0);
						return;
					}
				}

				// With no accessible company, a user whose kind is the default value or
				// SystemAdministrator is logged in with a null company id; any other user loses
				// the bearer header and is refused.
				if (App.AccessibleCompanies.Count == 0)
				{
					if (loggedInUser.UserKind == default(UserKindsEnum) || loggedInUser.UserKind == UserKindsEnum.SystemAdministrator)
					{
						loginWindow.LoginSuccessfull(null);
					}
					else
					{
						App.EntityManagerProvider.RemoveAuthorizationFromHeaders();
						MessageBox.Show("Company access not available, please contact your administrator!");
						return;
					}
				}
				// Tells bindings to re-read MstCompanies so the picker shows the companies just
				// loaded.
				vm.RaisePropertyChanged("MstCompanies");


				// With several companies, the Enter button is relabelled and the sign-in button
				// hidden, leaving the user to pick a company and press Enter; with exactly one,
				// login completes with its id.
				if (App.AccessibleCompanies.Count > 1)
				{
					EnterButton.Content = "Login";
					SignInButton.Visibility = Visibility.Collapsed;
				}
				else if (App.AccessibleCompanies.Count == 1)
				{
					long companyId = App.AccessibleCompanies[0].Id;
					loginWindow.LoginSuccessfull(companyId);
				}
			}
			catch (Exception exc)
			{
				var msg = ExceptionHelper.GetCustomMessage(exc);
				MessageBox.Show(msg, "Error");
			}
			finally
			{
				this.IsEnabled = true;
				vm.IsWaitIndicatorVisible = false;
			}
		}

		/// <summary>
		/// Completes the login for the company chosen in the picker; nothing happens when no item
		/// is selected or the item is not an MstCompany.
		/// </summary>
		private void EnterButton_OnClick(object sender, RoutedEventArgs e)
		{
			if (ComboBoxEditCompanies.SelectedItem != null)
			{
				MstCompany mstCompany = ComboBoxEditCompanies.SelectedItem as MstCompany;
				if (mstCompany == null) return;

				long companyId = mstCompany.Id;

				LoginWindow loginWindow = Window.GetWindow(this) as LoginWindow;
				System.Diagnostics.Debug.Assert(loginWindow != null, "loginWindow != null");

				loginWindow.LoginSuccessfull(companyId);
			}
		}

		/// <summary>
		/// Fires on any visibility change but starts the focus timer only when the combo has become
		/// visible.
		/// </summary>
		private void ComboBoxEditCompanies_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (ComboBoxEditCompanies.Visibility == Visibility.Visible)
			{
				focusTimer.Start();
			}
		}

		/// <summary>
		/// Starts the support executable from the misc folder under the program location read from
		/// the registry settings.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{

			string location = RegistryHelper.GetSettingValue(SettingNamesEnum.ProgramLocation);
			location = Path.Combine(location, "misc\\veltevik-support.exe");

			System.Diagnostics.Process.Start(location);
		}
	}
}
