using System.Security.Claims;
using System.Web.Http;

namespace SoldeNor.ExtensionController
{
    /// <summary>
    /// Base of the Web API controllers. It gives them the profile of the signed-in caller.
    /// </summary>
    public abstract class ExtendedController : ApiController
    {
        /// <summary>
        /// The caller's profile, read from the NameIdentifier claim. Id is 0 when nobody is
        /// signed in or the claim is not a number.
        /// </summary>
        protected UserProfile GetProfile()
        {
            var claim = (User as ClaimsPrincipal)?.FindFirst(ClaimTypes.NameIdentifier);
            long.TryParse(claim?.Value, out long id);
            return new UserProfile { Id = id };
        }
    }

    /// <summary>
    /// The signed-in user as the controllers see it.
    /// </summary>
    public class UserProfile
    {
        public long Id { get; set; }
    }
}
