using System;
using Nordetra.Models;
using Nordetra.Repository;

namespace Nordetra.Helpers
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// The message to show for an exception: the innermost one's message, or, where that
        /// message is the name of an ExceptionEnums code (as the server and the client throw them),
        /// the text of the matching master error message when it is cached.
        /// </summary>
        public static string GetCustomMessage(this Exception exception)
        {
            var inner = exception;
            while (inner.InnerException != null)
            {
                inner = inner.InnerException;
            }
            return GetCustomMessage(inner.Message);
        }

        /// <summary>The text for a message or error code, as for an exception.</summary>
        public static string GetCustomMessage(string message)
        {
            ExceptionEnums code;
            if (message != null && Enum.TryParse(message.Trim(), out code) && Enum.IsDefined(typeof(ExceptionEnums), code)
                && !char.IsDigit(message.Trim()[0]))
            {
                try
                {
                    var errorMessage = RepositoryLocal.GetMstErrorMessage_ById((int)code);
                    if (errorMessage != null)
                        return errorMessage.ErrorMessage;
                }
                catch (Exception)
                {
                    // no master cache yet (before login)
                }
            }
            return message;
        }
    }
}
