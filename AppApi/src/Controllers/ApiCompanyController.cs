/*
 * Serves read-only Web API endpoints for one company, whose database is chosen per request.
 * Initialize reads companyId from the route, gets that company's connection string from the master
 * database, and points the shared repository at it before any action runs. Document, task and
 * notification endpoints find the folder that owns the item and ask ComFolderQueryHelper which
 * operations the current user has there. Without ContentView they return NotFound, just as for a
 * missing item. Each action wraps its payload in an object with a single value property.
 */
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using Breeze.WebApi2;
using AppUow.Company;
using AppModel.Company;
using AppModel.Master;
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Collections.Generic;
using Microsoft.AspNet.Identity;
using System.Security.Claims;
using System.Web;
using AppUow.Master;
using AppUow.Helpers;
using Newtonsoft.Json;
using AppUow;
using AppApi.Providers;
using AppApi.Helpers;

namespace AppApi.Controllers
{
    [BreezeController]
	[Authorize]
    [AuthorizeNormalUsage]
    public partial class ApiCompanyController : ApiController
    {
		/// <summary>
		/// Web API calls this before the action, so every action below reads from the database
		/// chosen here. A companyId route value that is missing converts to 0; one that is not
		/// numeric makes Convert.ToInt64 throw.
		/// </summary>
		protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
		{
			base.Initialize(controllerContext);
			var companyId = Convert.ToInt64(RequestContext.RouteData.Values["companyId"]);
			string connectionString = null;
		
			using (var db = new MasterDbContext())
			{
				// A row with RecordState 0 counts as not live, and its Database column is used as
				// the connection string. A matching live row whose Database is null is rejected in
				// the same way as no row.
				connectionString = db.MstCompanies.AsNoTracking().FirstOrDefault(p => p.Id == companyId && p.RecordState != 0)?.Database;

				if(connectionString == null){
					// Throwing from Initialize ends the request with a 400 response before any
					// action runs.
					var resp = Request.CreateErrorResponse(HttpStatusCode.BadRequest, "SPECIFIED_COMPANY_IS_NOT_LIVE");
					throw new HttpResponseException(resp);
				}
			}

			// SetDatabase must come first, because InitializeTableFunctions is handed the
			// repository's Context.
			_repository.SetDatabase(connectionString);
			AppUow.Helpers.CodeFirstStoredFunc.InitializeTableFunctions(_repository.Context);
		}

        /// <summary>
        /// The field initializer runs when the controller is built, before Initialize, so the
        /// repository exists but has no database until SetDatabase is called.
        /// </summary>
        readonly CompanyRepository _repository = new CompanyRepository();

		// ~/breeze/ApiCompany/GetCompanySettingList
		[HttpGet]
		public IHttpActionResult GetCompanySettingList()
		{
			// The query is deferred: it does not run here but when the response is serialized.
			var q = _repository.ComSystemSettings
				.AsNoTracking()
				.Select(p => p);

			var r = new {value = q};
			return Ok(r);
		}

		// ~/breeze/ApiCompany/GetFolderIconList
		[HttpGet]
		public IHttpActionResult GetFolderIconList()
		{
			var result = new List<PseudoComIcon>();
			var q = _repository.ComIcons.AsNoTracking().ToList();
			foreach (var item in q)
			{				
				var newIcon = new PseudoComIcon();
				newIcon.Id = item.Id;
				if(item.ImageSource != null)
				{
					// Name is the text before the first dot, so "blue.png" gives "blue" and
					// "a.b.png" gives "a".
					newIcon.Name = item.ImageSource.Split('.')[0];
				}
				newIcon.IsDualState = item.IsDualState;
				
				if(item.ImageSource != null)
				{
					// The two images are separate files under ~/images/folders, named with the
					// prefix "close-" or "open-" plus ImageSource. A file that does not exist
					// leaves its property unset, and the icon is still added.
					var fileName = System.Web.Hosting.HostingEnvironment.MapPath("~/images/folders/close-" + item.ImageSource);
					if(System.IO.File.Exists(fileName))
					{
						newIcon.CloseImage = System.IO.File.ReadAllBytes(fileName);
					}

					fileName = System.Web.Hosting.HostingEnvironment.MapPath("~/images/folders/open-" + item.ImageSource);
					if(System.IO.File.Exists(fileName))
					{
						newIcon.OpenImage = System.IO.File.ReadAllBytes(fileName);
					}
				}
			
				result.Add(newIcon);
			}

			var r = new {value = result};
			return Ok(r);
		}

		// ~/breeze/ApiCompany/GetDocumentIconList
		[HttpGet]
		public IHttpActionResult GetDocumentIconList()
		{
			var result = new List<PseudoFileIcon>();
			// These icons come only from the file system, one entry for each file in
			// ~/images/files, with no database lookup.
			var path = System.Web.Hosting.HostingEnvironment.MapPath("~/images/files");

			string[] fileEntries = System.IO.Directory.GetFiles(path);

			foreach (var item in fileEntries)
			{
				var newIcon = new PseudoFileIcon();
				var f = new System.IO.FileInfo(item);
				// The file name without its extension: for "pdf.png", the length is 7 minus 4,
				// which keeps "pdf".
				newIcon.Extension = f.Name.Substring(0,f.Name.Length - f.Extension.Length);
				newIcon.Image = System.IO.File.ReadAllBytes(item);
				result.Add(newIcon);
			}

			var r = new {value = result};
			return Ok(r);
		}

		// ~/breeze/ApiCompany/GetFolderCategoryList
		[HttpGet]
		public IHttpActionResult GetFolderCategoryList()
		{
			// The whole set is returned with no filter or per-user check.
			var q = _repository.ComFolderCategories;
			
			var r = new {value = q};
			return Ok(r);
		}

		// ~/breeze/ApiCompany/GetDocumentClassList
		[HttpGet]
		public IHttpActionResult GetDocumentClassList()
		{
			var q = _repository.ComDocumentClasses;
			
			var r = new {value = q};
			return Ok(r);
		}

		// ~/breeze/ApiCompany/GetAttributeList
		[HttpGet]
		public IHttpActionResult GetAttributeList()
		{
			var q = _repository.ComAttributes;
			
			var r = new {value = q};
			return Ok(r);
		}

		// ~/breeze/ApiCompany/GetUserList
		[HttpGet]
		public IHttpActionResult GetUserList()
		{
			List<MstUser> masterUsers;
			// Master users are read through their own context and fully loaded, because the two
			// databases cannot be joined in one query.
			using(var db = new AppUow.Master.MasterDbContext())
			{
				masterUsers =db.MstUsers.ToList();
			}

			List<ComUser> comUsers = _repository.ComUsers.ToList();

			// The join runs in memory as an inner join on Sid, so company users with no master
			// record are left out. IsActive comes from the master RecordState, while RecordState
			// is the company-level value.
			var q =  from x in comUsers
			join y in masterUsers on x.Sid equals y.Sid
			select new {
				      	x.Sid,
						x.UserName,
						x.FullName,
						x.IsBuiltIn,
						x.RecordState,
						x.Email,
						IsActive = y.RecordState
				      };
			var r = new { value = q };
			return Ok(r);
		}

		// ~/breeze/ApiCompany/GetFolderCategoryAttributeList
		[HttpGet]
		public IHttpActionResult GetFolderCategoryAttributeList()
		{
			var q = _repository.ComFolderCategoryAttributes;

			var r = new {value = q};
			return Ok(r);
		}

		// ~/breeze/ApiCompany/GetDocumentClassAttributeList
		[HttpGet]
		public IHttpActionResult GetDocumentClassAttributeList()
		{
			var q = _repository.ComDocumentClassAttributes;

			var r = new {value = q};
			return Ok(r);
		}

		// ~/breeze/ApiCompany/GetDocumentAttributeList
		[HttpGet]
		public IHttpActionResult GetDocumentAttributeList(long comDocumentId)
		{
			try
			{
				string userSid = User.Identity.GetUserId();
				var comDocument = _repository.ComDocuments.AsNoTracking().FirstOrDefault(p=> p.Id == comDocumentId);
				
				if(comDocument == null)
				{
					return NotFound();
				}
				
				var comFolder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p=> p.Id == comDocument.ComFolderId);
				
				// Permissions are checked on the folder that holds the document, not on the
				// document itself.
				var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolder.Id, userSid);
				
				// Missing the ContentView right returns NotFound, so the caller cannot tell a
				// denied document from a missing one.
				if(!allowedOperations.Contains((long)AppModel.FolderOperationsEnum.ContentView))
				{
					return NotFound();
				}
				
				// The attribute query is deferred and runs when the response is serialized.
				var q = _repository.ComDocumentAttributes.AsNoTracking().Where(p => p.ComDocumentId == comDocumentId).Select(x => x);
				var r = new { value = q };
				return Ok(r);
			}
			catch(Exception exp)
			{
				// An HttpResponseException is rethrown as it is, keeping its status. Any other
				// exception goes to ExceptionHelper, and whatever that returns is thrown.
				if(exp is HttpResponseException)
				{
					throw;
				}
				throw AppApi.Helpers.ExceptionHelper.ThrowHttpResponseException(exp);
			}			
		}
		
		// ~/breeze/ApiCompany/GetFolderAttributeList
		[HttpGet]
		public IHttpActionResult GetFolderAttributeList(long comFolderId)
		{
			try
			{
				var userSid = User.Identity.GetUserId();
				
				// The access check for this folder is left to IsCurrentFolderAccessible; a false
				// result gives NotFound.
				if(!IsCurrentFolderAccessible(comFolderId))
				{
					return NotFound();
				}
				
				var q = _repository.ComFolderAttributes.AsNoTracking().Where(p => p.ComFolderId == comFolderId).Select(x => x);
				var r = new { value = q };
				return Ok(r);
			}
			catch(Exception exp)
			{
				if(exp is HttpResponseException)
				{
					throw;
				}
				throw AppApi.Helpers.ExceptionHelper.ThrowHttpResponseException(exp);
			}		
		}

		// ~/breeze/ApiCompany/GetNotificationParticipantList
		[HttpGet]
		public IHttpActionResult GetNotificationParticipantList(long comNotificationId)
		{
			try
			{
				string userSid = User.Identity.GetUserId();
				var comNotification = _repository.ComNotifications.AsNoTracking().FirstOrDefault(p=> p.Id == comNotificationId);
				if(comNotification == null)
				{
					return NotFound();
				}
				long comFolderId;
				// The notification's folder is the folder of its document when ComDocumentId is
				// set, and otherwise its own ComFolderId. If neither is set, .Value throws, and
				// the catch passes that to ExceptionHelper.
				if(comNotification.ComDocumentId.HasValue && comNotification.ComDocumentId.HasValue)
				{
					var comDocument = _repository.ComDocuments.AsNoTracking().FirstOrDefault(p=> p.Id == comNotification.ComDocumentId.Value);
					if(comDocument == null)
					{
						return NotFound();
					}
					else
					{
						comFolderId = comDocument.ComFolderId;
					}
				}
				else
				{
					comFolderId = comNotification.ComFolderId.Value;
				}
				var comFolder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p=> p.Id == comFolderId);
				// ContentView on the resolved folder decides whether the participants may be
				// listed.
				var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolder.Id, userSid);
				
				if(!allowedOperations.Contains((long)AppModel.FolderOperationsEnum.ContentView))
				{
					return NotFound();
				}
				
				// All participants of the notification are returned, with no filtering by the
				// current user.
				var q = _repository.ComNotificationParticipants.AsNoTracking().Where(p => p.ComNotificationId == comNotificationId).Select(x => x);
				var r = new { value = q };
				return Ok(r);
			}
			catch(Exception exp)
			{
				if(exp is HttpResponseException)
				{
					throw;
				}
				throw AppApi.Helpers.ExceptionHelper.ThrowHttpResponseException(exp);
			}			
		}

		// ~/breeze/ApiCompany/GetTaskParticipantList
		[HttpGet]
		public IHttpActionResult GetTaskParticipantList(long comDocumentId)
		{
			try
			{
				string userSid = User.Identity.GetUserId();
				var comDocument = _repository.ComDocuments.AsNoTracking().FirstOrDefault(p=> p.Id == comDocumentId);
				if(comDocument == null)
				{
					return NotFound();
				}
				
				var comFolder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p=> p.Id == comDocument.ComFolderId);
				var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolder.Id, userSid);
				
				if(!allowedOperations.Contains((long)AppModel.FolderOperationsEnum.ContentView))
				{
					return NotFound();
				}
				
				// Task participants are keyed by the document id, matching the id used for the
				// permission check above.
				var q = _repository.ComTaskParticipants.AsNoTracking().Where(p => p.ComDocumentId == comDocumentId).Select(x => x);
				var r = new { value = q };
				return Ok(r);
			}
			catch(Exception exp)
			{
				if(exp is HttpResponseException)
				{
					throw;
				}
				throw AppApi.Helpers.ExceptionHelper.ThrowHttpResponseException(exp);
			}			
		}

		// ~/breeze/ApiCompany/GetDocument
		[HttpGet]
		public IHttpActionResult GetDocument(long documentId)
		{
			try
			{
				string userSid = User.Identity.GetUserId();
				var comDocument = _repository.ComDocuments.AsNoTracking().FirstOrDefault(p=> p.Id == documentId);
				if(comDocument == null)
				{
					return NotFound();
				}
				
				var comFolder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p=> p.Id == comDocument.ComFolderId);
				var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolder.Id, userSid);
				
				if(!allowedOperations.Contains((long)AppModel.FolderOperationsEnum.ContentView))
				{
					return NotFound();
				}
				
				// The document is queried a second time, and the single entity is returned as
				// value.
				var q = _repository.ComDocuments.AsNoTracking().Where(p => p.Id == documentId).Select(x => x);
				var r = new { value = q.FirstOrDefault() };
				return Ok(r);
			}
			catch(Exception exp)
			{
				if(exp is HttpResponseException)
				{
					throw;
				}
				throw AppApi.Helpers.ExceptionHelper.ThrowHttpResponseException(exp);
			}			
		}

		// ~/breeze/ApiCompany/GetTask
		[HttpGet]
		public IHttpActionResult GetTask(long taskId)
		{
			try
			{
				string userSid = User.Identity.GetUserId();
				// The permission check looks up taskId in ComDocuments, so the task is returned
				// only when a document with the same Id exists and its folder grants ContentView.
				var comDocument = _repository.ComDocuments.AsNoTracking().FirstOrDefault(p=> p.Id == taskId);
				if(comDocument == null)
				{
					return NotFound();
				}
				
				var comFolder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p=> p.Id == comDocument.ComFolderId);
				var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolder.Id, userSid);
				
				if(!allowedOperations.Contains((long)AppModel.FolderOperationsEnum.ContentView))
				{
					return NotFound();
				}
				
				// The task itself comes from ComTasks with that same Id; if no task row exists,
				// value is null.
				var q = _repository.ComTasks.AsNoTracking().Where(p => p.Id == taskId).Select(x => x);
				var r = new { value = q.FirstOrDefault() };
				return Ok(r);
			}
			catch(Exception exp)
			{
				if(exp is HttpResponseException)
				{
					throw;
				}
				throw AppApi.Helpers.ExceptionHelper.ThrowHttpResponseException(exp);
			}			
		}

		// ~/breeze/ApiCompany/GetNotification
		[HttpGet]
		public IHttpActionResult GetNotification(long comNotificationId)
		{
			try
			{
				string userSid = User.Identity.GetUserId();
				var comNotification = _repository.ComNotifications.AsNoTracking().FirstOrDefault(p=> p.Id == comNotificationId);
				if(comNotification == null)
				{
					return NotFound();
				}
				long comFolderId;
				if(comNotification.ComDocumentId.HasValue && comNotification.ComDocumentId.HasValue)
				{
					// The folder is resolved as in GetNotificationParticipantList: the document's
					// folder first, otherwise the notification's own ComFolderId.
					var comDocument = _repository.ComDocuments.AsNoTracking().FirstOrDefault(p=> p.Id == comNotification.ComDocumentId);
					if(comDocument == null)
					{
						return NotFound();
					}
					else
					{
						comFolderId = comDocument.ComFolderId;
					}
				}
				else
				{
					comFolderId = comNotification.ComFolderId.Value;
				}
				var comFolder = _repository.ComFolders.AsNoTracking().FirstOrDefault(p=> p.Id == comFolderId);
				var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, comFolder.Id, userSid);
				
				if(!allowedOperations.Contains((long)AppModel.FolderOperationsEnum.ContentView))
				{
					return NotFound();
				}

				// The entity loaded at the start is returned as it is, with no second query.
				var r = new { value = comNotification };
				return Ok(r);
			}
			catch(Exception exp)
			{
				if(exp is HttpResponseException)
				{
					throw;
				}
				throw AppApi.Helpers.ExceptionHelper.ThrowHttpResponseException(exp);
			}			
		}
	}
}
