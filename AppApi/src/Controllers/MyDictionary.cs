/*
 * Pairs an attribute id with a string value.
 */
using System.Web;

namespace AppApi.Controllers
{
    public class MyDictionary
    {
        public long attributeId { get; set; }
        public string value { get; set; }
    }
}
