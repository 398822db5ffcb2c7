/*
 * Defines a controller whose single action, AddNeewBostPackages, takes no input and returns an
 * empty Ok result.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Http;

using Resolver;
using Utilties.Genral;

namespace SoldeNor.Controllers
{
    public class GenaricController : SoldeNor.ExtensionController.ExtendedController
    {
        public IHttpActionResult AddNeewBostPackages()
        {
            return Ok();
        }
    }
}
