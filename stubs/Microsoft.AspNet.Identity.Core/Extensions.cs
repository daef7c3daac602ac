// Stand-in for ASP.NET Identity (Microsoft.AspNet.Identity.Core): the synchronous wrappers over the
// managers and the IIdentity helpers that read the user id and name claims.
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    internal static class Sync
    {
        // The stores finish their work before returning, so waiting here does not block on a
        // captured synchronisation context.
        internal static T Run<T>(Func<Task<T>> f) => Task.Run(f).GetAwaiter().GetResult();
    }

    public static class UserManagerExtensions
    {
        public static TUser FindById<TUser, TKey>(this UserManager<TUser, TKey> m, TKey userId)
            where TUser : class, IUser<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.FindByIdAsync(userId));
        public static TUser FindByName<TUser, TKey>(this UserManager<TUser, TKey> m, string userName)
            where TUser : class, IUser<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.FindByNameAsync(userName));
        public static TUser Find<TUser, TKey>(this UserManager<TUser, TKey> m, string userName, string password)
            where TUser : class, IUser<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.FindAsync(userName, password));
        public static IdentityResult Create<TUser, TKey>(this UserManager<TUser, TKey> m, TUser user)
            where TUser : class, IUser<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.CreateAsync(user));
        public static IdentityResult Create<TUser, TKey>(this UserManager<TUser, TKey> m, TUser user, string password)
            where TUser : class, IUser<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.CreateAsync(user, password));
        public static IdentityResult Update<TUser, TKey>(this UserManager<TUser, TKey> m, TUser user)
            where TUser : class, IUser<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.UpdateAsync(user));
        public static IdentityResult AddToRole<TUser, TKey>(this UserManager<TUser, TKey> m, TKey userId, string role)
            where TUser : class, IUser<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.AddToRoleAsync(userId, role));
        public static IdentityResult AddToRoles<TUser, TKey>(this UserManager<TUser, TKey> m, TKey userId, params string[] roles)
            where TUser : class, IUser<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.AddToRolesAsync(userId, roles));
        public static IdentityResult RemoveFromRole<TUser, TKey>(this UserManager<TUser, TKey> m, TKey userId, string role)
            where TUser : class, IUser<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.RemoveFromRoleAsync(userId, role));
        public static bool IsInRole<TUser, TKey>(this UserManager<TUser, TKey> m, TKey userId, string role)
            where TUser : class, IUser<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.IsInRoleAsync(userId, role));
        public static IList<string> GetRoles<TUser, TKey>(this UserManager<TUser, TKey> m, TKey userId)
            where TUser : class, IUser<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.GetRolesAsync(userId));
        public static string GenerateUserToken<TUser, TKey>(this UserManager<TUser, TKey> m, string purpose, TKey userId)
            where TUser : class, IUser<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.GenerateUserTokenAsync(purpose, userId));
        public static bool VerifyUserToken<TUser, TKey>(this UserManager<TUser, TKey> m, TKey userId, string purpose, string token)
            where TUser : class, IUser<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.VerifyUserTokenAsync(userId, purpose, token));
        public static IdentityResult ResetPassword<TUser, TKey>(this UserManager<TUser, TKey> m, TKey userId, string token, string newPassword)
            where TUser : class, IUser<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.ResetPasswordAsync(userId, token, newPassword));
    }

    public static class RoleManagerExtensions
    {
        public static TRole FindById<TRole, TKey>(this RoleManager<TRole, TKey> m, TKey roleId)
            where TRole : class, IRole<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.FindByIdAsync(roleId));
        public static TRole FindByName<TRole, TKey>(this RoleManager<TRole, TKey> m, string roleName)
            where TRole : class, IRole<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.FindByNameAsync(roleName));
        public static IdentityResult Create<TRole, TKey>(this RoleManager<TRole, TKey> m, TRole role)
            where TRole : class, IRole<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.CreateAsync(role));
        public static bool RoleExists<TRole, TKey>(this RoleManager<TRole, TKey> m, string roleName)
            where TRole : class, IRole<TKey> where TKey : IEquatable<TKey> => Sync.Run(() => m.RoleExistsAsync(roleName));
    }

    public static class IdentityExtensions
    {
        /// <summary>
        /// A null identity gives null in this stub, whereas ASP.NET Identity throws
        /// ArgumentNullException.
        /// </summary>
        public static string FindFirstValue(this ClaimsIdentity identity, string claimType) => identity?.FindFirst(claimType)?.Value;

        /// <summary>
        /// A null identity, or one that is not a ClaimsIdentity, gives null here; ASP.NET Identity
        /// also gives null for the second case but throws ArgumentNullException for a null
        /// identity.
        /// </summary>
        public static string GetUserId(this IIdentity identity) =>
            identity is ClaimsIdentity ci ? ci.FindFirstValue(ClaimTypes.NameIdentifier) : null;

        /// <summary>
        /// For an identity that is not a ClaimsIdentity, this stub falls back to its Name, and a
        /// null identity gives null; ASP.NET Identity returns null in the first case and throws
        /// ArgumentNullException in the second.
        /// </summary>
        public static string GetUserName(this IIdentity identity) =>
            identity is ClaimsIdentity ci ? ci.FindFirstValue(ClaimTypes.Name) : identity?.Name;
    }
}
