// Stand-in for ASP.NET Identity (Microsoft.AspNet.Identity.EntityFramework): the user and role stores.
// They read and write the identity rows through the given EF6 context; writes are saved at once.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    /// <summary>
    /// Unlike the library's UserStore, this stub has no login, claim, email, phone, two-factor or
    /// lockout store, skips the null and disposed checks, and runs its queries and saves
    /// synchronously.
    /// </summary>
    public class UserStore<TUser> : IUserPasswordStore<TUser, string>, IUserRoleStore<TUser, string>,
        IUserSecurityStampStore<TUser, string>, IQueryableUserStore<TUser, string>, IUserStore<TUser>
        where TUser : IdentityUser
    {
        private readonly bool _ownsContext;

        public UserStore() : this(new IdentityDbContext()) { _ownsContext = true; }
        public UserStore(DbContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
            AutoSaveChanges = true;
        }

        public DbContext Context { get; private set; }
        public bool AutoSaveChanges { get; set; }
        public IQueryable<TUser> Users => Context.Set<TUser>();

        private Task Save()
        {
            if (AutoSaveChanges) Context.SaveChanges();
            return Task.FromResult(0);
        }

        public Task CreateAsync(TUser user) { Context.Set<TUser>().Add(user); return Save(); }

        public Task UpdateAsync(TUser user)
        {
            if (Context.Entry(user).State == EntityState.Detached) Context.Set<TUser>().Attach(user);
            if (Context.Entry(user).State == EntityState.Unchanged) Context.Entry(user).State = EntityState.Modified;
            return Save();
        }

        public Task DeleteAsync(TUser user) { Context.Set<TUser>().Remove(user); return Save(); }

        public Task<TUser> FindByIdAsync(string userId) =>
            Task.FromResult(Context.Set<TUser>().Include(u => u.Roles).FirstOrDefault(u => u.Id == userId));

        public Task<TUser> FindByNameAsync(string userName)
        {
            var name = userName?.ToUpperInvariant();
            return Task.FromResult(Context.Set<TUser>().Include(u => u.Roles).FirstOrDefault(u => u.UserName.ToUpper() == name));
        }

        public Task SetPasswordHashAsync(TUser user, string passwordHash) { user.PasswordHash = passwordHash; return Task.FromResult(0); }
        public Task<string> GetPasswordHashAsync(TUser user) => Task.FromResult(user.PasswordHash);
        public Task<bool> HasPasswordAsync(TUser user) => Task.FromResult(user.PasswordHash != null);

        public Task SetSecurityStampAsync(TUser user, string stamp) { user.SecurityStamp = stamp; return Task.FromResult(0); }
        public Task<string> GetSecurityStampAsync(TUser user) => Task.FromResult(user.SecurityStamp);

        private IdentityRole RoleByName(string roleName)
        {
            var name = roleName?.ToUpperInvariant();
            return Context.Set<IdentityRole>().FirstOrDefault(r => r.Name.ToUpper() == name);
        }

        /// <summary>
        /// A null or blank role name reaches the lookup and gives InvalidOperationException here,
        /// where the library throws ArgumentException first.
        /// </summary>
        public Task AddToRoleAsync(TUser user, string roleName)
        {
            var role = RoleByName(roleName) ?? throw new InvalidOperationException("Role " + roleName + " does not exist.");
            var link = new IdentityUserRole { UserId = user.Id, RoleId = role.Id };
            Context.Set<IdentityUserRole>().Add(link);
            if (!user.Roles.Contains(link)) user.Roles.Add(link);
            return Task.FromResult(0);
        }

        public Task RemoveFromRoleAsync(TUser user, string roleName)
        {
            var role = RoleByName(roleName);
            if (role != null)
            {
                var links = Context.Set<IdentityUserRole>().Where(r => r.UserId == user.Id && r.RoleId == role.Id).ToList();
                foreach (var link in links)
                {
                    user.Roles.Remove(link);
                    Context.Set<IdentityUserRole>().Remove(link);
                }
            }
            return Task.FromResult(0);
        }

        public Task<IList<string>> GetRolesAsync(TUser user)
        {
            var userId = user.Id;
            IList<string> names = (from ur in Context.Set<IdentityUserRole>()
                                   join r in Context.Set<IdentityRole>() on ur.RoleId equals r.Id
                                   where ur.UserId == userId
                                   select r.Name).ToList();
            return Task.FromResult(names);
        }

        public Task<bool> IsInRoleAsync(TUser user, string roleName)
        {
            var role = RoleByName(roleName);
            var userId = user.Id;
            return Task.FromResult(role != null && Context.Set<IdentityUserRole>().Any(r => r.UserId == userId && r.RoleId == role.Id));
        }

        public void Dispose() { if (_ownsContext) Context.Dispose(); }
    }

    /// <summary>
    /// Writes here call the synchronous SaveChanges and return a finished task, where the library's
    /// RoleStore awaits SaveChangesAsync; null roles are not checked.
    /// </summary>
    public class RoleStore<TRole> : IQueryableRoleStore<TRole, string> where TRole : IdentityRole
    {
        private readonly bool _ownsContext;

        public RoleStore() : this(new IdentityDbContext()) { _ownsContext = true; }
        public RoleStore(DbContext context) { Context = context ?? throw new ArgumentNullException(nameof(context)); }

        public DbContext Context { get; private set; }
        public IQueryable<TRole> Roles => Context.Set<TRole>();

        public Task CreateAsync(TRole role) { Context.Set<TRole>().Add(role); Context.SaveChanges(); return Task.FromResult(0); }

        public Task UpdateAsync(TRole role)
        {
            if (Context.Entry(role).State == EntityState.Detached) Context.Set<TRole>().Attach(role);
            Context.Entry(role).State = EntityState.Modified;
            Context.SaveChanges();
            return Task.FromResult(0);
        }

        public Task DeleteAsync(TRole role) { Context.Set<TRole>().Remove(role); Context.SaveChanges(); return Task.FromResult(0); }

        public Task<TRole> FindByIdAsync(string roleId) => Task.FromResult(Context.Set<TRole>().FirstOrDefault(r => r.Id == roleId));

        public Task<TRole> FindByNameAsync(string roleName)
        {
            var name = roleName?.ToUpperInvariant();
            return Task.FromResult(Context.Set<TRole>().FirstOrDefault(r => r.Name.ToUpper() == name));
        }

        public void Dispose() { if (_ownsContext) Context.Dispose(); }
    }
}
