/*
 * Renders the menu partial with a newly built MenuModel and takes no request input.
 */
using IoT_Web.Models.Menu;
using System.Web;
using System.Web.Mvc;

namespace IoT_Web.Controllers.Menu
{
    public class MenuController : Controller
    {
        // GET: Menu
        public ActionResult MenuPartial()
        {
            return View(new MenuModel());
        }
    }
}
