/*
 * Issues OAuth bearer tokens for the app's clients through OWIN's authorization-server hooks.
 * ValidateClientAuthentication runs first: it looks up the client, checks desktop secrets and
 * whether the client is active, and stores request values (force-login flag, version, application,
 * client id, allowed origin, refresh lifetime) in the OWIN context under "as:" keys.
 * GrantResourceOwnerCredentials reads those keys back, checks the user's password, the license
 * count and any existing session, then records a new MstSession row. It builds an identity with
 * role, session and client claims, and flags password-policy status. TokenEndpoint sets the expiry
 * from the client's access-token lifetime and copies the ticket properties into the response, and
 * GrantRefreshToken re-issues tickets only to the client they were issued to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.OAuth;
using AppModel.Master;
using AppUow.Master;
using System.Configuration;
using AppModel;
using AppUow.Helpers;
using Z.EntityFramework.Plus;
using System.Text.RegularExpressions;

namespace AppApi.Providers
{
    public class ApplicationOAuthProvider : OAuthAuthorizationServerProvider
    {
        /// <summary>
        /// Compared only in ValidateClientRedirectUri; the constructor refuses null, so that
        /// comparison is always against a real id.
        /// </summary>
        private readonly string _publicClientId;

        public ApplicationOAuthProvider(string publicClientId)
        {
            if (publicClientId == null)
            {
                throw new ArgumentNullException("publicClientId");
            }

            _publicClientId = publicClientId;
        }
        /// <summary>
        /// Returns licensed seats minus active, non-built-in users, so a negative result means more
        /// active users than licenses. The license setting is decrypted with this machine's
        /// signature, and any value that fails the checks below counts as zero licenses.
        /// </summary>
        public int GetUnusedLicenseCount(MasterDbContext masterDbContext )
        {
            string localSignature = ComputerSignature.Value();
            // First throws if the license-key setting row is missing; only a null or empty value
            // skips decryption and leaves the count at zero.
            MstSystemSetting licenseSetting = masterDbContext.MstSystemSettings.First(p=>p.Id == (long)MstSystemSettingsEnum.LicenseKey);
            string licenseAssigned = "0";
            if (licenseSetting.VariableValue != null && licenseSetting.VariableValue != "")
            {
                try
                {
                    string decrypted = ComputerSignature.Decrypt(licenseSetting.VariableValue, localSignature);
                    // The plaintext is read as the signature's first 12 characters, then the
                    // count, then the rest of the signature. The count's length is the total
                    // length minus the signature length; e.g. a 20-character signature and a
                    // 23-character plaintext give a 3-character count starting at index 12.
                    licenseAssigned = decrypted.Substring(12, decrypted.Length - localSignature.Length);
                    // Rejoins the characters around the count. The result must equal the local
                    // signature and the count must parse as an integer, or the license is treated
                    // as zero.
                    string forCheckSignature = decrypted.Substring(0, 12) + decrypted.Substring(12 + licenseAssigned.Length);
                    int canConvert;
                    if (localSignature != forCheckSignature || !int.TryParse(licenseAssigned, out canConvert))
                        licenseAssigned = "0";
                }
                catch (Exception)
                {
                    // Any failure in decrypting or slicing also yields zero licenses; for
                    // instance, a plaintext shorter than the signature makes Substring throw.
                    licenseAssigned = "0";
                }
            }
            // This parse cannot fail, since licenseAssigned is either a value TryParse accepted or
            // "0".
            int licensesCount = int.Parse(licenseAssigned );
            // Built-in accounts and non-active users do not use up a license.
            int unavailableUserCount = masterDbContext.MstUsers.Count(p => p.RecordState == (byte)UserRecordStatesEnum.Active && p.IsBuiltIn == false);
            int availableCount = licensesCount - unavailableUserCount;

            return availableCount;
        }

        /// <summary>
        /// Handles password grants. It relies on ValidateClientAuthentication having stored the
        /// "as:" values in the OWIN context earlier in the same request, and a missing version or
        /// application stops the grant before any user lookup. Each SetError followed by return
        /// ends the grant without a ticket.
        /// </summary>
        public override async Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            string client_version = context.OwinContext.Get<string>("as:client_version");
            if (client_version == null)
            {
                context.SetError("invalid_client_version", "invalid_client_version");
                return;
            }
            string clientApplication = context.OwinContext.Get<string>("as:client_application");
            if (clientApplication == null)
            {
                context.SetError("invalid_client_application", "invalid_client_application");
                return;
            }
            // Holds the request's client_id parameter or, failing that, the authenticated client
            // id; sessions below are keyed by user and this value. forcelogin is matched against
            // the exact string "True".
            string client_id = context.OwinContext.Get<string>("as:client_id");
            string forcelogin = context.OwinContext.Get<string>("as:forcelogin");
            string orginurl = context.OwinContext.Get<string>("as:clientAllowedOrigin");


            ApplicationUserManager userManager = context.OwinContext.GetUserManager<ApplicationUserManager>();
            // Email uniqueness is switched off on this request's user manager before the lookup.
            userManager.UserValidator = new UserValidator<ApplicationUser>(userManager) { RequireUniqueEmail = false };
            ApplicationUser user = await userManager.FindAsync(context.UserName, context.Password);

            // When the password check fails, an account that has no password hash can still sign
            // in with the configured first-login password. The user is marked IsFirstLogin and
            // that password is set through a reset token. Any other failure, including an unknown
            // user name, gets the generic invalid_grant error.
            if (user == null)
            {
                user = await userManager.FindByNameAsync(context.UserName);
                if (user != null && user.PasswordHash == null  && context.Password == ConfigurationManager.AppSettings["DefaultFirstLoginPassword"])
                {
                    using (MasterDbContext masterDb = new MasterDbContext())
                    {
                        // First throws if the identity user exists but no MstUsers row has the
                        // same user name.
                        masterDb.MstUsers.First((q) => q.UserName == context.UserName).IsFirstLogin = true;
                        masterDb.SaveChanges();
                    }

                    string PasswordResetToken = await userManager.GeneratePasswordResetTokenAsync(user.Id);
                    var result = await userManager.ResetPasswordAsync(user.Id, PasswordResetToken, ConfigurationManager.AppSettings["DefaultFirstLoginPassword"]);
                }
                else
                {
                    context.SetError("invalid_grant", "The user name or password is incorrect.");
                    return;
                }
            }
            // Inactive accounts receive the same error text as bad credentials.
            if (user.RecordState != (byte)UserRecordStatesEnum.Active)
            {
                context.SetError("invalid_grant", "The user name or password is incorrect.");
                return;
            }
            string sessionId = null;
            using (MasterDbContext _masdb = new MasterDbContext())
            {
                // The user names admin and system, in any letter case, skip the license check.
                // Other users are refused only when the count goes negative; e.g. 5 licenses and 5
                // active users give 0, which still lets the login through.
                if (!(context.UserName.ToLower() == "admin" || context.UserName.ToLower() == "system"))
                {
                    int availableCount = GetUnusedLicenseCount(_masdb);

                    if (availableCount < 0)
                    {
                        context.SetError("licenses_exceeded", "licenses_exceeded");
                        return;
                    }
                }
                // With forcelogin "True", an existing session for this user and client is removed
                // and replaced. Otherwise an existing session blocks the login with
                // session_exists. Only the first matching row is removed.
                if (forcelogin == "True")
                {
                    //remove session if user
                    MstSession Session = _masdb.MstSessions.FirstOrDefault((p) => p.MstUserSid == user.Id && p.MstClientApplicationId == client_id);
                    if (Session != null)
                    {
                        _masdb.MstSessions.Remove(Session);
                    }
                    _masdb.SaveChanges();

                }
                else
                {
                    MstSession Session = _masdb.MstSessions.FirstOrDefault((p) => p.MstUserSid == user.Id && p.MstClientApplicationId == client_id);
                    if (Session != null)
                    {
                        context.SetError("session_exists", "session_exists");
                        return;
                    }

                }
                {
                    sessionId = Guid.NewGuid().ToString();

                    MstSession newSession = new MstSession
                    {
                        MstUserSid = user.Id,
                        MstClientApplicationId = client_id,
                        CreationDateTime = DateTimeOffset.UtcNow
                    };
                    _masdb.MstSessions.Add(newSession);
                    _masdb.SaveChanges();
                    // Once the checks pass, a new session row is created, and its Sid, read after
                    // SaveChanges, becomes the session claim.
                    sessionId = newSession.Sid.ToString();
                }
            }


            ClaimsIdentity oAuthIdentity = await user.GenerateUserIdentityAsync(userManager, OAuthDefaults.AuthenticationType);
            ClaimsIdentity cookiesIdentity = await user.GenerateUserIdentityAsync(userManager, CookieAuthenticationDefaults.AuthenticationType);
            string _currentRoles = "";
            using (MasterDbContext _context = new MasterDbContext())
            {
                var roleStore = new RoleStore<IdentityRole>( _context);
    var roleManage = new RoleManager<IdentityRole>(roleStore);

    // Joins the user's role links to role names through a RoleManager over a fresh context, giving
    // a comma-separated list such as "Admin,Clerk". The list is split into role claims and also
    // passed to CreateProperties.
    IEnumerable<string> memberFees = user.Roles.Join(roleManage.Roles,
      x => x.RoleId,
      y => y.Id,
      (x, y) => y.Name); _currentRoles = string.Join(",", memberFees.Select(p => p));
            }
                string[] UserRoles = _currentRoles.Split(',');
            foreach (string role in UserRoles)
            {

                // Splitting an empty list yields one empty string, which this check skips, so a
                // user with no roles gets no role claim.
                if (role != "")
                    oAuthIdentity.AddClaim(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", role));
            }

            // Ties the token to the MstSession row created above.
            Claim SessionIdClaim = new Claim("veltevikSessionId", sessionId);
            oAuthIdentity.AddClaim(SessionIdClaim);

            AuthenticationProperties properties;
            using (MasterDbContext _context = new MasterDbContext())
            {
                // Built-in users skip the first-login and password-policy checks and always get
                // usage "Normal".
                MstUser currentUser = _context.MstUsers.First(q => q.UserName == context.UserName);
                if (currentUser.IsBuiltIn == false)
                {
                    using (var _repo = new AuthRepository())
                    {
                        var client = _repo.FindClient(context.ClientId);
                        // Web clients may not finish a first login. The error is set, and the
                        // session row just created is deleted directly in the database through the
                        // Z.EntityFramework.Plus Delete extension, so the failed web login leaves
                        // no session behind.
                        if (client != null && client.ApplicationType == (byte)ClientApplicationType.WebClient && currentUser.IsFirstLogin)
                        {
                                context.SetError("first_login", "Please reset  your password using Desktop Client Application!");
                            _context.MstSessions.Where(p => p.MstUserSid == user.Id && p.MstClientApplicationId == client_id).Delete();
                            return;
                        }
                    }
                    // The three settings are stored as strings. Each row must exist or First
                    // throws, and the length and expiry values must convert to integers or
                    // Convert.ToInt32 throws; a null value converts to 0.
                    var passwordExpireEnable = _context.MstSystemSettings.First(p => p.Name == MstSystemSettingsEnum.ShowPasswordPolicy.ToString()).VariableValue;
                    var _PasswordPolicyExpiryDays = _context.MstSystemSettings.First(p => p.Name == MstSystemSettingsEnum.PasswordLifeInDays.ToString()).VariableValue;
                    var _PasswordPolicyMinLength = _context.MstSystemSettings.First(p => p.Name == MstSystemSettingsEnum.PasswordLength.ToString()).VariableValue;
                    var __PasswordPolicyExpiryEnable = Convert.ToInt32 (_PasswordPolicyExpiryDays);
                    var _PasswordPolicyMinLengthconverted= Convert.ToInt32(_PasswordPolicyMinLength);
                    // A ShowPasswordPolicy value of "-1" turns off the pattern check and the
                    // expiry check alike.
                    if (passwordExpireEnable !="-1")
                    {
                        // Requires at least one lowercase letter, one uppercase letter, one digit
                        // and one other character, with the configured minimum length. With length
                        // 8, "Abcdef1!" matches, but "abcdef1!" has no uppercase letter and fails.
                        string pattern = @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[^\da-zA-Z]).{" + _PasswordPolicyMinLengthconverted + ",}$";
                        Regex validatePasswordAgainstPatternRegEx = new Regex(pattern);

                        // The check runs on the plain password sent with this request.
                        if(validatePasswordAgainstPatternRegEx.IsMatch(context.Password)==false)
                    {
                        using (var _repo = new AuthRepository())
                        {
                            var client = _repo.FindClient(context.ClientId);
                            // Web clients are refused and their new session is deleted. Other
                            // clients still receive a token, marked with a LimitedUsage claim and
                            // usage "password_policy".
                            if (client != null && client.ApplicationType == (byte)ClientApplicationType.WebClient )
                            {
                                context.SetError("password_policy", "Your Password does not match password Policy. Kindly reset  your password using Desktop Client Application!");
                                _context.MstSessions.Where(p => p.MstUserSid == user.Id && p.MstClientApplicationId == client_id).Delete();
                                return;
                            }
                        }
                        var weakpass = new Claim("LimitedUsage", "password_policy");
                        oAuthIdentity.AddClaim(weakpass);
                            properties = CreateProperties(context.ClientId, user.UserName, _currentRoles, "password_policy");
                        }
                        else
                    {
                        // Expiry applies only when a reset date is recorded and the configured
                        // life in days is positive. E.g. a password reset 100 days ago with a
                        // 90-day life has expired: web clients are then refused, and others get a
                        // token limited with "password_expired".
                        if (currentUser.PasswordResetDate != null && __PasswordPolicyExpiryEnable > 0)
                        {

                            if (((DateTime)currentUser.PasswordResetDate).AddDays(__PasswordPolicyExpiryEnable) < DateTime.UtcNow)
                            {
                                using (var _repo = new AuthRepository())
                                {
                                    var client = _repo.FindClient(context.ClientId);
                                    if (client != null && client.ApplicationType == (byte)ClientApplicationType.WebClient)
                                    {
                                        context.SetError("password_expired", "Your Password has expired. Kindly set new password using Desktop Client Application!");
                                        _context.MstSessions.Where(p => p.MstUserSid == user.Id && p.MstClientApplicationId == client_id).Delete();
                                        return;
                                    }
                                }
                                var expiredPassword = new Claim("LimitedUsage", "password_expired");
                                oAuthIdentity.AddClaim(expiredPassword);
                                properties = CreateProperties(context.ClientId, user.UserName, _currentRoles, "password_expired");
                            }
                            else
                                properties = CreateProperties(context.ClientId, user.UserName, _currentRoles, "Normal");
                        }
                        else
                            properties = CreateProperties(context.ClientId, user.UserName, _currentRoles, "Normal");
                    }
                    }
                    else
                        properties = CreateProperties(context.ClientId, user.UserName, _currentRoles, "Normal");

                    _context.SaveChanges();

                }
                else
                {
                    properties = CreateProperties(context.ClientId, user.UserName, _currentRoles, "Normal");
                }
            }

            // Added after all checks pass. client_id is the value stored under as:client_id, which
            // differs from context.ClientId when the request sent its own client_id parameter.
            Claim Cc = new Claim("client_id", client_id);
            oAuthIdentity.AddClaim(Cc);

            // Validated issues the token with these properties, which TokenEndpoint later copies
            // into the response.
            var ticket = new AuthenticationTicket(oAuthIdentity, properties);

            context.Validated(ticket);

        }
        /// <summary>
        /// Sets the token expiry to the client's AccessTokenLifeTime in minutes from now, then
        /// copies every ticket property into the JSON response. .expires is rewritten from
        /// ExpiresUtc in round-trip ("o") format so it shows the per-client lifetime. First throws
        /// if the as:client_id property or the client row is missing.
        /// </summary>
        public override Task TokenEndpoint(OAuthTokenEndpointContext context)
        {
            KeyValuePair<string, string> clientId = context.Properties.Dictionary.First((p) => p.Key == "as:client_id");
            using (MasterDbContext _context = new MasterDbContext())
            {
                // The lookup uses the as:client_id property, which CreateProperties filled from
                // context.ClientId.
                MstClientApplication client = _context.MstClientApplications.First((p) => p.Id == clientId.Value);
                string userName = context.Identity.Name;
                context.Properties.ExpiresUtc = DateTime.UtcNow.AddMinutes(client.AccessTokenLifeTime);
            }
            foreach (KeyValuePair<string, string> property in context.Properties.Dictionary)
            {

                if (property.Key == ".expires")
                {
                    context.AdditionalResponseParameters.Add(property.Key, context.Properties.ExpiresUtc.Value.ToString("o", CultureInfo.InvariantCulture));
                }
                else
                {
                    context.AdditionalResponseParameters.Add(property.Key, property.Value);
                }
            }

            return Task.FromResult<object>(null);
        }

        // This method is used for client credential verification
        public override Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            string clientId = string.Empty;
            string clientSecret = string.Empty;
            MstClientApplication client = null;

            // Basic-auth credentials are tried first, then form fields, and either call fills
            // context.ClientId.
            if (!context.TryGetBasicCredentials(out clientId, out clientSecret))
            {
                context.TryGetFormCredentials(out clientId, out clientSecret);
            }
            // A missing client id is refused outright; Rejected marks the context as failed in
            // addition to setting the error.
            if(context.ClientId== null)
            {
                context.SetError("invalid_clientId", string.Format("Client is not registered in the system."));
                context.Rejected();
                return Task.FromResult<object>(null);
            }
            using (AuthRepository _repo = new AuthRepository())
            {
                client = _repo.FindClient(context.ClientId);
            }
            if (client == null)
            {
                context.SetError("invalid_clientId", string.Format("Client '{0}' is not registered in the system.", context.ClientId));
                return Task.FromResult<object>(null);
            }
            else
            {
                // Only desktop clients must send a secret, whose hash must equal the stored
                // Secret. Other client types are accepted by id alone.
                if (client.ApplicationType == (byte)ClientApplicationType.DesktopClient)
                {
                    if (string.IsNullOrWhiteSpace(clientSecret))
                    {
                        context.SetError("invalid_clientId", "Client secret should be sent.");
                        return Task.FromResult<object>(null);
                    }
                    else
                    {
                        if (client.Secret != Hasher.GetHash(clientSecret))
                        {
                            context.SetError("invalid_clientId", "Client secret is invalid.");
                            return Task.FromResult<object>(null);
                        }
                    }
                }

                // An inactive client fails even with a correct secret.
                if (!client.Active)
                {
                    context.SetError("invalid_clientId", "Client is inactive.");
                    return Task.FromResult<object>(null);
                }
                var forcelogin = context.Parameters.GetValues("forcelogin");
                var client_version = context.Parameters.GetValues("client_version");
                var client_application = context.Parameters.GetValues("client_application");
                var client_id = context.Parameters.GetValues("client_id");
                // Desktop clients get a wildcard allowed origin. Others get the configured
                // clientUrl, lowercased and with its last character cut, such as a trailing slash;
                // an empty setting would make Substring throw.
                if (client.ApplicationType == (byte)ClientApplicationType.DesktopClient)
                {
                    context.OwinContext.Set<string>("as:clientAllowedOrigin", "*");
                }
                else
                {
                    string orginurl = ConfigurationManager.AppSettings["clientUrl"].ToString().ToLower();
                    orginurl = orginurl.Substring(0, orginurl.Length - 1);
                    context.OwinContext.Set<string>("as:clientAllowedOrigin", orginurl);
                }
                // These values are handed to GrantResourceOwnerCredentials. Only the first value
                // of a repeated form parameter is kept, and a missing parameter is stored as null,
                // which that method refuses for version and application.
                context.OwinContext.Set<string>("as:clientRefreshTokenLifeTime", client.RefreshTokenLifeTime.ToString());
                context.OwinContext.Set<string>("as:forcelogin", forcelogin != null ? forcelogin[0].ToString() : null);
                context.OwinContext.Set<string>("as:client_version", client_version != null ? client_version[0].ToString() : null);
                context.OwinContext.Set<string>("as:client_application", client_application != null ? client_application[0].ToString() : null);
                context.OwinContext.Set<string>("as:client_id", client_id != null ? client_id[0].ToString() : context.ClientId);

                context.Validated();
                return Task.FromResult<object>(null);
            }
        }

        public override Task ValidateClientRedirectUri(OAuthValidateClientRedirectUriContext context)
        {
            // Only the public client's redirect URI is checked, and it must be exactly the root of
            // the current request's host. Any other client or URI leaves the context unvalidated.
            if (context.ClientId == _publicClientId)
            {
                Uri expectedRootUri = new Uri(context.Request.Uri, "/");

                if (expectedRootUri.AbsoluteUri == context.RedirectUri)
                {
                    context.Validated();
                }
            }

            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Builds the properties that TokenEndpoint copies into the token response and from which
        /// GrantRefreshToken reads as:client_id. In this provider, usage is "Normal",
        /// "password_policy" or "password_expired".
        /// </summary>
        public static AuthenticationProperties CreateProperties(string clientId, string userName, string roles, string usage)
        {
            IDictionary<string, string> data = new Dictionary<string, string>
            {
                { "as:client_id", clientId },
                { "userName", userName },
                { "roles", roles  },
                { "usage", usage  }
            };
            return new AuthenticationProperties(data);
        }

        public override Task GrantRefreshToken(OAuthGrantRefreshTokenContext context)
        {
            // The indexer throws if as:client_id is missing. A refresh token is honored only for
            // the client it was issued to.
            var originalClient = context.Ticket.Properties.Dictionary["as:client_id"];
            var currentClient = context.ClientId;

            if (originalClient != currentClient)
            {
                context.SetError("invalid_clientId", "Refresh token is issued to a different clientId.");
                return Task.FromResult<object>(null);
            }

            // Change auth ticket for refresh token requests
            var newIdentity = new ClaimsIdentity(context.Ticket.Identity);

            // Replaces any earlier newClaim so repeated refreshes keep just one; the original
            // ticket's properties, including as:client_id, carry over to the new ticket.
            var newClaim = newIdentity.Claims.Where(c => c.Type == "newClaim").FirstOrDefault();
            if (newClaim != null)
            {
                newIdentity.RemoveClaim(newClaim);
            }
            newIdentity.AddClaim(new Claim("newClaim", "newValue"));

            var newTicket = new AuthenticationTicket(newIdentity, context.Ticket.Properties);
            context.Validated(newTicket);
            return Task.FromResult<object>(null);
        }
    }
}
