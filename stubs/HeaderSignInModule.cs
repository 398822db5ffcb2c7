// Stand-in for the site's sign-in service, which is not part of this code. It trusts the
// X-User-Id and X-User-Role request headers: with both present the request runs as that user.
using System;
using System.Security.Claims;
using System.Threading;
using System.Web;

namespace SoldeNor.Stubs
{
    /// <summary>
    /// Signs the request in from the X-User-Id and X-User-Role headers; without them it stays
    /// anonymous.
    /// </summary>
    public class HeaderSignInModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += (sender, e) =>
            {
                var context = ((HttpApplication)sender).Context;
                string id = context.Request.Headers["X-User-Id"];
                string role = context.Request.Headers["X-User-Role"];
                if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(role))
                    return;

                var identity = new ClaimsIdentity(new[]
                {
                    new Claim(ClaimTypes.NameIdentifier, id),
                    new Claim(ClaimTypes.Name, id),
                    new Claim(ClaimTypes.Role, role)
                }, "Header");
                context.User = Thread.CurrentPrincipal = new ClaimsPrincipal(identity);
            };
        }

        public void Dispose()
        {
        }
    }
}
