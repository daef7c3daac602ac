/*
 * Serves the minimum password length setting and resets a user's password for authorized callers.
 * ResetPassword first checks the confirmation and applies the length and complexity rule unless it
 * is switched off. It then confirms the caller may act on that account, stores the new hash, and
 * clears the first-login flag in the master database. Last, it writes an audit entry into each
 * company database over the same connection. Every outcome is reported as a string rather than an
 * HTTP status.
 */
using AppApi.Models;
using AppModel;
using AppModel.Master;
using AppUow.Company;
using AppUow.Master;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using System;
using System.Data.Entity;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace AppApi.Controllers
{
	[Authorize]
	public class ResetPasswordController : ApiController
	{
		protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
		{
			base.Initialize(controllerContext);
		}

		[HttpGet]
		[ActionName("GetPasswordPolicyLength")]
		public int GetPasswordPolicyLength()
		{
			var passwordPolicyLength = 6;

			using (var db = new MasterDbContext())
			{
				var policyName = MstSystemSettingsEnum.PasswordLength.ToString();
				// First throws when the row is missing, and nothing here catches it.
				var policy = db.MstSystemSettings.First(p => p.Name == policyName).VariableValue;

				passwordPolicyLength = Convert.ToInt32(policy);
			}

			return passwordPolicyLength;
		}

		[HttpPost]
		[ActionName("ResetPassword")]
		public async Task<string> ResetPassword(ResetPasswordViewModel resetPasswordViewModel)
		{
			var result = "Success";

			try
			{
				if (resetPasswordViewModel.Password != resetPasswordViewModel.ConfirmPassword) return "Error: password_mismatch";

				using (var db = new MasterDbContext()) //Update Master password
				{

					// The connection is opened explicitly so that it stays open across the
					// ChangeDatabase calls in the company loop.
					db.Database.Connection.Open();

					var passwordPolicy =
						db.MstSystemSettings.First(p => p.Name == MstSystemSettingsEnum.ShowPasswordPolicy.ToString()).VariableValue;

					var passwordPolicyLength =
								db.MstSystemSettings.First(p => p.Name == MstSystemSettingsEnum.PasswordLength.ToString()).VariableValue;

					var length = Convert.ToInt32(passwordPolicyLength);

					// The user named admin, in any case, and a ShowPasswordPolicy value of -1 both
					// skip the rules. With length 8, Abcdef1! passes, abcdef1! fails the pattern
					// for lacking an uppercase letter, and Abc1! fails the length check first.
					if (!(resetPasswordViewModel.UserName.ToLower() == "admin" || passwordPolicy == "-1"))
					{
						if (resetPasswordViewModel.Password.Length < length)
						{
							return "Error: password_length";
						}
						string pattern = "^(?=.*[a-z])(?=.*[A-Z])(?=.*\\d)(?=.*[^\\da-zA-Z]).{" + length.ToString() + ",}$";
						Regex regex = new Regex(pattern);
						if (!regex.IsMatch(resetPasswordViewModel.Password))
						{
							return "Error: password_policy";
						}
					}


					var store = new UserStore<ApplicationUser>(db);
					var userManager = new UserManager<ApplicationUser>(store);

					// A user resets their own password; the built-in user and a system administrator, who set
					// any password in the user admin, may reset another's.
					var callerKind = new MasterRepository().GetLoggedInUser_UserKind();
					if (callerKind != UserKindsEnum.BuiltIn && callerKind != UserKindsEnum.SystemAdministrator && !string.Equals(User.Identity.GetUserName(), resetPasswordViewModel.UserName, StringComparison.OrdinalIgnoreCase))
					{
						return "Error: unauthorized";
					}

					// An unknown user name gives null here, and the calls that follow then fail
					// into the catch.
					var user = userManager.FindByName(resetPasswordViewModel.UserName);

					// The hash is set through the store directly, so the checks above are the only
					// rules the new password meets.
					var passwordHash = userManager.PasswordHasher.HashPassword(resetPasswordViewModel.Password);

					await store.SetPasswordHashAsync(user, passwordHash);

					await store.UpdateAsync(user);

					var userModel = db.MstUsers.First(p => p.UserName == resetPasswordViewModel.UserName);
					userModel.IsFirstLogin = false;
					userModel.PasswordResetDate = DateTime.UtcNow;
					db.SaveChanges();

					var companies = db.MstCompanies.AsNoTracking().ToList();

					//Update Company passwords
					var masterDb = db.Database.Connection.Database;

					foreach (var company in companies)
					{
						db.Database.Connection.ChangeDatabase(company.Database);

						CompanyRepository.AddAuditEntry(db.Database, ComActivityTypesEnum.ResetPassword, user.Id, user.UserName, user.Id, user.UserName);

						db.Database.Connection.ChangeDatabase(masterDb);
					}
				}

				return result;
			}
			catch (Exception ex)
			{
				// Walks to the innermost exception, so the returned message comes from the deepest
				// cause, such as a database error wrapped by Entity Framework.
				var innerException = ex;
				while (innerException.InnerException != null)
				{
					innerException = innerException.InnerException;
				}

				return "Error: " + innerException.Message;
			}

		}
	}
}
