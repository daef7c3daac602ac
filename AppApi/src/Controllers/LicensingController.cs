/*
 * Serves api/licensing, where GET returns the string from ComputerSignature.Value(); POST, PUT and
 * DELETE accept input but do nothing.
 */
using System.Net.Http;
using System.Web.Http;
using AppUow.Helpers;

namespace AppApi.Controllers
{
    /// <summary>
    /// Anonymous access lets unauthenticated callers reach these actions.
    /// </summary>
    [AllowAnonymous]
    public class LicensingController : ApiController
    {
        // GET api/licensing
        public string Get()
        {
            return ComputerSignature.Value();
        }

        // POST api/licensing
        public void Post([FromBody] string value)
        {
        }

        // PUT api/licensing/5
        public void Put(int id, [FromBody]string value)
        {
        }

        // DELETE api/licensing/5
        public void Delete(int id)
        {
        }
    }
}
