/*
 * Exposes the pending-change controls of the Breeze entity managers. The parameterless methods act
 * on the master manager, and the overloads that take a companyId act on that company's manager.
 * HasChanges reports unsaved additions, edits or deletions, RejectChanges reverts them, and
 * SaveChanges sends them to the server.
 */
using Nordetra.Models.Company;
using Breeze.Sharp;
using System;
using System.Threading.Tasks;

namespace Nordetra.Repository
{
    internal class RepositoryContext
    {
        #region master


        public static void RejectChanges()
        {
            var em = App.EntityManagerProvider.GetMaster();

            em.RejectChanges();

        }

        public static bool HasChanges()
        {

            var em = App.EntityManagerProvider.GetMaster();
            var hasChanges = em.HasChanges();

            return hasChanges;

        }


        /// <summary>
        /// A failed save surfaces as the manager's SaveException, rethrown with its stack trace
        /// intact; any other exception propagates as well.
        /// </summary>
        public static async Task<SaveResult> SaveChanges()
        {
            try
            {
                var em = App.EntityManagerProvider.GetMaster();
                var saveResult = await em.SaveChanges();
                return saveResult;
            }
            catch (SaveException)
            {
                throw;
            }
        }

        #endregion

        #region company
        public static bool HasChanges(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var hasChanges = em.HasChanges();

            return hasChanges;

        }


        public static void RejectChanges(long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);

            em.RejectChanges();

        }


        /// <summary>
        /// Saves only the given company's manager, which is where entities created by
        /// RepositoryCompany's New methods are sent.
        /// </summary>
        public static async Task<SaveResult> SaveChanges(long companyId)
        {
            try
            {
                var em = App.EntityManagerProvider.GetCompany(companyId);
                var saveResult = await em.SaveChanges();
                return saveResult;
            }
            catch (SaveException)
            {
                throw;
            }
        }

        #endregion


    }
}
