/*
 * Exposes the application log over HTTP: reading a page of records, reading the record count, and
 * deleting either all records or selected ones. Each action hands the work to LogManager and
 * returns the result, or an empty 200, on success. Any exception goes to LogDebug.Write together
 * with the configured debug-log flag, and the client gets a 500 that carries the exception.
 */
using System;
using System.Web.Http;
using System.Web.Http.Description;
using System.Collections.Generic;
using CommonServersLib;
using ServerLogic;

namespace ObnoLix.Controllers
{
    public class LogController : ApiController
    {
        [HttpGet, IsAuthenticated, RequireHttps, ResponseType(typeof(LogsData))]
        public IHttpActionResult Get(int startId, int count)
        {
            try
            {
                // This action has no Route attribute, so it is reached through conventional
                // routing. startId and count are simple types, so they are bound from the query
                // string.
                var logsData = LogManager.GetLogs(startId, count);
                return Ok(logsData);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [HttpGet]
        [Route("api/log/count")]
        [IsAuthenticated, RequireHttps, ResponseType(typeof(int))]
        public IHttpActionResult GetLogsCount()
        {
            try
            {
                var logsCount = LogManager.GetLogsCount();
                return Ok(logsCount);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [HttpDelete, IsAuthenticated, RequireHttps]
        public IHttpActionResult ClearLogs()
        {
            try
            {
                LogManager.Instance.ClearLog();
                return Ok();
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [HttpDelete]
        [IsAuthenticated]
        [Route("api/log/records")]
        [RequireHttps]
        public IHttpActionResult ClearLogRecords(List<LogId> ids)
        {
            try
            {
                // The id list is a complex type, so Web API binds it from the request body even
                // though the verb is DELETE.
                LogManager.Instance.ClearLogRecords(ids);
                return Ok();
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }

        }
    }
}
