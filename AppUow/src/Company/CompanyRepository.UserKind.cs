using System;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using System.Linq;
using System.Web;
using Microsoft.AspNet.Identity;
using AppModel.Master;
using AppModel;
using AppUow.Master;

namespace AppUow.Company
{
    public partial class CompanyRepository : EFContextProvider<CompanyDbContext>
    {
        /// <summary>
        /// Classifies the signed-in user by checking in order: built-in flag, inactive state, then
        /// the SystemAdministrator and CompanyAdministrator roles. The first match wins, so a
        /// built-in user is never reported as an administrator.
        /// </summary>
        public UserKindsEnum GetLoggedInUser_UserKind()
        {
            // Takes the user id from the current HTTP request's identity, so this needs a live web
            // request.
            var loggedIn_UserSid = HttpContext.Current.User.Identity.GetUserId();
            // Users and roles come from the master database rather than this repository's company
            // context.
            using (var db = new MasterDbContext())
            {
                var user = db.MstUsers
                    .FirstOrDefault(p => p.Sid == loggedIn_UserSid);
                if (user == null)
                {
                    // Raised when no master user row has the identity's id.
                    throw new Exception("You have to be logged in proceed!!");
                }

                if (user.IsBuiltIn)
                {
                    return UserKindsEnum.BuiltIn;
                }

                if (user.RecordState == (int)UserRecordStatesEnum.InActive)
                {
                    return UserKindsEnum.InActive;
                }


                // A role kind needs an Active user. A user holding both roles gets
                // SystemAdministrator because that role is checked first.
                var systemAdministrator = db.MstUserRoles.FirstOrDefault(p =>
                    p.MstUser.RecordState == (int)UserRecordStatesEnum.Active && p.MstUser.Sid == user.Sid &&
                    p.MstRole.Name == "SystemAdministrator");
                if (systemAdministrator != null)
                {
                    return UserKindsEnum.SystemAdministrator;
                }
                var companyAdministrator = db.MstUserRoles.FirstOrDefault(p =>
                    p.MstUser.RecordState == (int)UserRecordStatesEnum.Active && p.MstUser.Sid == user.Sid &&
                    p.MstRole.Name == "CompanyAdministrator");
                if (companyAdministrator != null)
                {
                    return UserKindsEnum.CompanyAdministrator;
                }
                    
                // Users with neither administrator role fall through to plain User.
                return UserKindsEnum.User;
            }
        }
    }
}
