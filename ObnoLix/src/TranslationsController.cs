/*
 * Serves the plain-text translation files that client-side code loads, plus the configured default
 * culture. There is one file action each for alarms, captions, exceptions, messages and
 * properties. Each action checks the language segment with IsLanguageName, asks TranslationManager
 * for the path and streams the file through GetFile. A rejected name or a missing file both yield
 * 410 Gone, and any language other than "en" then gets exactly one retry as "en". None of the
 * actions carries the authentication or HTTPS attributes used elsewhere.
 */
using CommonServersLib;
using CommonServersLib.Translations;
using ServerLogic.Utility;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace ObnoLix.Controllers
{
    // Donwloads translations files from server. No auth is required because these are simple plain text files
    // used in the client side, for instance angular application
    public class TranslationsController : ApiController
    {
        // GET /api/translations/defaultLanguage 
        [HttpGet]
        [Route("api/translations/defaultLanguage")]
        public IHttpActionResult GetDefaultLanguage()
        {
            try
            {
                // Get calculated Default Language.
                // Either from configuration file or the operating system
                // ConfigWrapper.Instance.Read has the logic
                return Ok(ConfigWrapper.Instance.Read("Culture"));

            }
            catch (Exception e)
            {
                LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        // GET api/translations/alarms/{language}
        [Route("api/translations/alarms/{language}")]
        [HttpGet]
        public HttpResponseMessage GetAlarmsFile(string language)
        {
            // Gone is the single signal for both an invalid name and a missing file, so the
            // fallback below handles both cases the same way.
            HttpResponseMessage response = IsLanguageName(language)
                ? GetFile(TranslationManager.GetAlarmsFilePath(language))
                : Request.CreateResponse(HttpStatusCode.Gone);
            // Language does not exist, use default instead
            if (response.StatusCode == HttpStatusCode.Gone && language != "en")
            {
                // For example, "xx" with no alarms file returns Gone, and the action calls itself
                // with "en". If the "en" file is also missing, the check on "en" stops any further
                // recursion, so Gone reaches the client.
                return GetAlarmsFile("en");
            }
            return response;
        }

        // GET api/translations/captions/{language}
        [Route("api/translations/captions/{language}")]
        [HttpGet]
        public HttpResponseMessage GetCaptionsFile(string language)
        {
            // Same validation, lookup and "en" fallback as the alarms action, using the captions
            // path instead.
            HttpResponseMessage response = IsLanguageName(language)
                ? GetFile(TranslationManager.GetCaptionsFilePath(language))
                : Request.CreateResponse(HttpStatusCode.Gone);
            // Language does not exist, use default instead
            if (response.StatusCode == HttpStatusCode.Gone && language != "en")
            {
                return GetCaptionsFile("en");
            }
            return response;
        }

        // GET api/translations/exceptions/{language}
        [Route("api/translations/exceptions/{language}")]
        [HttpGet]
        public HttpResponseMessage GetExceptionsFile(string language)
        { 
            // Same pattern, using the exceptions path.
            HttpResponseMessage response = IsLanguageName(language)
                ? GetFile(TranslationManager.GetExceptionsFilePath(language))
                : Request.CreateResponse(HttpStatusCode.Gone);
            // Language does not exist, use default instead
            if (response.StatusCode == HttpStatusCode.Gone && language != "en")
            {
                return GetExceptionsFile("en");
            }
            return response;
         }

        // GET api/translations/messages/{language}
        [Route("api/translations/messages/{language}")]
        [HttpGet]
        public HttpResponseMessage GetMessagesFile(string language)
        {
            // Same pattern, using the messages path.
            HttpResponseMessage response = IsLanguageName(language)
                ? GetFile(TranslationManager.GetMessagesFilePath(language))
                : Request.CreateResponse(HttpStatusCode.Gone);
            // Language does not exist, use default instead
            if (response.StatusCode == HttpStatusCode.Gone && language != "en")
            {
                return GetMessagesFile("en");
            }
            return response;
         }

        // GET api/translations/properties/{language}
        [Route("api/translations/properties/{language}")]
        [HttpGet]
        public HttpResponseMessage GetPropertiesFile(string language)
        {
            // Same pattern, using the properties path.
            HttpResponseMessage response = IsLanguageName(language)
                ? GetFile(TranslationManager.GetPropertiesFilePath(language))
                : Request.CreateResponse(HttpStatusCode.Gone);
            // Language does not exist, use default instead
            if (response.StatusCode == HttpStatusCode.Gone && language != "en")
            {
                return GetPropertiesFile("en");
            }
            return response;
        }

        /// <summary>
        /// Accepts only a value usable as a single file name before it is built into a path. It
        /// rejects null or empty values, any character in Path.GetInvalidFileNameChars (which
        /// includes directory separators), and the "." and ".." names that refer to the current and
        /// parent directory.
        /// </summary>
        private static bool IsLanguageName(string language)
        {
            return !string.IsNullOrEmpty(language)
                && language.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && language != "."
                && language != "..";
        }

        private HttpResponseMessage GetFile(string localFilePath)
        {
            HttpResponseMessage response = null;

            // File.Exists also returns false for a null or invalid path, or one the process cannot
            // access, so all of these become Gone and trigger the "en" fallback.
            if (!System.IO.File.Exists(localFilePath))
            {
                // File is not there, most likely a wrong parameter.
                response = Request.CreateResponse(HttpStatusCode.Gone);
            }
            else
            {
                response = Request.CreateResponse(HttpStatusCode.OK);
                // The stream is opened read-only and handed to the response content. It is not
                // closed here, because the content must still read from it when the response is
                // sent.
                response.Content = new StreamContent(new FileStream(localFilePath, FileMode.Open, FileAccess.Read));
            }
            return response;
        }
    }
}
