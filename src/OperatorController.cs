/*
 * Exposes two operator-only read actions. Each looks up the caller's Id through GetProfile() and
 * returns what IOperator produces for it: the operator's trips filtered by the given statusId, or
 * the operator's package information. Both service calls are synchronous, and statusId is passed
 * through unchecked.
 */
using System.Web;
using System.Web.Http;

using System.Web.UI;
using Buisness.Core.Operator;


namespace SoldeNor.Controllers
{
    public class OperatorController : SoldeNor.ExtensionController.ExtendedController
    {
        private readonly IOperator _operatorService;
        public OperatorController(IOperator operatorService) 
        {
            _operatorService = operatorService;
        }

        [HttpGet]
        [Authorize(Roles = "Operator")]
        public IHttpActionResult GetOperatorTripsWithStatus(int statusId)
        {
            return Ok(_operatorService.GetOperatorTripsWithStatus(this.GetProfile().Id,statusId));
        }
        [HttpGet]
        [Authorize(Roles = "Operator")]
        public IHttpActionResult GetOperatorPackages()
        {
            return Ok(_operatorService.GetOperatorPackageInfo(this.GetProfile().Id));
        }
    }
}
