// Stand-in for ASP.NET Identity (Microsoft.AspNet.Identity.Core): UserManager, RoleManager and the
// user-name validator. The stores do the storage; the managers add hashing, validation and claims.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    public class UserManager<TUser, TKey> : IDisposable where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        public UserManager(IUserStore<TUser, TKey> store)
        {
            Store = store ?? throw new ArgumentNullException(nameof(store));
            // PasswordValidator is left null here, so any non-null password passes; ASP.NET
            // Identity's UserManager starts with a validator that requires at least six
            // characters.
            PasswordHasher = new PasswordHasher();
            UserValidator = new UserValidator<TUser, TKey>(this);
        }

        protected internal IUserStore<TUser, TKey> Store { get; set; }
        public IPasswordHasher PasswordHasher { get; set; }
        public IIdentityValidator<TUser> UserValidator { get; set; }
        public IIdentityValidator<string> PasswordValidator { get; set; }
        public IUserTokenProvider<TUser, TKey> UserTokenProvider { get; set; }

        public virtual IQueryable<TUser> Users =>
            (Store as IQueryableUserStore<TUser, TKey>)?.Users ?? throw new NotSupportedException("The store is not queryable.");

        private IUserPasswordStore<TUser, TKey> PasswordStore =>
            Store as IUserPasswordStore<TUser, TKey> ?? throw new NotSupportedException("The store holds no passwords.");
        private IUserRoleStore<TUser, TKey> RoleStore =>
            Store as IUserRoleStore<TUser, TKey> ?? throw new NotSupportedException("The store holds no roles.");

        public virtual Task<TUser> FindByIdAsync(TKey userId) => Store.FindByIdAsync(userId);
        public virtual Task<TUser> FindByNameAsync(string userName) => Store.FindByNameAsync(userName);

        public virtual async Task<TUser> FindAsync(string userName, string password)
        {
            var user = await FindByNameAsync(userName).ConfigureAwait(false);
            if (user == null) return null;
            return await CheckPasswordAsync(user, password).ConfigureAwait(false) ? user : null;
        }

        public virtual async Task<bool> CheckPasswordAsync(TUser user, string password)
        {
            var hash = await PasswordStore.GetPasswordHashAsync(user).ConfigureAwait(false);
            if (hash == null || password == null) return false;
            return PasswordHasher.VerifyHashedPassword(hash, password) != PasswordVerificationResult.Failed;
        }

        public virtual async Task<IdentityResult> CreateAsync(TUser user)
        {
            var result = await UserValidator.ValidateAsync(user).ConfigureAwait(false);
            if (!result.Succeeded) return result;
            if (Store is IUserSecurityStampStore<TUser, TKey> stamps)
                await stamps.SetSecurityStampAsync(user, Guid.NewGuid().ToString()).ConfigureAwait(false);
            await Store.CreateAsync(user).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        public virtual async Task<IdentityResult> CreateAsync(TUser user, string password)
        {
            var result = await ValidatePasswordAsync(password).ConfigureAwait(false);
            if (!result.Succeeded) return result;
            await PasswordStore.SetPasswordHashAsync(user, PasswordHasher.HashPassword(password)).ConfigureAwait(false);
            return await CreateAsync(user).ConfigureAwait(false);
        }

        public virtual async Task<IdentityResult> UpdateAsync(TUser user)
        {
            var result = await UserValidator.ValidateAsync(user).ConfigureAwait(false);
            if (!result.Succeeded) return result;
            await Store.UpdateAsync(user).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        private async Task<IdentityResult> ValidatePasswordAsync(string password)
        {
            // A null password gives a failed result in this stub, whereas ASP.NET Identity's
            // CreateAsync throws ArgumentNullException.
            if (password == null) return IdentityResult.Failed("Password is required.");
            return PasswordValidator == null ? IdentityResult.Success : await PasswordValidator.ValidateAsync(password).ConfigureAwait(false);
        }

        private async Task<TUser> GetUserAsync(TKey userId)
        {
            var user = await FindByIdAsync(userId).ConfigureAwait(false);
            if (user == null) throw new InvalidOperationException("UserId not found: " + userId);
            return user;
        }

        public virtual async Task<IdentityResult> AddToRolesAsync(TKey userId, params string[] roles)
        {
            var user = await GetUserAsync(userId).ConfigureAwait(false);
            var current = await RoleStore.GetRolesAsync(user).ConfigureAwait(false);
            foreach (var role in roles)
            {
                if (current.Contains(role)) return IdentityResult.Failed("User already in role.");
                await RoleStore.AddToRoleAsync(user, role).ConfigureAwait(false);
            }
            return await UpdateAsync(user).ConfigureAwait(false);
        }

        public virtual Task<IdentityResult> AddToRoleAsync(TKey userId, string role) => AddToRolesAsync(userId, role);

        public virtual async Task<IdentityResult> RemoveFromRoleAsync(TKey userId, string role)
        {
            var user = await GetUserAsync(userId).ConfigureAwait(false);
            if (!await RoleStore.IsInRoleAsync(user, role).ConfigureAwait(false)) return IdentityResult.Failed("User is not in role.");
            await RoleStore.RemoveFromRoleAsync(user, role).ConfigureAwait(false);
            return await UpdateAsync(user).ConfigureAwait(false);
        }

        public virtual async Task<bool> IsInRoleAsync(TKey userId, string role)
        {
            var user = await GetUserAsync(userId).ConfigureAwait(false);
            return await RoleStore.IsInRoleAsync(user, role).ConfigureAwait(false);
        }

        public virtual async Task<IList<string>> GetRolesAsync(TKey userId)
        {
            var user = await GetUserAsync(userId).ConfigureAwait(false);
            return await RoleStore.GetRolesAsync(user).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike ASP.NET Identity's default claims factory, this adds no security stamp claim and
        /// none of the user's stored claims.
        /// </summary>
        public virtual async Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType)
        {
            var id = new ClaimsIdentity(authenticationType, ClaimTypes.Name, ClaimTypes.Role);
            id.AddClaim(new Claim(ClaimTypes.NameIdentifier, Convert.ToString(user.Id), ClaimValueTypes.String));
            id.AddClaim(new Claim(ClaimTypes.Name, user.UserName, ClaimValueTypes.String));
            id.AddClaim(new Claim("http://schemas.microsoft.com/accesscontrolservice/2010/07/claims/identityprovider",
                "ASP.NET Identity", ClaimValueTypes.String));
            if (Store is IUserRoleStore<TUser, TKey> roles)
                foreach (var role in await roles.GetRolesAsync(user).ConfigureAwait(false))
                    id.AddClaim(new Claim(ClaimTypes.Role, role, ClaimValueTypes.String));
            return id;
        }

        public virtual async Task<string> GeneratePasswordResetTokenAsync(TKey userId) =>
            await GenerateUserTokenAsync("ResetPassword", userId).ConfigureAwait(false);

        public virtual async Task<IdentityResult> ResetPasswordAsync(TKey userId, string token, string newPassword)
        {
            var user = await GetUserAsync(userId).ConfigureAwait(false);
            if (!await VerifyUserTokenAsync(userId, "ResetPassword", token).ConfigureAwait(false))
                return IdentityResult.Failed("Invalid token.");
            var result = await ValidatePasswordAsync(newPassword).ConfigureAwait(false);
            if (!result.Succeeded) return result;
            await PasswordStore.SetPasswordHashAsync(user, PasswordHasher.HashPassword(newPassword)).ConfigureAwait(false);
            if (Store is IUserSecurityStampStore<TUser, TKey> stamps)
                await stamps.SetSecurityStampAsync(user, Guid.NewGuid().ToString()).ConfigureAwait(false);
            return await UpdateAsync(user).ConfigureAwait(false);
        }

        public virtual async Task<string> GenerateUserTokenAsync(string purpose, TKey userId)
        {
            if (UserTokenProvider == null) throw new NotSupportedException("No IUserTokenProvider is registered.");
            var user = await GetUserAsync(userId).ConfigureAwait(false);
            return await UserTokenProvider.GenerateAsync(purpose, this, user).ConfigureAwait(false);
        }

        public virtual async Task<bool> VerifyUserTokenAsync(TKey userId, string purpose, string token)
        {
            if (UserTokenProvider == null) throw new NotSupportedException("No IUserTokenProvider is registered.");
            var user = await FindByIdAsync(userId).ConfigureAwait(false);
            if (user == null) return false;
            return await UserTokenProvider.ValidateAsync(purpose, token, this, user).ConfigureAwait(false);
        }

        public virtual async Task<string> GetSecurityStampAsync(TKey userId)
        {
            var user = await GetUserAsync(userId).ConfigureAwait(false);
            // A store without security stamps gives null here; ASP.NET Identity throws
            // NotSupportedException.
            return Store is IUserSecurityStampStore<TUser, TKey> stamps
                ? await stamps.GetSecurityStampAsync(user).ConfigureAwait(false) : null;
        }

        /// <summary>
        /// No disposed flag is kept, so calls made after Dispose still go to the disposed store,
        /// where ASP.NET Identity's managers throw ObjectDisposedException.
        /// </summary>
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { if (disposing) Store.Dispose(); }
    }

    public class UserManager<TUser> : UserManager<TUser, string> where TUser : class, IUser<string>
    {
        public UserManager(IUserStore<TUser> store) : base(store) { }
    }

    public class RoleManager<TRole, TKey> : IDisposable where TRole : class, IRole<TKey> where TKey : IEquatable<TKey>
    {
        public RoleManager(IRoleStore<TRole, TKey> store) { Store = store ?? throw new ArgumentNullException(nameof(store)); }

        protected IRoleStore<TRole, TKey> Store { get; private set; }

        public virtual IQueryable<TRole> Roles =>
            (Store as IQueryableRoleStore<TRole, TKey>)?.Roles ?? throw new NotSupportedException("The store is not queryable.");

        public virtual async Task<IdentityResult> CreateAsync(TRole role)
        {
            if (string.IsNullOrWhiteSpace(role.Name)) return IdentityResult.Failed("Name cannot be null or empty.");
            if (await Store.FindByNameAsync(role.Name).ConfigureAwait(false) != null)
                return IdentityResult.Failed("Name " + role.Name + " is already taken.");
            await Store.CreateAsync(role).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        /// <summary>
        /// The role is stored without validation, so an empty or duplicate name is accepted, unlike
        /// ASP.NET Identity, which runs its role validator first.
        /// </summary>
        public virtual async Task<IdentityResult> UpdateAsync(TRole role)
        {
            await Store.UpdateAsync(role).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        public virtual Task<TRole> FindByIdAsync(TKey roleId) => Store.FindByIdAsync(roleId);
        public virtual Task<TRole> FindByNameAsync(string roleName) => Store.FindByNameAsync(roleName);
        public virtual async Task<bool> RoleExistsAsync(string roleName) => await FindByNameAsync(roleName).ConfigureAwait(false) != null;

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { if (disposing) Store.Dispose(); }
    }

    public class RoleManager<TRole> : RoleManager<TRole, string> where TRole : class, IRole<string>
    {
        public RoleManager(IRoleStore<TRole, string> store) : base(store) { }
    }

    public class UserValidator<TUser, TKey> : IIdentityValidator<TUser> where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        private readonly UserManager<TUser, TKey> _manager;
        public UserValidator(UserManager<TUser, TKey> manager) { _manager = manager; AllowOnlyAlphanumericUserNames = true; }
        public bool AllowOnlyAlphanumericUserNames { get; set; }
        /// <summary>
        /// Nothing in this stub reads RequireUniqueEmail, so e-mail uniqueness is never checked;
        /// ASP.NET Identity checks it when the flag is set.
        /// </summary>
        public bool RequireUniqueEmail { get; set; }

        public virtual async Task<IdentityResult> ValidateAsync(TUser item)
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(item.UserName)) errors.Add("Name cannot be null or empty.");
            else
            {
                if (AllowOnlyAlphanumericUserNames && !Regex.IsMatch(item.UserName, @"^[A-Za-z0-9@_\.]+$"))
                    errors.Add("User name " + item.UserName + " is invalid, can only contain letters or digits.");
                var owner = await _manager.FindByNameAsync(item.UserName).ConfigureAwait(false);
                if (owner != null && !owner.Id.Equals(item.Id)) errors.Add("Name " + item.UserName + " is already taken.");
            }
            return errors.Count > 0 ? IdentityResult.Failed(errors.ToArray()) : IdentityResult.Success;
        }
    }

    public class UserValidator<TUser> : UserValidator<TUser, string> where TUser : class, IUser<string>
    {
        public UserValidator(UserManager<TUser, string> manager) : base(manager) { }
    }
}
