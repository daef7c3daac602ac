/*
 * Exposes the company database context's entity sets as IQueryable properties on this Breeze EF6
 * context provider, so callers compose LINQ queries that run against the provider's Context only
 * when enumerated.
 */
using AppModel;
using AppModel.Company;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Management;
using System.Transactions;
using System.Data.SqlClient;
using Z.BulkOperations;
using Z.EntityFramework.Extensions;
using System.Net.NetworkInformation;
using Z.EntityFramework.Plus;
using System.Net.Mail;

namespace AppUow.Company
{
    public partial class CompanyRepository : EFContextProvider<CompanyDbContext>
    {
        #region Company specific data

        /// <summary>
        /// Gets queryable ComUsers.
        /// </summary>
        public IQueryable<ComUser> ComUsers
        {
            get
            {
                // Returns the DbSet itself with no filter, so a query built here covers every
                // ComUser row; the same holds for the getters below.
                return Context.ComUsers;
            }
        }

        /// <summary>
        /// Gets queryable ComTaskNotes.
        /// </summary>
        public IQueryable<ComTaskNote> ComTaskNotes
        {
            get
            {
                return Context.ComTaskNotes;
            }
        }

        /// <summary>
        /// Gets queryable ComTaskNoteMemos.
        /// </summary>
        public IQueryable<ComTaskNoteMemo> ComTaskNoteMemos
        {
            get
            {
                return Context.ComTaskNoteMemos;
            }
        }

        /// <summary>
        /// Gets queryable ComTaskHistoryEntries
        /// </summary>
        public IQueryable<ComTaskHistoryEntry> ComTaskHistoryEntries
        {
            get
            {
                return Context.ComTaskHistoryEntries;
            }
        }

        /// <summary>
        /// Gets queryable ComReminders.
        /// </summary>
        public IQueryable<ComReminder> ComReminders
        {
            get
            {
                return Context.ComReminders;
            }
        }

        /// <summary>
        /// These setter-bearing auto-properties are not read from Context like the getters above,
        /// so each stays null until something assigns it.
        /// </summary>
        public DbSet<ComFolderDeletionPoint> ComFolderDeletionPoints { get; set; }

        public DbSet<ComDocumentDeletionPoint> ComDocumentDeletionPoints { get; set; }

        /// <summary>
        /// Being static, this one dictionary is shared by every CompanyRepository instance for the
        /// whole process, keyed by an int.
        /// </summary>
        private static readonly Dictionary<int, ComActivityType> ActivityTypeCache = new Dictionary<int, ComActivityType>();

        #endregion 
    }
}
