/*
 * Four Web API actions return pages of at most ten reminders or notifications for a folder or a
 * document, each paired with the UserName of its ComUsers row. Each action loads the target
 * without change tracking and asks ComFolderQueryHelper.GetAllowedOperations which operations the
 * caller has on the relevant folder. It answers NotFound when the target is missing or ContentView
 * is not granted. Notification lists also drop entries whose ComUserSid belongs to the user named
 * "System". Results are sorted by Id descending and paged by skip, and exceptions other than
 * HttpResponseException are converted through ExceptionHelper.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Transactions;
using System.Web.Http;
using AppApi.Helpers;
using AppApi.Providers;
using AppModel.Company;
using AppUow.Company;
using AppUow.Helpers;
using Breeze.WebApi2;
using Microsoft.AspNet.Identity;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;

namespace AppApi.Controllers
{
    public partial class ApiCompanyController : ApiController
    {
		/// <summary>
		/// Getting paged folder reminder list
		/// </summary>
		public IHttpActionResult GetFolderReminderList(long comFolderId, int skip)
		{
			try
			{
				// The caller's ASP.NET Identity user id, which GetAllowedOperations uses so that
				// rights are evaluated for this user and not for the folder in general.
				var userId = User.Identity.GetUserId();

				var comFolder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comFolderId);
				if (comFolder == null)
				{
					return NotFound();
				}

				//Folder Authority control
				var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolder.Id, userId);
				// A caller without ContentView gets the same NotFound as for a missing folder, so
				// the two cases look identical from outside.
				if (!allowedOperations.Contains((long)AppModel.FolderOperationsEnum.ContentView))
				{
					return NotFound();
				}


                // The inner join adds the author's UserName, and a reminder whose ComUserSid has
                // no matching ComUsers row is left out. The orderby is required because LINQ to
                // Entities accepts Skip only on sorted input.
                var query = from x in _repository.ComReminders.AsNoTracking().Where(p => p.ComFolderId == comFolderId)
                            join y in _repository.ComUsers on x.ComUserSid equals y.Sid
                            orderby x.Id descending
                            select new { ComReminder = x, UserName = y.UserName };



                ////descending order by id
                var queryReturn = query.Skip(skip).Take(10);
			    // With skip=20 this page holds the 21st to 30th reminders counted from the highest
			    // Id. queryReturn is still an unexecuted IQueryable when it is wrapped here.
			    var apiResponse = new ApiResponse<IQueryable<dynamic>>(queryReturn);
			    return Ok(apiResponse);
			}
			catch (Exception exception)
			{
				// An HttpResponseException is rethrown as is with its status and stack. Any other
				// exception is turned by ExceptionHelper into one that is thrown from here.
				if (!(exception is System.Web.Http.HttpResponseException))
					throw ExceptionHelper.ThrowHttpResponseException(exception);
				throw;
			}
		}


		/// <summary>
		/// Getting paged folder notification list
		/// </summary>
        public IHttpActionResult GetFolderNotificationList(long comFolderId, int skip)
        {
            try
            {
                var userId = User.Identity.GetUserId();

                var comFolder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comFolderId);
                // Its Sid feeds the filter below, which removes notifications recorded under the
                // "System" user so that only user activity is listed.
                var sysUserSid = _repository.ComUsers.AsNoTracking().FirstOrDefault(p => p.UserName == "System");

                if (comFolder == null)
                {
                    return NotFound();
                }

                //Folder Authority control
                var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolder.Id, userId);
                if (!allowedOperations.Contains((long)AppModel.FolderOperationsEnum.ContentView))
                {
                    return NotFound();
                }


                // This uses the same join, newest-first order and ten-row page as the reminder
                // lists, plus the exclusion of the "System" user's entries.
                var query = from x in _repository.ComNotifications.AsNoTracking().Where(p => p.ComFolderId == comFolderId && p.ComUserSid != sysUserSid.Sid)
                            join y in _repository.ComUsers on x.ComUserSid equals y.Sid
                            orderby x.Id descending
                            select new { ComNotification = x, UserName = y.UserName };

                ////descending order by id
                var queryReturn = query.Skip(skip).Take(10);

                var apiResponse = new ApiResponse<IQueryable<dynamic>>(queryReturn);
                return Ok(apiResponse);
            }
            catch (Exception exception)
            {
                // Error handling is the same as in the other actions: HttpResponseException passes
                // through and other exceptions are converted.
                if (!(exception is System.Web.Http.HttpResponseException))
                    throw ExceptionHelper.ThrowHttpResponseException(exception);
                throw;
            }
        }


		/// <summary>
		/// Getting paged document reminder list
		/// </summary>
        public IHttpActionResult GetDocumentReminderList(long comDocumentId, int skip)
        {
            try
            {
                var userId = User.Identity.GetUserId();

                // For document lists, only the document's existence is checked here. Permission is
                // taken from its containing folder, not from the document.
                var comDocument = _repository.ComDocuments.AsNoTracking().FirstOrDefault(p => p.Id == comDocumentId);
                if (comDocument == null)
                {
                    return NotFound();
                }

                // The folder is found through the document's ComFolderId, so a user with
                // ContentView on that folder can list the reminders of every document in it.
                var comFolder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comDocument.ComFolderId);

                //Folder Authority control
                var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolder.Id, userId);
                if (!allowedOperations.Contains((long)AppModel.FolderOperationsEnum.ContentView))
                {
                    return NotFound();
                }

                // The filter is on ComDocumentId, so only reminders attached to this document are
                // returned, not those of the whole folder.
                var query = from x in _repository.ComReminders.AsNoTracking().Where(p => p.ComDocumentId == comDocumentId)
                            join y in _repository.ComUsers on x.ComUserSid equals y.Sid
                            orderby x.Id descending
                            select new { ComReminder = x, UserName = y.UserName };

                ////descending order by id
                var queryReturn = query.Skip(skip).Take(10);

                // The page is ten rows starting after skip rows of the newest-first list.
                var apiResponse = new ApiResponse<IQueryable<dynamic>>(queryReturn);
                return Ok(apiResponse);
            }
            catch (Exception exception)
            {
                if (!(exception is System.Web.Http.HttpResponseException))
                    throw ExceptionHelper.ThrowHttpResponseException(exception);
                throw;
            }
        }


		/// <summary>
		/// Getting paged document notification list
		/// </summary>
        public IHttpActionResult GetDocumentNotificationList(long comDocumentId, int skip)
        {
            try
            {
                var userId = User.Identity.GetUserId();

                var comDocument = _repository.ComDocuments.AsNoTracking().FirstOrDefault(p => p.Id == comDocumentId);
                if (comDocument == null)
                {
                    return NotFound();
                }

                var comFolder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == comDocument.ComFolderId);
                // This plays the same role as in the folder notification list, where its Sid
                // excludes the "System" user's notifications from the result.
                var sysUserSid = _repository.ComUsers.AsNoTracking().FirstOrDefault(p => p.UserName == "System");

                //Folder Authority control
                var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolder.Id, userId);
                if (!allowedOperations.Contains((long)AppModel.FolderOperationsEnum.ContentView))
                {
                    return NotFound();
                }

                // Notifications attached to this document are kept unless they were recorded under
                // the "System" user. Each is then joined to its author's UserName.
                var query = from x in _repository.ComNotifications.AsNoTracking().Where(p => p.ComDocumentId == comDocumentId && p.ComUserSid != sysUserSid.Sid)
                            join y in _repository.ComUsers on x.ComUserSid equals y.Sid
                            orderby x.Id descending
                            select new { ComNotification = x, UserName = y.UserName };

                ////descending order by id
                var queryReturn = query.Skip(skip).Take(10);

                var apiResponse = new ApiResponse<IQueryable<dynamic>>(queryReturn);
                return Ok(apiResponse);
            }
            catch (Exception exception)
            {
                // Error handling matches the other three actions.
                if (!(exception is System.Web.Http.HttpResponseException))
                    throw ExceptionHelper.ThrowHttpResponseException(exception);
                throw;
            }
        }
    }
}
