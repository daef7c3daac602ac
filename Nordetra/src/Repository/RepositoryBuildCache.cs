/*
 * Loads lookup data from the server into Breeze entity managers, with one pass for the master
 * database and one per company. Each Refresh method gets its manager from
 * App.EntityManagerProvider and runs its named server queries one after another, awaiting each
 * before starting the next. It resolves to true once all have finished, and a failed query
 * surfaces as an exception from the awaited task. The company pass then builds image objects for
 * icons and document extensions from the rows just loaded. The Build methods start a Refresh
 * without giving the caller anything to await.
 */
using System.Linq;
using System.Threading.Tasks;
using Breeze.Sharp;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Services;
using Attribute = System.Attribute;
using Nordetra.Helpers;

namespace Nordetra.Repository
{
    /// <summary>
    /// Holds only static members, so it keeps no state of its own; the loaded entities live in the
    /// managers returned by the provider.
    /// </summary>
    class RepositoryBuildCache
    {
        #region MasterCache

        /// <summary>
        /// Queries roles, companies, system settings and error messages through the master manager.
        /// Breeze merges query results into the manager that ran them, so filling that manager is
        /// the effect, and the returned value is true whenever the method completes.
        /// </summary>
        public static async Task<bool> RefreshMstCache()
        {

            EntityManager em = App.EntityManagerProvider.GetMaster();

            EntityQuery<MstRole> qryRoles = new EntityQuery<MstRole>();
            // From returns a new query rather than changing this one, which is why the result is
            // reassigned; the string names the server resource the query is sent to.
            qryRoles = qryRoles.From("GetAllRoles");
            var resultRoles = await em.ExecuteQuery(qryRoles);

            EntityQuery<MstCompany> qryMstCompanies = new EntityQuery<MstCompany>();
            qryMstCompanies = qryMstCompanies.From("GetAllCompanies");
            var resultMstCompanies = await em.ExecuteQuery(qryMstCompanies);

            EntityQuery<MstSystemSetting> qryMstSystemSettings = new EntityQuery<MstSystemSetting>();
            qryMstSystemSettings = qryMstSystemSettings.From("GetAllMstSystemSettings");
            var resultMstSystemSettings = await em.ExecuteQuery(qryMstSystemSettings);

            EntityQuery<MstErrorMessage> qryComErrorMessages = new EntityQuery<MstErrorMessage>();
            qryComErrorMessages = qryComErrorMessages.From("GetAllMstErrorMessages");
            var resultComErrorMessages = await em.ExecuteQuery(qryComErrorMessages);
            var comErrorMessages = resultComErrorMessages.ToList();

            return true;
        }

        /// <summary>
        /// As async void, this returns to its caller at the first incomplete await, so the caller
        /// cannot tell when the master data is loaded. An exception from RefreshMstCache is raised
        /// on the captured synchronization context instead of being returned in a task.
        /// </summary>
        public static async void BuildMstCache()

        {
            await RefreshMstCache();
        }
        #endregion

        #region CompanyCache
        /// <summary>
        /// Follows the master pass against the manager for companyId. Fourteen queries run in
        /// sequence, and only the icon and document extension lists are read afterwards, to attach
        /// images once every query has completed.
        /// </summary>
        public static async Task<bool> RefreshComCache(long companyId)
        {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);

            EntityQuery<ComActivityType> qryComActivityTypes = new EntityQuery<ComActivityType>();
            qryComActivityTypes = qryComActivityTypes.From("GetAllComActivityTypes");
            var resultComActivityTypes = await em.ExecuteQuery(qryComActivityTypes);
            var comActivityTypes = resultComActivityTypes.ToList();

            EntityQuery<ComFolderRole> qryComFolderRoles = new EntityQuery<ComFolderRole>();
            qryComFolderRoles = qryComFolderRoles.From("GetAllComFolderRoles");
            var resultComFolderRoles = await em.ExecuteQuery(qryComFolderRoles);
            var comFolderRoles = resultComFolderRoles.ToList();

            EntityQuery<ComFolderOperation> qryComFolderOperations = new EntityQuery<ComFolderOperation>();
            qryComFolderOperations = qryComFolderOperations.From("GetAllComFolderOperations");
            var resultComFolderOperations = await em.ExecuteQuery(qryComFolderOperations);
            var comFolderOperations = resultComFolderOperations.ToList();

            EntityQuery<ComFolderPermission> qryComFolderPermissions = new EntityQuery<ComFolderPermission>();
            qryComFolderPermissions = qryComFolderPermissions.From("GetAllComFolderPermissions");
            var resultComFolderPermissions = await em.ExecuteQuery(qryComFolderPermissions);
            var comFolderPermissions = resultComFolderPermissions.ToList();

            EntityQuery<ComIcon> qryComIcons = new EntityQuery<ComIcon>();
            qryComIcons = qryComIcons.From("GetAllComIcons");
            var resultComIcons = await em.ExecuteQuery(qryComIcons);
            var comIcons = resultComIcons.ToList();

            EntityQuery<ComSystemSetting> qryComSystemSettings = new EntityQuery<ComSystemSetting>();
            qryComSystemSettings = qryComSystemSettings.From("GetAllComSystemSettings");
            var resultComSystemSettings = await em.ExecuteQuery(qryComSystemSettings);
            var comSystemSettings = resultComSystemSettings.ToList();

            EntityQuery<ComAtomicDataType> qryComAtomicDataTypes = new EntityQuery<ComAtomicDataType>();
            qryComAtomicDataTypes = qryComAtomicDataTypes.From("GetAllComAtomicDataTypes");
            var resultComAtomicDataTypes = await em.ExecuteQuery(qryComAtomicDataTypes);
            var comAtomicDataTypes = resultComAtomicDataTypes.ToList();

            EntityQuery<ComAttribute> qryComAttributes = new EntityQuery<ComAttribute>();
            qryComAttributes = qryComAttributes.From("GetAllComAttributes");
            var resultComAttributes = await em.ExecuteQuery(qryComAttributes);
            var comAttributes = resultComAttributes.ToList();

            EntityQuery<ComExternalApplication> qryComExternalApplications = new EntityQuery<ComExternalApplication>();
            qryComExternalApplications = qryComExternalApplications.From("GetAllComExternalApplications");
            var resultComExternalApplications = await em.ExecuteQuery(qryComExternalApplications);
            var comExternalApplications = resultComExternalApplications.ToList();

            EntityQuery<ComRole> qryComRoles = new EntityQuery<ComRole>();
            qryComRoles = qryComRoles.From("GetAllComRoles");
            var resultComRoles = await em.ExecuteQuery(qryComRoles);
            var comRoles = resultComRoles.ToList();

            EntityQuery<ComDocumentExtension> qryComDocumentExtensions = new EntityQuery<ComDocumentExtension>();
            qryComDocumentExtensions = qryComDocumentExtensions.From("GetAllComDocumentExtensions");
            var resultComDocumentExtensions = await em.ExecuteQuery(qryComDocumentExtensions);
            var comDocumentExtensions = resultComDocumentExtensions.ToList();

            EntityQuery<ComFolderCategory> qryComFolderCategories = new EntityQuery<ComFolderCategory>();
            qryComFolderCategories = qryComFolderCategories.From("GetAllComFolderCategories");
            var resultComFolderCategories = await em.ExecuteQuery(qryComFolderCategories);
            var comFolderCategories = resultComFolderCategories.ToList();

            EntityQuery<ComDocumentClass> qryComDocumentClasses = new EntityQuery<ComDocumentClass>();
            qryComDocumentClasses = qryComDocumentClasses.From("GetAllComDocumentClasses");
            var resultComDocumentClasses = await em.ExecuteQuery(qryComDocumentClasses);
            var comDocumentClasses = resultComDocumentClasses.ToList();

            EntityQuery<ComFolder> qryComFolderRoots = new EntityQuery<ComFolder>();
            // This resource does not follow the GetAll naming used by the other queries; which
            // folders it returns is decided by the server.
            qryComFolderRoots = qryComFolderRoots.From("GetComFolderRoots");
            var resultComFolderRoots = await em.ExecuteQuery(qryComFolderRoots);
            var comFolderRoots = resultComFolderRoots.ToList();

            // now for each icon that is bitmap rather than a url, 
            // need to find each the bitmaps associated with the icon and turn the bitmap source 
            // into an image source
            foreach (ComIcon comIcon in comIcons)
            {
                // Icons with no ImageSource are skipped, so Bitmap, BitmapOpen and BitmapClose
                // keep whatever value the entity already had.
                if (comIcon.ImageSource == null)
                    continue;

                if (comIcon.IsInLibrary)
                {
                    // For library icons, ImageSource is a DevExpress image name. DXImageConverter
                    // parses it into a DXImageInfo, and DXImageExtension.ProvideValue, called with
                    // no service provider, yields the WPF ImageSource. If the conversion does not
                    // produce a DXImageInfo, the as cast gives null.
                    comIcon.Bitmap = ((new DXImageExtension { Image = new DXImageConverter().ConvertFrom(comIcon.ImageSource) as DXImageInfo })
                    .ProvideValue(null) as System.Windows.Media.ImageSource);
                }
                else
                {
                    // Only single-state icons set Bitmap; dual-state icons set the open and close
                    // pair instead and leave Bitmap untouched.
                    if (!comIcon.IsDualState)
                    {
                        // This is a pack-relative URI into this assembly's resources. For example,
                        // ImageSource "folder.png" becomes
                        // "/Nordetra;component/Images/nordetra/folder.png". A resource with that
                        // exact name must be built into the assembly.
                        comIcon.Bitmap = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Nordetra;component/Images/nordetra/" + comIcon.ImageSource, System.UriKind.Relative)); 
                    }
                    else
                    {
                        // Both names are ImageSource with a prefix in the same resource folder, so
                        // "folder.png" needs "open-folder.png" and "close-folder.png" built into
                        // the assembly.
                        comIcon.BitmapOpen = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Nordetra;component/Images/nordetra/open-" + comIcon.ImageSource, System.UriKind.Relative));
                        comIcon.BitmapClose = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Nordetra;component/Images/nordetra/close-" + comIcon.ImageSource, System.UriKind.Relative));
                    }
                }
            }
            // repeat the above for document extensions and icons for extensions
            foreach (ComDocumentExtension comDocumentExtension in comDocumentExtensions)
            {

                // Every extension gets its bitmap from FileIconManager, looked up by the
                // extension's Name; unlike the icon loop, there is no null check before the
                // lookup.
                comDocumentExtension.Bitmap = FileIconManager.FindIconForFilename(comDocumentExtension.Name, true);

            }

            // Reached only after all fourteen queries and both image loops finish; any earlier
            // exception ends the method without returning.
            return true;
        }

        /// <summary>
        /// Fire-and-forget form of RefreshComCache for one company, with the same async void
        /// behavior as BuildMstCache: callers cannot await completion or receive its result.
        /// </summary>
        public static async void BuildComCache(long companyId)
        {
            await RefreshComCache(companyId);
        }

    }
    #endregion

}
