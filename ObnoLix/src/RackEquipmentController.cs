using ServerLogic;
using ServerLogic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

namespace ObnoLix.Controllers
{
  public class RackEquipmentController : ApiController
  {
    /// <summary>
    /// Gets all rack equipment.
    /// </summary>
    /// <returns>A list <see cref="RackEquipment" />objects.</returns>
    /// <response code="200">Returns a list of all rack equipment.</response>
    [HttpGet]
    [IsAuthenticated]
    [ResponseType(typeof(RackEquipment))]
    [RequireHttps]
    public IHttpActionResult Get()
    {
      try
      {
        var allEquipment = RackEquipmentManager.GetRackEquipment();
        return Ok(allEquipment);
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    /// <summary>
    /// Returns an equipment inside a rack by a given id.
    /// </summary>
    /// <param name="id">The id of the desired rack equipment.</param>
    /// <returns>A <see cref="RackEquipment" />object.</returns>
    /// <response code="200">Returns the requested rack equipment.</response>
    [HttpGet]
    [IsAuthenticated]
    [ResponseType(typeof(RackEquipment))]
    [RequireHttps]
    public IHttpActionResult Get(int id)
    {
      try
      {
        var rackEquip = RackEquipmentManager.GetEquipment(id, false);
        return Ok(rackEquip);
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    /// <summary>
    /// Returns a list of rack equipments for a given rack.
    /// </summary>
    /// <param name="rackId">The id of the desired rack.</param>
    /// <returns>A list of <see cref="RackEquipment" /> objects.</returns>
    /// <response code="200">Returns a list of rack equipment that belong to the requested rack.</response>
    [HttpGet]
    [IsAuthenticated]
    [ResponseType(typeof(IEnumerable<RackEquipment>))]
    [RequireHttps]
    public IHttpActionResult GetByRack(int rackId)
    {
      var start = DateTime.Now;
      try
      {
        var rackEquipments = RackEquipmentManager.GetRackEquipmentByRackId(rackId, true);
        var end = DateTime.Now;
        return Ok(rackEquipments);
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
      finally
      {
      }
    }

    /// <summary>
    /// Adds a new equipment to a rack.
    /// </summary>
    /// <param name="rackId">The id of the desired rack.</param>
    /// <param name="objCount">The amount of objects to necessitate.</param>
    /// <param name="startUnum">The unum to start the necessitation at.</param>
    /// <param name="startIndex">The object index to add an object from.</param>
    /// <param name="equipment">The <see cref="RackEquipment" /> to add.</param>
    /// <returns>
    /// A list of <see cref="RackEquipment" /> of the newly added equipments.
    /// </returns>
    /// <response code="200">Returns a list of the newly added rack equipments.</response>
    [HttpPost]
    [IsAuthenticated]
    [ResponseType(typeof(List<RackEquipment>))]
    [RequireHttps]
    public IHttpActionResult Add(int rackId, int? objCount, int? startUnum, int? startIndex, RackEquipment equipment)
    {
      try
      {
        List<RackEquipment> addedEquipment = new List<RackEquipment>();
        if (objCount != null && objCount > 0)
        {
          addedEquipment = RackEquipmentManager.AddRackEquipment(rackId, objCount, startUnum, startIndex, equipment);
        }
        return Ok(addedEquipment);
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    /// <summary>
    /// Adds a new scanner to a rack.
    /// </summary>
    /// <param name="rackId">The id of the desired rack.</param>
    /// <param name="objCount">The amount of objects.</param>
    /// <param name="startUnum">The unum to start the necessitation at.</param>
    /// <param name="startIndex">The index of the object to add.</param>
    /// <param name="scannerId">The scanner id.</param>
    /// <param name="equipment">The <see cref="Scanner" /> equipment.</param>
    /// <returns>
    /// A list of <see cref="RackEquipment" /> of the newly added scanners.
    /// </returns>
    /// <remarks>If scannerId refers to an existing scanner, then the SN will be overridden with the SN of the scanner.</remarks>
    /// <response code="200">Returns a list of the newly added rack equipments.</response>
    [Route("api/equipScanners")]
    [HttpPost]
    [ResponseType(typeof(List<RackEquipment>))]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult AddScanner(int rackId, int? objCount, int? startUnum, int? startIndex, int scannerId, Scanner equipment)
    {
      try
      {
        equipment.ScannerLicense = ScannerManager.Instance.GetFreeScannerLicense(scannerId);
        return Add(rackId, objCount, startUnum, startIndex, equipment);
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    /// <summary>
    /// Adds a new smart panel to a rack.
    /// </summary>
    /// <param name="rackId">The id of the desired rack.</param>
    /// <param name="objCount">The amount of objects.</param>
    /// <param name="startUnum">The unum to start the necessitation at.</param>
    /// <param name="startIndex">The index of the object to add.</param>
    /// <param name="equipment">The <see cref="SmartPanel" /> equipment.</param>
    /// <returns>
    /// A list of <see cref="RackEquipment" /> of the newly added smart panel.
    /// </returns>
    /// <response code="200">Returns a list of the newly added rack equipments.</response>
    [Route("api/smartPanels")]
    [ResponseType(typeof(List<RackEquipment>))]
    [IsAuthenticated]
    [HttpPost]
    [RequireHttps]
    public IHttpActionResult AddSmartPanel(int rackId, int? objCount, int? startUnum, int? startIndex, SmartPanel equipment)
    {
      return Add(rackId, objCount, startUnum, startIndex, equipment);
    }

    /// <summary>
    /// Adds a new contact panel to a rack.
    /// </summary>
    /// <param name="rackId">The id of the desired rack.</param>
    /// <param name="objCount">The amount of objects.</param>
    /// <param name="startUnum">The unum to start the necessitation at.</param>
    /// <param name="startIndex">The index of the object to add.</param>
    /// <param name="equipment">The <see cref="ContactPanel" /> equipment.</param>
    /// <returns>
    /// A list of <see cref="RackEquipment" /> of the newly added contact panel.
    /// </returns>
    /// <response code="200">Returns a list of the newly added rack equipments.</response>
    [Route("api/contactPanels")]
    [ResponseType(typeof(List<RackEquipment>))]
    [IsAuthenticated]
    [HttpPost]
    [RequireHttps]
    public IHttpActionResult AddContactPanel(int rackId, int? objCount, int? startUnum, int? startIndex, ContactPanel equipment)
    {
      return Add(rackId, objCount, startUnum, startIndex, equipment);
    }

    /// <summary>
    /// Adds a new passive panel to a rack.
    /// </summary>
    /// <param name="rackId">The id of the desired rack.</param>
    /// <param name="objCount">The amount of objects.</param>
    /// <param name="startUnum">The unum to start the necessitation at.</param>
    /// <param name="startIndex">The index of the object to add.</param>
    /// <param name="equipment">The <see cref="PassivePanel" /> equipment.</param>
    /// <returns>
    /// A list of <see cref="RackEquipment" /> of the newly added passive panel.
    /// </returns>
    /// <response code="200">Returns a list of the newly added rack equipments.</response>
    [Route("api/passivePanels")]
    [ResponseType(typeof(List<RackEquipment>))]
    [IsAuthenticated]
    [HttpPost]
    [RequireHttps]
    public IHttpActionResult AddPassivePanel(int rackId, int? objCount, int? startUnum, int? startIndex, PassivePanel equipment)
    {
      return Add(rackId, objCount, startUnum, startIndex, equipment);
    }

    /// <summary>
    /// Adds a new switch to a rack.
    /// </summary>
    /// <param name="rackId">The id of the desired rack.</param>
    /// <param name="objCount">The amount of objects.</param>
    /// <param name="startUnum">The unum to start the necessitation at.</param>
    /// <param name="startIndex">The index of the object to add.</param>
    /// <param name="equipment">The <see cref="Switch" /> equipment.</param>
    /// <returns>
    /// A list of <see cref="RackEquipment" /> of the newly added switch.
    /// </returns>
    /// <response code="200">Returns a list of the newly added rack equipments.</response>
    [Route("api/switches")]
    [ResponseType(typeof(List<RackEquipment>))]
    [IsAuthenticated]
    [HttpPost]
    [RequireHttps]
    public IHttpActionResult AddSwitch(int rackId, int? objCount, int? startUnum, int? startIndex, Switch equipment)
    {
      return Add(rackId, objCount, startUnum, startIndex, equipment);
    }

    /// <summary>
    /// Adds a new server to a rack.
    /// </summary>
    /// <param name="rackId">The id of the desired rack.</param>
    /// <param name="objCount">The amount of objects.</param>
    /// <param name="startUnum">The unum to start the necessitation at.</param>
    /// <param name="startIndex">The index of the object to add.</param>
    /// <param name="equipment">The <see cref="Server" /> equipment.</param>
    /// <returns>
    /// A list of <see cref="RackEquipment" /> of the newly added server.
    /// </returns>
    /// <response code="200">Returns a list of the newly added rack equipments.</response>
    [Route("api/servers")]
    [ResponseType(typeof(List<RackEquipment>))]
    [IsAuthenticated]
    [HttpPost]
    [RequireHttps]
    public IHttpActionResult AddServer(int rackId, int? objCount, int? startUnum, int? startIndex, Server equipment)
    {
      return Add(rackId, objCount, startUnum, startIndex, equipment);
    }

    /// <summary>
    /// Deletes an equipment from a rack.
    /// </summary>
    /// <param name="rackEquipmentIds">The id of the rack equipment to delete.</param>
    /// <returns>An HTTP status code.</returns>
    [HttpDelete]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult Delete([FromBody]List<int> rackEquipmentIds)
    {
      try
      {
        foreach(var id in rackEquipmentIds)
        {
          RackEquipmentManager.DeleteRackEquipment(id);
        }
        return Ok();
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    /// <summary>
    /// Updates an existing rack equipment.
    /// </summary>
    /// <param name="id">The desired rack equipment id to update.</param>
    /// <param name="equipment">The updated <see cref="RackEquipment" /> object.</param>
    /// <returns>The updated <see cref="RackEquipment" /> object.</returns>
    /// <response code="200">Returns the updated rack equipment.</response>
    [HttpPut]
    [IsAuthenticated]
    [ResponseType(typeof(RackEquipment))]
    [RequireHttps]
    public IHttpActionResult Update(int id, RackEquipment equipment)
    {
      try
      {
        if (equipment.EquipID != id)
        {
          return NotFound();
        }
        var equip = RackEquipmentManager.UpdateRackEquipment(equipment);
        return Ok(equip);
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    /// <summary>
    /// Updates an existing scanner.
    /// </summary>
    /// <param name="id">The desired rack equipment id to update.</param>
    /// <param name="equipment">The updated <see cref="Scanner" /> object.</param>
    /// <returns>The updated <see cref="RackEquipment" /> object.</returns>
    /// <response code="200">Returns the updated rack equipment.</response>
    [Route("api/equipScanners/{id}")]
    [HttpPut]
    [IsAuthenticated]
    [ResponseType(typeof(RackEquipment))]
    [RequireHttps]
    public IHttpActionResult UpdateScanner(int id, Scanner equipment)
    {
      equipment.ScannerLicense = ScannerManager.Instance.GetFreeScannerLicense(id);
      return Update(id, equipment);
    }

    /// <summary>
    /// Updates an existing smart panel.
    /// </summary>
    /// <param name="id">The desired rack equipment id to update.</param>
    /// <param name="equipment">The updated <see cref="SmartPanel" /> object.</param>
    /// <returns>The updated <see cref="RackEquipment" /> object.</returns>
    /// <response code="200">Returns the updated rack equipment.</response>
    [Route("api/smartPanels/{id}")]
    [HttpPut]
    [IsAuthenticated]
    [ResponseType(typeof(RackEquipment))]
    [RequireHttps]
    public IHttpActionResult UpdateSmartPanel(int id, SmartPanel equipment)
    {
      return Update(id, equipment);
    }

    /// <summary>
    /// Updates an existing contact panel.
    /// </summary>
    /// <param name="id">The desired rack equipment id to update.</param>
    /// <param name="equipment">The updated <see cref="ContactPanel" /> object.</param>
    /// <returns>The updated <see cref="RackEquipment" /> object.</returns>
    /// <response code="200">Returns the updated rack equipment.</response>
    [Route("api/contactPanels/{id}")]
    [HttpPut]
    [IsAuthenticated]
    [ResponseType(typeof(RackEquipment))]
    [RequireHttps]
    public IHttpActionResult UpdateContactPanel(int id, ContactPanel equipment)
    {
      return Update(id, equipment);
    }

    /// <summary>
    /// Updates an existing passive panel.
    /// </summary>
    /// <param name="id">The desired rack equipment id to update.</param>
    /// <param name="equipment">The updated <see cref="PassivePanel" /> object.</param>
    /// <returns>The updated <see cref="RackEquipment" /> object.</returns>
    /// <response code="200">Returns the updated rack equipment.</response>
    [Route("api/passivePanels/{id}")]
    [HttpPut]
    [IsAuthenticated]
    [ResponseType(typeof(RackEquipment))]
    [RequireHttps]
    public IHttpActionResult UpdatePassivePanel(int id, PassivePanel equipment)
    {
      return Update(id, equipment);
    }

    /// <summary>
    /// Updates an existing switch.
    /// </summary>
    /// <param name="id">The desired rack equipment id to update.</param>
    /// <param name="equipment">The updated <see cref="Switch" /> object.</param>
    /// <returns>The updated <see cref="RackEquipment" /> object.</returns>
    /// <response code="200">Returns the updated rack equipment.</response>
    [Route("api/switches/{id}")]
    [HttpPut]
    [IsAuthenticated]
    [ResponseType(typeof(RackEquipment))]
    [RequireHttps]
    public IHttpActionResult UpdateSwitch(int id, Switch equipment)
    {
      return Update(id, equipment);
    }

    /// <summary>
    /// Updates an existing server.
    /// </summary>
    /// <param name="id">The desired rack equipment id to update.</param>
    /// <param name="equipment">The updated <see cref="Server" /> object.</param>
    /// <returns>The updated <see cref="RackEquipment" /> object.</returns>
    /// <response code="200">Returns the updated rack equipment.</response>
    [Route("api/servers/{id}")]
    [HttpPut]
    [IsAuthenticated]
    [ResponseType(typeof(RackEquipment))]
    [RequireHttps]
    public IHttpActionResult UpdateServer(int id, Server equipment)
    {
      return Update(id, equipment);
    }

    /// <summary>
    /// Moves an existing rack equipment.
    /// </summary>
    /// <param name="id">The id of the equipment to move.</param>
    /// <param name="newUnum">The new unum of the rack equipment.</param>
    /// <returns>
    /// The Id of the moved equipment or 0 if an error has occurred.
    /// </returns>
    /// <response code="200">Returns the Id of the moved equipment or 0 if an error has occurred.</response>
    [Route("api/rackEquipment/{id}/move")]
    [HttpPut]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult Move(int id, int newUnum)
    {
      try
      {
        var res = RackEquipmentManager.MoveRackEquipment(id, newUnum);
        return Ok(res);
      }
      catch (Exception e)
      {
        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
        return InternalServerError(e);
      }
    }

    [Route("api/panels/{id}/setLed")]
    [HttpPut]
    [IsAuthenticated]
    [RequireHttps]
    public IHttpActionResult SetLed(int id, bool isOn)
    {
      try
      {
        PanelManager.Instance.SetPanelLed(id, isOn);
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
