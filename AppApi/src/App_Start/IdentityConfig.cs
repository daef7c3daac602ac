/*
 * Builds the user manager of the master database for each request, with relaxed user validation
 * and a token provider. The OWIN pipeline calls Create through CreatePerOwinContext.
 */
using System;
using AppModel.Master;
using AppUow.Master;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security.DataProtection;

namespace AppApi
{
    /// <summary>The user manager of the master database, one per request.</summary>
    public class ApplicationUserManager : UserManager<ApplicationUser>
    {
        public ApplicationUserManager(IUserStore<ApplicationUser> store)
            : base(store)
        {
        }

        public static ApplicationUserManager Create(IdentityFactoryOptions<ApplicationUserManager> options, IOwinContext context)
        {
            // The store reuses the request's MasterDbContext, so that context must be registered
            // on the OWIN context before this factory, as ConfigureAuth does.
            var manager = new ApplicationUserManager(new UserStore<ApplicationUser>(context.Get<MasterDbContext>()));
            // With both checks off, user names may hold any characters and several users may share
            // one email.
            manager.UserValidator = new UserValidator<ApplicationUser>(manager)
            {
                AllowOnlyAlphanumericUserNames = false,
                RequireUniqueEmail = false
            };
            // Password reset and browser-open tokens; the same protector purposes the controllers name.
            var provider = options.DataProtectionProvider ?? new DpapiDataProtectionProvider("Nordetra");
            // A token made here validates only against the same provider and purpose, and only
            // within 24 hours.
            manager.UserTokenProvider = new DataProtectorTokenProvider<ApplicationUser>(provider.Create("AuthMessageSender"))
            {
                TokenLifespan = TimeSpan.FromHours(24)
            };
            return manager;
        }
    }
}
