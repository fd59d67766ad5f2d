using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using ServerLogic;
using ServerLogic.Models;

namespace ObnoLix
{
    /// <summary>
    /// Refuses the action with 401 Unauthorized unless a user is signed in.
    /// </summary>
    public class IsAuthenticatedAttribute : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (!Authentication.CheckUserAuthentication())
            {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
            }
        }
    }
}
