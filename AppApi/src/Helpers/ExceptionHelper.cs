/*
 * Builds 400 Bad Request HttpResponseExceptions for callers to throw; both overloads return the
 * exception instead of throwing it.
 */
namespace AppApi.Helpers
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http;

    public static class ExceptionHelper
    {
        /// <summary>
        /// Uses the innermost exception's message and strips CR and LF, which a reason phrase
        /// cannot hold; the message is also sent as the body.
        /// </summary>
        public static HttpResponseException ThrowHttpResponseException(this Exception exception)
        {
            var internalException = exception;

            while (internalException.InnerException != null)
            {
                internalException = internalException.InnerException;
            }

            var message = internalException.Message.Replace(Environment.NewLine, string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);

            var resp = new HttpResponseMessage(HttpStatusCode.BadRequest)
            {
                ReasonPhrase = message,
                Content = new StringContent(message)
            };
            return new HttpResponseException(resp);
        }

        /// <summary>
        /// Only Environment.NewLine is removed here, and no body is set.
        /// </summary>
        public static HttpResponseException ThrowHttpResponseException(string message)
        {
            var resp = new HttpResponseMessage(HttpStatusCode.BadRequest)
            {
                ReasonPhrase = message.Replace(Environment.NewLine, string.Empty)
            };
            return new HttpResponseException(resp);
        }
    }
}
