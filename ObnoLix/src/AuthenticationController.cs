/*
 * Exposes HTTP actions for the session lifecycle: checking whether the current caller is
 * authenticated, logging in, logging out, listing domain names and listing the actions the caller
 * may perform. Each action hands its work to Authentication or ServerLogic.Security and only turns
 * the result into an HTTP response. Most actions catch any exception, log it through LogDebug with
 * the configured debug flag and return a 500 result carrying the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Activation;
using System.Web.Http;
using CommonServersLib;
using ServerLogic;
using ServerLogic.Models;

namespace ObnoLix.Controllers
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class AuthenticationController : ApiController
    {
        [HttpGet]
        public IHttpActionResult IsAuthenticated()
        {
            try
            {
                // Both outcomes are sent as a 200 response with a boolean body, so a client must
                // test the body, not the status code.
                if (Authentication.CheckUserAuthentication())
                {
                    return Ok(true);
                }
                return Ok(false);
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        [Route("api/Authentication/login")]
        [HttpPost]
        [RequireHttpsAttribute]
        public IHttpActionResult Post(string loginName, string password)
        {
            try
            {
                // An already authenticated caller gets true. The credentials are not checked and
                // Login is not called again.
                if (Authentication.CheckUserAuthentication())
                    return Ok(true);

                // Only a missing login name short-circuits to false; a null password still goes on
                // to Login.
                if (loginName == null)
                    return Ok(false);

                var result = ServerLogic.Security.UserManager.Login(loginName, password);
                return Ok(result);
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        [Route("api/Authentication/logout")]
        [HttpPost]
        [RequireHttpsAttribute]
        public void LogOut()
        {
            // The session is ended before the translation resources are cleared. With no try/catch
            // here, a failure is not logged through LogDebug and goes to the framework's own error
            // handling. The void return makes Web API answer a success with 204 No Content.
            Authentication.LogOut();
            CommonServersLib.Translations.TranslationManager.ClearResources();
        }

        [Route("api/Authentication/domainNames")]
        [HttpGet]
        [RequireHttpsAttribute]
        public IHttpActionResult DomainNames()
        {
            try
            {
                // Only the DomainName of each domain is sent, so an empty domain list yields an
                // empty JSON array.
                var domains = ServerLogic.Security.UserManager.GetAllDomains().Select(i => i.DomainName).ToList();
                return Ok(domains);
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        [Route("api/Authentication/permissions")]
        [HttpGet]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        public List<string> GetAllowedActions()
        {
            try
            {
                return ServerLogic.Security.Permissions.GetAllowedActions();
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                // Unlike the other actions, this one rethrows after logging, so the framework, not
                // this method, builds the error response.
                throw ex;
            }
        }
    }
}
