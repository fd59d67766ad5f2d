/*
 * Exposes the server's settings over a Web API controller. Each action reads or changes one
 * setting by calling the Instance of a singleton manager (ConfigurationManager, LicensingManager,
 * SnmpAgentManager, UserSynchronizationManager, BackupManager, BrandConfManager) and turns the
 * outcome into an HTTP result. The controller keeps no state of its own, so its actions can be
 * called in any order, and every setting lives behind those singletons. Almost every action has
 * the same shape: on success it returns 200 OK with the manager's value, and on an exception it
 * logs through LogDebug.Write, gated by IsDebugLogEnabled, then returns a 500 carrying that
 * exception. BackupDb does not follow this shape and builds a raw file response by hand.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Web.Http;
using System.Web.Http.Description;

namespace ObnoLix.Controllers
{
    /// <summary>
    /// Every action except Get has a Route attribute. Get has none, so Web API reaches it only
    /// through a conventionally registered route.
    /// </summary>
    public class ConfigurationController : ApiController
    {
        /// <summary>
        /// Returns the whole configuration object built by ConfigurationManager.GetConfiguration.
        /// Because the call sits inside the try, a failure while building it becomes a logged 500.
        /// </summary>
        [HttpGet]
        [RequireHttps]
        [IsAuthenticated]
        [ResponseType(typeof(ServerLogic.Configuration))]
        public IHttpActionResult Get()
        {
            try
            {
                return Ok(ServerLogic.ConfigurationManager.Instance.GetConfiguration());
            }
            catch (Exception e)
            {
                // The debug flag is passed together with the exception, so LogDebug.Write decides
                // whether to record it. The 500 response is built only after this call returns.
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/configuration/serverlocaltime")]
        [HttpGet]
        [RequireHttps]
        [IsAuthenticated]
        [ResponseType(typeof(DateTime))]
        public IHttpActionResult GetServerLocalTime()
        {
            try
            {
                // DateTime.Now is the server's own clock in its own time zone, with Kind Local.
                // The client therefore gets server time, not UTC and not its own local time.
                return Ok(DateTime.Now.ToLocalTime());
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        /// <summary>
        /// Unlike the other actions here, this one has no IsAuthenticated attribute and is marked
        /// only RequireHttps.
        /// </summary>
        [Route("api/configuration/brand")]
        [HttpGet]
        [RequireHttps]
        [ResponseType(typeof(IDictionary<string, string>))]
        public IHttpActionResult GetBrandConf()
        {
            try
            {
                // The dictionary always holds exactly these two keys. Each value is whatever
                // BrandConfManager.Read returns for that key name.
                IDictionary<string, string> brandConf = new Dictionary<string, string>();
				brandConf["BrandName"] = CommonServersLib.Brands.BrandConfManager.Instance.Read("BrandName");
                brandConf["SystemName"] = CommonServersLib.Brands.BrandConfManager.Instance.Read("SystemName");
                return Ok(brandConf);
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/configuration/general")]
        [HttpGet]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(ServerLogic.Models.General))]
        public IHttpActionResult GetGeneralConf()
        {
            try
            {
                // The general settings come from the licensing manager, not from
                // ConfigurationManager, even though the route sits under api/configuration.
                return Ok(ServerLogic.SiteLicenseService.LicensingManager.Instance.GetGeneral());
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/configuration/culture")]
        [HttpGet]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(string))]
        public IHttpActionResult GetCulture()
        {
            try
            {
                return Ok(ServerLogic.ConfigurationManager.Instance.CurrentCulture);
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/configuration/snmpAgent")]
        [HttpGet]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(ServerLogic.Models.SnmpAgent))]
        public IHttpActionResult GetSnmpAgent()
        {
            try
            {
                return Ok(ServerLogic.Discovery.SnmpAgentManager.Instance.GetSnmpAgent());
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/configuration/ad/frequency")]
        [HttpGet]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(int))]
        public IHttpActionResult GetAdSyncFrequency()
        {
            try
            {
                // The "as" cast yields null if the synchronization manager is not a TimedJob. The
                // following call then throws NullReferenceException, which the catch turns into a
                // 500. The value sent back is the Frequency of the current schedule, which
                // UpdateAdSyncFrequency sets.
                return Ok((ServerLogic.UserSynchronizationManager.Instance as ServerLogic.TimedJob).GetScheduledBackup().Frequency);
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/configuration/ad/group")]
        [HttpGet]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(string))]
        public IHttpActionResult GetADGroup()
        {
            try
            {
                return Ok(ServerLogic.ConfigurationManager.Instance.GetADGroup());
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/configuration/license")]
        [HttpPut]
        [RequireHttps]
        [IsAuthenticated]
        public IHttpActionResult UpdateSiteLicenseIp([FromBody] JObject jsonData)
        {
            try
            {
                // With Newtonsoft, a missing "value" key gives a null token and the cast gives a
                // null string, which is passed on unchecked. A request with no body leaves
                // jsonData null, so the indexer throws and the result is a 500.
                string siteLicenseIP = (string)jsonData["value"];
                ServerLogic.ConfigurationManager.Instance.UpdateSiteLicenseIP(siteLicenseIP);
                return Ok();
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/configuration/wanName")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult UpdateServerWanName([FromBody] JObject jsonData)
        {
            try
            {
                string wanName = (string)jsonData["value"];
                ServerLogic.ConfigurationManager.Instance.UpdateServerWanName(wanName);
                return Ok();
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/configuration/validateLicense")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult ValidateLicense()
        {
            try
            {
                // Whatever ValidateAsync returns is ignored and not awaited. Ok is sent as soon as
                // the call returns, so only an exception raised during the call itself reaches the
                // catch.
                ServerLogic.SiteLicenseService.LicensingManager.Instance.ValidateAsync();
                return Ok();
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        /// <summary>
        /// The code comes from the URL path, for example PUT api/configuration/culture/fr. It is
        /// handed unchanged to ChangeCulture, and the new value can be read back through
        /// GetCulture.
        /// </summary>
        [Route("api/configuration/culture/{culture2LettersCode}")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(string))]
        public IHttpActionResult SetCulture(string culture2LettersCode)
        {
            try
            {
                ServerLogic.ConfigurationManager.Instance.ChangeCulture(culture2LettersCode);
                return Ok();
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }


        }

        [Route("api/configuration/snmpAgent")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult UpdateSnmpAgent(ServerLogic.Models.SnmpAgent agent)
        {
            try
            {

                // The agent is bound from the request body, since it is a complex type. It is
                // forwarded with false as the second argument.
                ServerLogic.Discovery.SnmpAgentManager.Instance.UpdateSnmpAgent(agent, false);
                return Ok();
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/configuration/ad/frequency/{interval}")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult UpdateAdSyncFrequency(int interval)
        {
            try
            {
                // An interval of 0 turns scheduling off (SchedulingType.Nothing). Any other value,
                // including a negative one, makes it Daily. For example, interval 3 gives Daily
                // with a frequency of 3, and the month, weekday, day-of-month and hour arguments
                // are always fixed at 0, Sunday, 0 and 0.
                ServerLogic.Models.SchedulingType st = interval == 0 ? ServerLogic.Models.SchedulingType.Nothing : ServerLogic.Models.SchedulingType.Daily;
                (ServerLogic.UserSynchronizationManager.Instance as ServerLogic.TimedJob).UpdateSchedulingTime(st, interval, 0, DayOfWeek.Sunday, 0, 0);
                return Ok();
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/configuration/ad/group")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult UpdateADGroup([FromBody] JObject jsonData)
        {
            try
            {
                string adGroup = (string)jsonData["value"];
                ServerLogic.ConfigurationManager.Instance.SetADGroup(adGroup);
                return Ok();
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/configuration/ad/sync")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult SyncAD()
        {
            try
            {
                // ADSyncNow reports success as a null or empty string. Any other text is treated
                // as an error message.
                string ADSyncNow = ServerLogic.UserSynchronizationManager.Instance.ADSyncNow();
                if (string.IsNullOrEmpty(ADSyncNow))
                {
                    return Ok();
                }
                else
                {
                    // The message is wrapped in a new Exception so the client gets a 500. This
                    // path returns without calling LogDebug.Write.
                    return InternalServerError(new Exception(ADSyncNow));
                }
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        /// <summary>
        /// Only the stored database name is changed here. Creating, converting and deleting
        /// databases are separate actions below.
        /// </summary>
        [Route("api/configuration/database/{newDbName}")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult UpdateDatabaseName(string newDbName)
        {
            try
            {
                ServerLogic.ConfigurationManager.Instance.UpdateDatabaseName(newDbName);
                return Ok();
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        /// <summary>
        /// The route template api/configuration/databases/{dbName} is shared by create (POST),
        /// convert (PUT) and delete (DELETE). Only the HTTP verb selects which action runs.
        /// </summary>
        [Route("api/configuration/databases/{dbName}")]
        [HttpPost]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(ServerLogic.DbInfo))]
        public IHttpActionResult CreateDatabase(string dbName)
        {
            try
            {
                // The DbInfo returned by CreateNewDatabase is sent back in the 200 body.
                // ConvertDatabase returns its result the same way.
                return Ok(ServerLogic.ConfigurationManager.Instance.CreateNewDatabase(dbName));
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/configuration/databases/{dbName}")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(ServerLogic.DbInfo))]
        public IHttpActionResult ConvertDatabase(string dbName)
        {
            try
            {
                return Ok(ServerLogic.ConfigurationManager.Instance.ConvertDatabase(dbName));
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/configuration/databases/{dbName}")]
        [HttpDelete]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult DeleteDatabase(string dbName)
        {
            try
            {
                ServerLogic.ConfigurationManager.Instance.DeleteDatabase(dbName);
                return Ok();
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/configuration/databases")]
        [HttpGet]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(IEnumerable<ServerLogic.DbInfo>))]
        public IHttpActionResult GetDatabases()
        {
            try
            {
                return Ok(ServerLogic.ConfigurationManager.Instance.GetDatabases());
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        /// <summary>
        /// A PUT on the collection route starts an immediate backup through BackupNow and returns
        /// no content. Downloading a backup is the separate GET on databaseBackup.
        /// </summary>
        [Route("api/configuration/databases")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult BackupDatabase()
        {
            try
            {
                ServerLogic.BackupManager.Instance.BackupNow();
                return Ok();
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        /// <summary>
        /// This action has no try/catch and returns an HttpResponseMessage directly. Its exceptions
        /// therefore skip LogDebug.Write and go to the Web API pipeline's default error handling.
        /// </summary>
        [Route("api/configuration/databaseBackup")]
        [HttpGet]
        [RequireHttps]
        [IsAuthenticated]
        public HttpResponseMessage BackupDb()
        {
            var result_msg = new HttpResponseMessage(HttpStatusCode.OK);
            // Backup returns the backup as a byte array. A null result is reported as 404 Not
            // Found through HttpResponseException.
            var data = ServerLogic.BackupManager.Instance.Backup();
            if (data == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            // The download name comes from the current database name. For example, DbName "Main"
            // gives "Main.bak".
            string filename = ServerLogic.ConfigurationManager.Instance.DbName + ".bak";
            result_msg.Content = new ByteArrayContent(data);
            result_msg.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // ContentDisposition.ToString renders a header such as "attachment;
            // filename=Main.bak". This makes browsers save the bytes as a file instead of
            // displaying them.
            result_msg.Content.Headers.Add("Content-Disposition", new ContentDisposition
            {
                FileName = filename,
                DispositionType = DispositionTypeNames.Attachment
            }.ToString());
            return result_msg;
        }

        /// <summary>
        /// All six arguments are simple types, so Web API binds them from the query string by
        /// default, not from the body. This is the same TimedJob scheduling call that
        /// UpdateAdSyncFrequency makes, but here the caller supplies every value.
        /// </summary>
        [Route("api/configuration/databases/scheduleBackup")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult UpdateScheduleBackup(ServerLogic.Models.SchedulingType type, int frequency, int monthInYear, DayOfWeek dayOfWeek, int dayInMonth, int hour)
        {
            try
            {
                (ServerLogic.BackupManager.Instance as ServerLogic.TimedJob).UpdateSchedulingTime(type, frequency, monthInYear, dayOfWeek, dayInMonth, hour);
                return Ok();
            }
            catch (Exception e)
            {
                CommonServersLib.LogDebug.Write(ServerLogic.ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }
    }
}
