/*
 * Three POST actions save a notification, a reminder or a note for an optional folder or document
 * id, and all three share one pattern. Each reads the caller's id and name from the request
 * identity and opens a database transaction on the shared repository context. It then passes the
 * JSON input to a SharedMethods helper, which does the save inside that transaction. A null result
 * rolls back and answers 404. Any other result commits, is wrapped in SavedItem and is returned
 * with 200. Any exception rolls back and becomes a 400 built from the innermost exception.
 */
using Breeze.WebApi2;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using AppModel.Company;
using AppApi.Providers;
using AppApi.Helpers;
using AppUow.Company;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json.Linq;

namespace AppApi.Controllers
{
    public partial class ApiCompanyController : ApiController
    {

        /// <summary>
        /// Saves a notification, with both ids allowed to be null, and returns the saved entity
        /// wrapped in SavedItem.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SaveNotification(long? comFolderId, long? comDocumentId, JObject inputValues)
        {
            // The id and name go to the helper, which receives both as plain strings.
            string userId = User.Identity.GetUserId();
            string userName = User.Identity.GetUserName();

            // Work done through _repository by the helper joins this transaction, so one rollback
            // discards all of it.
            using (var transaction = _repository.Context.Database.BeginTransaction())
            {
                try
                {
                    ComNotification notification = SharedMethods.SaveNotification(comFolderId, comDocumentId, inputValues, _repository, userId, userName);

                    // A null result from the helper is treated as a missing target, so nothing it
                    // wrote is kept.
                    if (notification == null)
                    {
                        transaction.Rollback();
                        return NotFound();
                    }

                    // The commit comes before the response is built, so a 200 is only sent once
                    // the data is committed.
                    transaction.Commit();

                    SavedItem<ComNotification> rt = new SavedItem<ComNotification>(notification);
                    return Ok(rt);
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    // Walks to the innermost exception so the client sees the root error rather
                    // than a wrapper's message.
                    while (e.InnerException != null)
                    {
                        e = e.InnerException;
                    }

                    // Removes CR and LF so the body is a single line; for example "a\r\nb" becomes
                    // "ab".
                    var s = e.Message.Replace("\n", "").Replace("\r", "");
                    // The reason phrase carries the full type name of the innermost exception, and
                    // the body carries its message.
                    var resp = new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        Content = new StringContent(s),
                        ReasonPhrase = e.GetType().ToString()
                    };
                    return ResponseMessage(resp);
                }
            }
        }

        /// <summary>
        /// Same flow as SaveNotification, but it saves a reminder through
        /// SharedMethods.SaveReminder.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SaveReminder(long? comFolderId, long? comDocumentId, JObject inputValues)
        {
            string userId = User.Identity.GetUserId();
            string userName = User.Identity.GetUserName();

            using (var transaction = _repository.Context.Database.BeginTransaction())
            {
                try
                {
                    ComReminder reminder = SharedMethods.SaveReminder(comFolderId, comDocumentId, inputValues, _repository, userId, userName);

                    if (reminder == null)
                    {
                        transaction.Rollback();
                        return NotFound();
                    }

                    transaction.Commit();

                    SavedItem<ComReminder> rt = new SavedItem<ComReminder>(reminder);
                    return Ok(rt);
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    while (e.InnerException != null)
                    {
                        e = e.InnerException;
                    }

                    var s = e.Message.Replace("\n", "").Replace("\r", "");
                    var resp = new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        Content = new StringContent(s),
                        ReasonPhrase = e.GetType().ToString()
                    };
                    return ResponseMessage(resp);
                }
            }
        }

        /// <summary>
        /// Same flow again, but it saves a note through SharedMethods.SaveNote.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SaveNote(long? comFolderId, long? comDocumentId, JObject inputValues)
        {
            string userId = User.Identity.GetUserId();
            string userName = User.Identity.GetUserName();

            using (var transaction = _repository.Context.Database.BeginTransaction())
            {
                try
                {
                    ComNote note = SharedMethods.SaveNote(comFolderId, comDocumentId, inputValues, _repository, userId, userName);

                    if (note == null)
                    {
                        transaction.Rollback();
                        return NotFound();
                    }

                    transaction.Commit();

                    SavedItem<ComNote> rt = new SavedItem<ComNote>(note);
                    return Ok(rt);
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    while (e.InnerException != null)
                    {
                        e = e.InnerException;
                    }

                    var s = e.Message.Replace("\n", "").Replace("\r", "");
                    var resp = new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        Content = new StringContent(s),
                        ReasonPhrase = e.GetType().ToString()
                    };
                    return ResponseMessage(resp);
                }
            }
        }
    }
}
