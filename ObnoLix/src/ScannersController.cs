/*
 * Web API actions cover scanner ports, scan triggers, scanner state, panel activation and
 * attachment, and scanner licenses, for authenticated HTTPS callers. Each action forwards its
 * route and query values to one manager or model class. These are ScannerPort, ScannerManager,
 * PanelManager, BasePanelManager and LicensingManager. Each action returns 200, with a result
 * where there is one. Any exception is passed to LogDebug.Write with the debug-logging flag and
 * returned as a 500. AddLicense reads the raw request body instead of binding a model.
 * DeleteLicense calls two managers in a fixed order.
 */
using ServerLogic;
using ServerLogic.Managers;
using ServerLogic.Models;
using ServerLogic.SiteLicenseService;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

namespace ObnoLix.Controllers
{
  public class ScannersController : ApiController
  {
    /// <summary>
    /// Returns scanner port by a given id, without any relational data.
    /// </summary>
    /// <param name="id">The desired scanner port id.</param>
    /// <returns>A <see cref="ScannerPort" /> object.</returns>
    /// <response code="200">Returns the scanner port.</response>
    [Route("api/scanners/ports/{id}")]
    [HttpGet]
    [IsAuthenticated]
    [ResponseType(typeof(ScannerPort))]
    [RequireHttps]
    public IHttpActionResult GetPortNoRef(int id)
    {
      try
      {
        // This loads the port without its relational data. The "/full" route below returns the
        // port with that data.
        var scannerPort = ScannerPort.GetScannerPortNoRef(id);
        return Ok(scannerPort);
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }


    /// <summary>
    /// Returns scanner port by a given id.
    /// </summary>
    /// <param name="id">The desired scanner port id.</param>
    /// <returns>A <see cref="ScannerPort" /> object.</returns>
    /// <response code="200">Returns the scanner port.</response>
    [Route("api/scanners/ports/{id}/full")]
    [HttpGet]
    [IsAuthenticated]
    [ResponseType(typeof(ScannerPort))]
    [RequireHttps]
    public IHttpActionResult GetPort(int id)
    {
      try
      {
        // This is the full load, which includes the port's relational data.
        var scannerPort = ScannerPort.GetScannerPort(id);
        return Ok(scannerPort);
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    [Route("api/scanners/ports/{id}/led")]
    [HttpPut]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult SetPortLed(int id, bool isOn)
    {
      try
      {
        // The port id comes from the route and the on/off flag from the query string. The call
        // goes through a static ScannerManager method, not the Instance.
        ScannerManager.SetScannerPortLed(id, isOn);
        return Ok();
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    [Route("api/scanners/{id}/panelScan")]
    [HttpPut]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult PanelScan(int id)
    {
      try
      {
        // 200 is returned as soon as the manager call returns without throwing. The response
        // carries no scan result.
        ScannerManager.Instance.PanelScan(id);
        return Ok();
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    [Route("api/scanners/{id}/patchcordScan")]
    [HttpPut]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult PatchCordScan(int id)
    {
      try
      {
        // This is the same pattern as the panel scan: the id goes to the manager and no result is
        // returned.
        ScannerManager.Instance.PatchCordScan(id);
        return Ok();
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    [Route("api/scanners/{id}/state")]
    [HttpPut]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult SetState(int id, ScannerState state)
    {
      try
      {
        // The requested state for the scanner with this id is passed straight to the manager.
        ScannerManager.Instance.SetScannerState(id, state);
        return Ok();
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    [Route("api/scanners/{id}/rescanPatchcords")]
    [HttpPut]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult RescanAllPatchCords(int id)
    {
      try
      {
        // This rescans the patch cords of the whole scanner.
        ScannerManager.Instance.RescanScannerPatchCords(id);
        return Ok();
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    [Route("api/scanners/{id}/rescanPatchcords")]
    [HttpPut]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult RescanPanelPatchCords(int id, int portNum, ServerLogic.ScannerPortType portType)
    {
      try
      {
        // Here the rescan is narrowed to one port, chosen by port number and port type on the same
        // scanner id.
        ScannerManager.Instance.RescanPanelPatchCords(id, portNum, portType);
        return Ok();
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    [Route("api/scanners/ports/{id}/activate")]
    [HttpPut]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult Activate(int id, bool isActive)
    {
      try
      {
        // Although the route is under scanner ports, the id is passed to
        // PanelManager.ActivatePanel unchanged. isActive is forwarded as given.
        PanelManager.Instance.ActivatePanel(id, isActive);
        return Ok();
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    [Route("api/scanners/ports/{id}/attach")]
    [HttpPut]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult Attach(int id, int panelId, int createdUserId, int assignedUserId, string details, bool isAttach, bool isActive, bool isWo)
    {
      try
      {
        // The route id and all seven query values are forwarded unchanged in this order, so a
        // change to the manager signature must keep this order.
        BasePanelManager.AttachBasePanelToScanner(id, panelId, createdUserId, assignedUserId, details, isAttach, isActive, isWo);
        return Ok();
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    [HttpGet]
    [Route("api/scanners/free")]
    [IsAuthenticated]
    [ResponseType(typeof(List<int>))]
    [RequireHttps]
    public IHttpActionResult GetFreeScannersIds()
    {
      try
      {
        // This returns only the ids of free scanners, as the List<int> response type states.
        var res = ScannerManager.Instance.GetFreeScannersIds();
        return Ok(res);
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    [Route("api/scannerLicenses")]
    [HttpPost]
    [IsAuthenticated]
    [RequireHttps]
    public async Task<IHttpActionResult> AddLicense(int hwid, string description)
    {
      try
      {
        // The body is read as a raw string, not model-bound, and handed to the licensing manager
        // together with the hwid and description from the query string.
        var request = await Request.Content.ReadAsStringAsync();

        LicensingManager.Instance.AddScannerLicense(hwid, description, request);
        return Ok();
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    [Route("api/scannerLicenses/{hwid}")]
    [HttpDelete]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult DeleteLicense(int hwid)
    {
      try
      {
        // The scanner-side license is removed first, then the licensing manager's copy. If the
        // first call throws, the second never runs and the caller gets a 500.
        ScannerManager.Instance.DeleteScannerLicense(hwid);
        LicensingManager.Instance.RemoveScannerLicense(hwid);
        return Ok();
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    [Route("api/scannerLicenses")]
    [HttpGet]
    [IsAuthenticated]
    [ResponseType(typeof(List<ScannerLicense>))]
    [RequireHttps]
    public IHttpActionResult GetLicenses()
    {
      try
      {
        // The license list comes from ScannerManager, not from LicensingManager.
        var res = ScannerManager.Instance.GetScannerLicenses();
        return Ok(res);
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }
  }
}
