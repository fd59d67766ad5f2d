/*
 * Web API actions expose report templates and generated reports to authenticated callers over
 * HTTPS. Each action hands its work to ReportManager, through static methods or its Instance, and
 * returns the result with 200. If anything throws, the exception is passed to LogDebug.Write with
 * the debug-logging flag, then returned as a 500 response. SaveReportTemplate is the only action
 * with logic of its own. It stamps a job name onto any schedule and then picks add or update from
 * the template id. No state is shared between actions except the job-name prefix.
 */
using ServerLogic;
using ServerLogic.Managers;
using ServerLogic.Models;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

namespace ObnoLix.Controllers
{
  public class ReportsController : ApiController
  {
    /// <summary>
    /// The prefix is joined directly to the template name to form the schedule job name, so a
    /// template named "Weekly" gets the job name "RepGenWeekly".
    /// </summary>
    private const string REPORT_GENERATION_JOB_NAME_PREFIX = "RepGen";

    /// <summary>
    /// Retrives all report templates.
    /// </summary>
    /// <returns>A list of <see cref="ServerLogic.Models.ReportTemplate"/>.</returns>
    /// <response code="200">Returns a list of all report templates.</response>
    [HttpGet]
    [IsAuthenticated]
    [ResponseType(typeof(List<ReportTemplate>))]
    [RequireHttps]
    public IHttpActionResult GetAllReportTemplates()
    {
      try
      {
        return Ok(ReportManager.GetAllReportTemplates());
      }
      catch (Exception e)
      {
        // The configured debug flag is passed in, so LogDebug.Write decides whether to log. The
        // exception itself is still returned to the caller as the body of the 500.
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }


    /// <summary>
    /// Saves a report template.
    /// </summary>
    /// <param name="reportTemplate">The <see cref="ServerLogic.Models.ReportTemplate"/>.</param>
    /// <response code="200">Returns a <see cref="ServerLogic.Models.ReportTemplate"/> containing the new id.</response>
    [HttpPut]
    [IsAuthenticated]
    [ResponseType(typeof(ReportTemplate))]
    [RequireHttps]
    public IHttpActionResult SaveReportTemplate(ReportTemplate reportTemplate)
    {
      try
      {
        // Only templates that carry a schedule are touched. A template without one is saved
        // unchanged.
        if (reportTemplate.Schedule != null)
        {
          // The job name is set before the add-or-update choice, so both new and existing
          // scheduled templates get it.
          reportTemplate.Schedule.JobName = REPORT_GENERATION_JOB_NAME_PREFIX + reportTemplate.Name;
        }
        // An id of 0 marks a template not yet stored; it is added, and the returned template holds
        // its new id. Any other id is treated as an existing template and updated.
        if (reportTemplate.ReportTemplateID == 0)
        {
          return Ok(ReportManager.AddReportTemplate(reportTemplate));
        }
        return Ok(ReportManager.UpdateReportTemplate(reportTemplate));
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    /// <summary>
    /// Deletes a report template.
    /// </summary>
    [HttpDelete]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult DeleteReportTemplate(int id)
    {
      try
      {
        // One call removes the template together with the reports generated from it, so the caller
        // does not delete those reports separately.
        ReportManager.DeleteReportTemplateWithItsGeneratedReports(id);
        return Ok();
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    /// <summary>
    /// Saves a new generated report in DB.
    /// </summary>
    /// <returns>A <see cref="ServerLogic.Models.GeneratedReport"/> containing the new id.</returns>
    [HttpPost]
    [IsAuthenticated]
    [ResponseType(typeof(GeneratedReport))]
    [RequireHttps]
    public IHttpActionResult GenerateReport(int id)
    {
      try
      {
        // Generation goes through the manager instance rather than a static call. The generated
        // report it returns is sent back as-is.
        var generatedReport = ReportManager.Instance.GenerateReport(id);
        return Ok(generatedReport);
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }
    
    [HttpDelete]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult DeleteReport(int reportId)
    {
      try
      {
        // Only the single generated report with this id is deleted; its template is left in place.
        ReportManager.DeleteReport(reportId);
        return Ok();
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }
  }
}
