using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Linq;
using CommonServersLib.Translations;
using ServerLogic.Managers;
using ServerLogic.Models;
using ServerLogic.SiteLicenseService;

namespace ServerLogic
{
    /// <summary>
    /// Reads, adds, updates, moves and deletes the equipment of racks. Each call opens its own
    /// context; the work that belongs to one kind of equipment is handed to that kind's manager.
    /// </summary>
    public class RackEquipmentManager
    {
        /// <summary>
        /// Returns null when no equipment has the id. A full load also loads the ports.
        /// </summary>
        public static RackEquipment GetEquipment(int equipId, bool isFullLoad)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                RackEquipment equipment = RackEquipment.GetRackEquipment(equipId, context);
                if (equipment != null && isFullLoad && !equipment.Ports.IsLoaded)
                    equipment.Ports.Load();
                return equipment;
            }
        }

        public static List<RackEquipment> GetRackEquipment()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                return LoadScannerFields(context.RackEquipment.ToList());
            }
        }

        /// <summary>
        /// The equipment of one rack; a full load also loads their ports.
        /// </summary>
        public static List<RackEquipment> GetRackEquipmentByRackId(int rackId, bool isFullLoad)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                ObjectQuery<RackEquipment> query = isFullLoad ? context.RackEquipment.Include("Ports") : context.RackEquipment;
                return LoadScannerFields(query.Where(eq => eq.Rack.LocationID == rackId).ToList());
            }
        }

        /// <summary>
        /// Adds objCount copies of the equipment to the rack, from startUnum downwards on free
        /// units, each named with its index from startIndex (like locations), with its ports. In
        /// offline mode each panel is registered with the site licence first; a refusal stops the
        /// add. A scanner needs its free licence.
        /// </summary>
        public static List<RackEquipment> AddRackEquipment(int rackId, int? objCount, int? startUnum, int? startIndex, RackEquipment equipment)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                Rack rack = context.Locations.OfType<Rack>().FirstOrDefault(r => r.LocationID == rackId);
                if (rack == null)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Location_NotExists"), rackId));

                Scanner scanner = equipment as Scanner;
                if (scanner != null && scanner.ScannerLicense == null)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("ScannerLicense_NotExists"), ""));

                if (equipment.Usize == null)
                    equipment.Usize = 1;
                List<int> positions = rack.CalculateFreePositions(equipment, objCount, startUnum ?? rack.NumberOfU, false);

                List<RackEquipment> added = new List<RackEquipment>();
                for (int i = 0; i < objCount; i++)
                {
                    RackEquipment equip = CloneManager.ShallowCopy(context, equipment, false);
                    equip.EquipName = equipment.EquipName + (startIndex + i);
                    equip.Unum = positions[i];
                    // Each copy gets its own copies of the posted cassettes, which decide its ports.
                    foreach (Cassette cassette in equipment.Cassettes)
                        equip.Cassettes.Add(CloneManager.ShallowCopy(context, cassette, false));

                    // The panel is registered before it joins the rack: the licence reply is saved
                    // through this thread's shared context, which would store a refused panel too.
                    BasePanel panel = equip as BasePanel;
                    if (panel != null)
                    {
                        int panelLicenseId;
                        LicenseResponseResult res = LicensingManager.Instance.AddPanelToSiteLicense(panel.PanelType, panel.Architecture, panel.NumOfPorts, out panelLicenseId);
                        string errorMsg = PassivePanelManager.Instance.GetLicenseErrorMsg(res);
                        if (!string.IsNullOrEmpty(errorMsg))
                            throw new InvalidOperationException(errorMsg);
                        if (panelLicenseId != -1)
                            panel.PanelIDInSiteLicense = panelLicenseId;
                    }
                    equip.Rack = rack;

                    if (scanner != null)
                    {
                        int scannerHWID = scanner.ScannerLicense.ScannerHWID;
                        (equip as Scanner).ScannerLicense = context.ScannerLicenses.First(sl => sl.ScannerHWID == scannerHWID);
                    }

                    // The equipment is saved before its ports are made, because some kinds save
                    // each port as it is created.
                    context.AddToRackEquipment(equip);
                    context.SaveChanges();
                    equip.AddPorts(context);
                    equip.AssignPortsToCassettes(context);
                    context.SaveChanges();

                    if (equip is Scanner)
                        ScannerManager.Instance.AddScanner(equip as Scanner);

                    ChangeMonitor.Instance.SetChange(context, equip, ChangeStatus.Insert);
                    context.SaveChanges();
                    added.Add(equip);
                }
                return added;
            }
        }

        /// <summary>
        /// Copies the common fields and hands the rest to the manager of the equipment's kind when
        /// the body is of that kind.
        /// </summary>
        public static RackEquipment UpdateRackEquipment(RackEquipment equipment)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                RackEquipment attached = context.RackEquipment.FirstOrDefault(eq => eq.EquipID == equipment.EquipID);
                if (attached == null)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("RackEquip_NotExists"), equipment.EquipID));

                attached.EquipName = equipment.EquipName;
                attached.AssetTag = equipment.AssetTag;
                attached.Manufacturer = equipment.Manufacturer;
                attached.ModelNumber = equipment.ModelNumber;
                attached.SerialNumber = equipment.SerialNumber;

                if (attached is Scanner && equipment is Scanner)
                    ScannerManager.Instance.UpdateScanner(equipment as Scanner, attached as Scanner, context);
                else if (attached is Switch && equipment is Switch)
                    attached = SwitchManager.UpdateSwitch(equipment as Switch, attached as Switch, context);
                else if (attached is Server && equipment is Server)
                    attached = ServerManager.UpdateServer(equipment as Server, attached as Server, context);
                else if (attached is BasePanel && equipment is BasePanel)
                    attached = GetPanelManager(attached as BasePanel).UpdatePanel(equipment as BasePanel, attached as BasePanel, context);

                ChangeMonitor.Instance.SetChange(context, attached, ChangeStatus.Update);
                context.SaveChanges();
                return attached;
            }
        }

        /// <summary>
        /// The kind's manager clears ports, connections and work orders; the row goes here.
        /// Panels leave the site licence too.
        /// </summary>
        public static void DeleteRackEquipment(int equipId)
        {
            int? panelLicenseId = null;
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                RackEquipment equipment = wrapper.Context.RackEquipment.FirstOrDefault(eq => eq.EquipID == equipId);
                if (equipment == null)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("RackEquip_NotExists"), equipId));
                if (equipment is BasePanel)
                    panelLicenseId = (equipment as BasePanel).PanelIDInSiteLicense;

                if (equipment is Scanner)
                    ScannerManager.Instance.DeleteScanner(equipId, false);
                else if (equipment is Switch)
                    SwitchManager.DeleteSwitch(equipId);
                else if (equipment is Server)
                    ServerManager.DeleteServer(equipId);
                else if (equipment is BasePanel)
                    GetPanelManager(equipment as BasePanel).DeletePanel(equipId);
            }

            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                RackEquipment equipment = context.RackEquipment.First(eq => eq.EquipID == equipId);
                ChangeMonitor.Instance.SetChange(context, equipment, ChangeStatus.Delete);
                context.DeleteObject(equipment);
                context.SaveChanges();
            }

            if (panelLicenseId != null)
                LicensingManager.Instance.RemovePanelFromSiteLicense(panelLicenseId.Value);
        }

        /// <summary>
        /// Moves the equipment to the free position at or below newUnum; returns its id, 0 when
        /// it does not exist or finds no room there.
        /// </summary>
        public static int MoveRackEquipment(int equipId, int newUnum)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                RackEquipment equipment = context.RackEquipment.Include("Rack").FirstOrDefault(eq => eq.EquipID == equipId);
                if (equipment == null)
                    return 0;

                if (equipment.Usize == null)
                    equipment.Usize = 1;
                try
                {
                    equipment.Rack.CalculateFreePositions(equipment, 1, newUnum, true);
                }
                catch (InvalidOperationException)
                {
                    return 0;
                }
                ChangeMonitor.Instance.SetChange(context, equipment, ChangeStatus.Update);
                context.SaveChanges();
                return equipment.EquipID;
            }
        }

        private static BasePanelManager GetPanelManager(BasePanel panel)
        {
            if (panel is PassivePanel)
                return PassivePanelManager.Instance;
            if (panel is ContactPanel)
                return ContactPanelManager.Instance;
            return PanelManager.Instance;
        }

        private static List<RackEquipment> LoadScannerFields(List<RackEquipment> equipment)
        {
            foreach (Scanner scanner in equipment.OfType<Scanner>())
            {
                WebEntities.LoadReference(scanner.ScannerLicenseReference);
                ScannerManager.Instance.ReplaceFields(scanner);
            }
            return equipment;
        }
    }
}
