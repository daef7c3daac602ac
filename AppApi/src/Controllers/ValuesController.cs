/*
 * Sample endpoints under api/values for authenticated callers. GET returns two fixed strings and
 * GET by id returns "value". POST, PUT and DELETE accept input but change nothing.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using AppUow.Helpers;

namespace AppApi.Controllers
{
    [Authorize]
    public class ValuesController : ApiController
    {
        // GET api/values
        public IEnumerable<string> Get()
        {
            return new string[] { "value1", "value2" };
        }

        // GET api/values/5
        public string Get(int id)
        {
            // The same constant is returned whatever id is given.
            return "value";
        }

        // POST api/values
        public void Post([FromBody]string value)
        {
        }

        // PUT api/values/5
        public void Put(int id, [FromBody]string value)
        {
        }

        // DELETE api/values/5
        public void Delete(int id)
        {
        }
    }
}
