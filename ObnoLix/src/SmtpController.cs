/*
 * Web API actions manage the SMTP configuration and a sending schedule, and send a test mail, for
 * authenticated HTTPS callers. The configuration is read, updated and deleted through static
 * SmtpManager methods. The schedule and the test mail go through SmtpManager.Instance. Scheduling
 * uses a single interval value: a positive interval selects minutely scheduling, and anything else
 * turns scheduling off. Delete clears the configuration first, then resets the schedule to off.
 * Every action catches exceptions, passes them to LogDebug.Write with the debug-logging flag, and
 * returns them as a 500.
 */
using ServerLogic;
using ServerLogic.Managers;
using ServerLogic.Models;
using ServerLogic.Security;
using System;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

namespace ObnoLix.Controllers
{
  public class SmtpController : ApiController
  {
    /// <summary>
    /// Gets latest SmtpConfig stored in DB.
    /// </summary>
    /// <returns>A <see cref="SmtpConfig" />.</returns>
    /// <response code="200">Returns the SmtpConfig.</response>
    [HttpGet]
    [IsAuthenticated]
    [ResponseType(typeof(SmtpConfig))]
    [RequireHttps]
    public IHttpActionResult Get()
    {
      try
      {
        var SmtpConfig = SmtpManager.GetSmtpConfig();
        return Ok(SmtpConfig);
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
      finally { }
    }

    /// <summary>
    /// Updates the SmtpConfig  in DB.
    /// </summary>
    /// <param name="smtpConfig">The <see cref="SmtpConfig" />.</param>
    [HttpPut]
    [IsAuthenticated]
    [ResponseType(typeof(SmtpConfig))]
    [RequireHttps]
    public IHttpActionResult UpdateSmtpConfig(SmtpConfig smtpConfig)
    {
      try
      {
        return Ok(SmtpManager.UpdateSmtpConfig(smtpConfig));
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
      finally { }
    }

    [Route("api/smtp/scheduling")]
    [HttpGet]
    [IsAuthenticated]
    [ResponseType(typeof(int))]
    [RequireHttps]
    public IHttpActionResult GetSmtpScheduling()
    {
      try
      {
        var scheduledBackup = SmtpManager.Instance.GetScheduledBackup();

        // Of the scheduled object, only its Frequency is returned, as the int response type
        // states.
        return Ok(scheduledBackup.Frequency);
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
      finally { }
    }

    [Route("api/smtp/scheduling/{sendingInterval}")]
    [HttpPut]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult UpdateSmtpScheduling([FromUri]int sendingInterval)
    {
      try
      {
        // Scheduling starts as off. Only a positive interval switches it on, so 0 and negative
        // values disable it.
        var schedulingType = SchedulingType.Nothing;

        if (sendingInterval > 0)
        {
          // For example, an interval of 15 yields Minutely with 15. An interval of 0 yields
          // Nothing with 0, and -5 yields Nothing with -5 passed through.
          schedulingType = SchedulingType.Minutely;
        }

        // Only the type and the interval vary here. The remaining arguments are always 0, Sunday,
        // 0 and 0.
        SmtpManager.Instance.UpdateSchedulingTime(schedulingType, sendingInterval, 0, DayOfWeek.Sunday, 0, 0);

        return Ok();
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
      finally { }
    }

    [HttpDelete]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult Delete()
    {
      try
      {
        // The configuration is deleted before the schedule is reset. If the delete throws, the
        // schedule is left as it was.
        SmtpManager.DeleteSmtpConfig();
        // These are the same arguments that UpdateSmtpScheduling sends for a non-positive
        // interval, so the schedule ends up off.
        SmtpManager.Instance.UpdateSchedulingTime(SchedulingType.Nothing, 0, 0, DayOfWeek.Sunday, 0, 0);
        return Ok();
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    /// <summary>
    /// Tests the SmtpConfig.
    /// </summary>
    /// <returns>Success/Failure String.</returns>
    [Route("api/smtp/test")]
    [HttpPut]
    [IsAuthenticated]
    [RequireHttps]
    [ResponseType(typeof(string))]
    public IHttpActionResult TestSmtp()
    {
      try
      {
        // A fixed "Test message" is sent for the current user. Whatever string SendMail returns is
        // passed back in the 200 body.
        var testResult = SmtpManager.Instance.SendMail("Test message", UserManager.GetCurrentUser());
        return Ok(testResult);
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
      finally { }
    }
  }
}
