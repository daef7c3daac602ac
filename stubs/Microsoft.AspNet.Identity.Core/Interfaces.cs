// Stand-in for ASP.NET Identity (Microsoft.AspNet.Identity.Core): the user, role and store contracts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    public interface IUser<out TKey> { TKey Id { get; } string UserName { get; set; } }
    public interface IUser : IUser<string> { }
    public interface IRole<out TKey> { TKey Id { get; } string Name { get; set; } }
    public interface IRole : IRole<string> { }

    public interface IUserStore<TUser, in TKey> : IDisposable where TUser : class, IUser<TKey>
    {
        Task CreateAsync(TUser user);
        Task UpdateAsync(TUser user);
        Task DeleteAsync(TUser user);
        Task<TUser> FindByIdAsync(TKey userId);
        Task<TUser> FindByNameAsync(string userName);
    }
    public interface IUserStore<TUser> : IUserStore<TUser, string> where TUser : class, IUser<string> { }

    public interface IUserPasswordStore<TUser, in TKey> : IUserStore<TUser, TKey> where TUser : class, IUser<TKey>
    {
        Task SetPasswordHashAsync(TUser user, string passwordHash);
        Task<string> GetPasswordHashAsync(TUser user);
        Task<bool> HasPasswordAsync(TUser user);
    }

    public interface IUserRoleStore<TUser, in TKey> : IUserStore<TUser, TKey> where TUser : class, IUser<TKey>
    {
        Task AddToRoleAsync(TUser user, string roleName);
        Task RemoveFromRoleAsync(TUser user, string roleName);
        Task<IList<string>> GetRolesAsync(TUser user);
        Task<bool> IsInRoleAsync(TUser user, string roleName);
    }

    public interface IUserSecurityStampStore<TUser, in TKey> : IUserStore<TUser, TKey> where TUser : class, IUser<TKey>
    {
        Task SetSecurityStampAsync(TUser user, string stamp);
        Task<string> GetSecurityStampAsync(TUser user);
    }

    public interface IQueryableUserStore<TUser, in TKey> : IUserStore<TUser, TKey> where TUser : class, IUser<TKey>
    {
        IQueryable<TUser> Users { get; }
    }

    public interface IRoleStore<TRole, in TKey> : IDisposable where TRole : IRole<TKey>
    {
        Task CreateAsync(TRole role);
        Task UpdateAsync(TRole role);
        Task DeleteAsync(TRole role);
        Task<TRole> FindByIdAsync(TKey roleId);
        Task<TRole> FindByNameAsync(string roleName);
    }

    public interface IQueryableRoleStore<TRole, in TKey> : IRoleStore<TRole, TKey> where TRole : IRole<TKey>
    {
        IQueryable<TRole> Roles { get; }
    }

    public interface IPasswordHasher
    {
        string HashPassword(string password);
        PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword);
    }

    public enum PasswordVerificationResult { Failed = 0, Success = 1, SuccessRehashNeeded = 2 }

    public interface IIdentityValidator<in T>
    {
        Task<IdentityResult> ValidateAsync(T item);
    }

    public interface IUserTokenProvider<TUser, TKey> where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        Task<string> GenerateAsync(string purpose, UserManager<TUser, TKey> manager, TUser user);
        Task<bool> ValidateAsync(string purpose, string token, UserManager<TUser, TKey> manager, TUser user);
        Task NotifyAsync(string token, UserManager<TUser, TKey> manager, TUser user);
        Task<bool> IsValidProviderForUserAsync(UserManager<TUser, TKey> manager, TUser user);
    }

    public class IdentityResult
    {
        public IdentityResult(params string[] errors) : this((IEnumerable<string>)errors) { }
        /// <summary>
        /// Here an empty or null error list yields Succeeded true, so Failed() with no messages
        /// reports success; ASP.NET Identity marks every result built from errors as failed and
        /// uses a default message in place of a null list.
        /// </summary>
        public IdentityResult(IEnumerable<string> errors)
        {
            Errors = (errors ?? new string[0]).ToList();
            Succeeded = Errors.Count() == 0;
        }
        protected IdentityResult(bool success) { Succeeded = success; Errors = new string[0]; }
        public bool Succeeded { get; private set; }
        public IEnumerable<string> Errors { get; private set; }
        public static IdentityResult Success { get; } = new IdentityResult(true);
        public static IdentityResult Failed(params string[] errors) => new IdentityResult(errors);
    }
}
