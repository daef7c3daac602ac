/*
 * Index sets the page title, then renders the view matching its action name.
 */
using System.Web.Mvc;

namespace AppApi.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            ViewBag.Title = "Home Page";

            return View();
        }
    }
}
