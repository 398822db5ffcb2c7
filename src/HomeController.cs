/*
 * Serves the MVC Index action, which renders its default view without a model.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace SoldeNor.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
