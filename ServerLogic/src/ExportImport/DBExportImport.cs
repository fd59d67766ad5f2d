/*
 * Exports the whole network-inventory database (locations, rack equipment, ports, addresses,
 * users, permission groups and, for xlsx only, pictures) into one GemBox workbook and returns the
 * saved bytes; it can also write an imported model back into the database and decrypt strings.
 * ExcelExport renumbers every table's primary keys into sequential IDs starting at 1, keeping one
 * dictionary per table so that later sheets can refer to rows written earlier, which is why tables
 * are read in a fixed order. SaveToDB works the other way: it stops the background schedulers,
 * truncates the database, then adds the staged entities held in the m_ fields level by level,
 * saving between levels so that parent keys exist before children copy them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using CommonServersLib;
using ServerLogic;
using ServerLogic.Models;
using ServerLogic.Security;
using GemBox.Spreadsheet;
using System.Data.Entity;
using System.Security.Cryptography;

namespace ServerLogic.ExportImport
{
    /// <summary>
    /// The static name and column arrays below set each sheet's header row. ExcelExport writes data
    /// by numeric cell index, so the position of every name must match the Cells[n] index used for
    /// that sheet.
    /// </summary>
    public class DBExportImport
    {
        // export
        private static string LOCATION_WS = "Location";
        /// <summary>
        /// Column 3 holds the parent's export ID, not its database ID, and column 7 is only filled
        /// in xlsx exports.
        /// </summary>
        private static string[] LOCATION_TABLE = {"LocationID", "Name", "Type", "ParentID", "SequentialNum", "X", "Y" , "PictureID"};

        private static string DEVICE_WS = "Device";
        /// <summary>
        /// Column 0 is the device's own location export ID and column 2 is the export ID of the
        /// outlet its port is attached to.
        /// </summary>
        private static string[] DEVICE_TABLE = { "LocationID-Device", "DeviceType", "LocationID-Outlet", "NumOfPorts", "Manufacturer", "ModelNumber",
        "SerialNumber", "MachineName", "CableColor", "CableType", "CableLength", "AssetTag", "IsCompatible" };

        private static string OUTLET_WS = "Outlet";
        private static string[] OUTLET_TABLE = { "LocationID-Outlet", "CableType", "CableColor", "CableLength", "Description", "SecurityLevel", "MarkedNum" };

        private static string RACK_WS = "Rack";
        private static string[] RACK_TABLE = { "LocationID-Rack", "NumOfUs" };

        private static string RACK_EQUIP_WS = "RackEquipment";
        /// <summary>
        /// The first column holds the equipment export ID; the Switch, Scanner, Panel, PassivePanel
        /// and Server sheets refer back to it in their first column.
        /// </summary>
        private static string[] RACK_EQUIP_TABLE = { "EqupID", "EquipType", "EquipName", "RackID", "Unum", "Usize", "AssetTag" };

        private static string SWITCH_WS = "Switch";
        private static string[] SWITCH_TABLE = { "EquipID-Switch", "NumOfPorts", "Manufacturer", "ModelNumber", "SerialNumber", "NumOfUplinkPorts", "ManagmentPort",
        "PoEMode", "IsCompatible", "PortOffset", "IsMaster", "MemberNum", "SnmpNum", "ClusterId", "HwType", "ConnectorType"};

        private static string CLUSTER_WS = "Cluster";
        private static string[] CLUSTER_TABLE = { "Id", "Name" };

        private static string SWITCH_PORT_WS = "SwitchPort";
        /// <summary>
        /// SwitchPortID is the export ID that the Ports sheet uses in its SwitchPortID column.
        /// </summary>
        private static string[] SWITCH_PORT_TABLE = { "SwitchPortID", "EquipID-Switch", "PortNum", "PoEType", "PoEOption", "CableType", "CableColor", "CableLength", "VLan", "IsCompatible", "ConnectorType" };

        private static string SCANNER_WS = "Scanner";
        private static string[] SCANNER_TABLE = { "EquipID-Scanner", "NumOfPorts", "Architecture", "ScannerHWID", "License" };

        private static string PANEL_WS = "Panel";
        private static string[] PANEL_TABLE = { "EquipID-Panel", "NumOfPorts", "HwType", "PanelType", "Architecture", "ModelNumber", "CopperHwType" };

        private static string PANEL_PORTS_WS = "Ports";
        /// <summary>
        /// OutletLocationID may hold either a location export ID or an equipment export ID,
        /// depending on what sits on the back side of the port.
        /// </summary>
        private static string[] PANEL_PORTS_TABLE = { "PortId", "PortNum", "EquipID-Panel", "OutletLocationID", "SwitchPortID", "EnableChannelScan", "ConnectorType" };

        private static string PASSIVE_PANEL_WS = "PassivePanel";
        private static string[] PASSIVE_PANEL_TABLE = { "EquipID-Panel", "NumOfPorts", "HwType", "ConnectorType", "ModelNumber"  };

        private static string PASSIVE_PANEL_PORTS_WS = "PassivePorts";
        /// <summary>
        /// ServerPortId and PanelPortId refer to the export IDs on the ServerPorts and Ports
        /// sheets.
        /// </summary>
        private static string[] PASSIVE_PANEL_PORTS_TABLE = { "Id", "PortNum", "EquipID-PassivePanel", "ServerPortId", "PanelPortId", "ConnectorType" };

        private static string SERVER_WS = "Server";
        private static string[] SERVER_TABLE = { "EquipID-Server", "NumOfPorts", "HwType", "ConnectorType", "Manufacturer", "ModelNumber", "SerialNumber", "IsCompatible" };

        private static string SERVER_PORTS_WS = "ServerPorts";
        private static string[] SERVER_PORTS_TABLE = { "ServerPortID", "PortNum", "EquipID-Server", "HwType", "ConnectorType", "IsCompatible", "CableColor", "CableType", "CableLength" };

        private static string ADDSRESS_WS = "Address";
        private static string[] ADDRESS_TABLE = { "AddressID", "LocationID", "Country", "State", "City", "Street", "Number", "POBox", "ZipCode", "MapURL" };

        private static string USER_WS = "Users";
        /// <summary>
        /// The Password column is filled from UserManager.GetPassword, and DomainId is 0 for users
        /// with no domain.
        /// </summary>
        private static string[] USER_TABLE = { "User", "PermID", "FirstName", "LastName", "Login", "Password", "Description", "Email", "Phone",
        "ShowAlarm", "SendEmail", "SendSMS", "Active", "DomainId"};

        private static string DOMAIN_WS = "Domain";
        private static string[] DOMAIN_TABLE = { "Id", "Name" };

        private static string PERMISSION_GROUPS_WS = "PermissionGroups";
        private static string[] PERMISSION_GROUPS_TABLE = { "GroupID", "Name", "Description" };

        private static string PERMISSION_GROUP_NODES_WS = "PermissionGoupNodes";
        /// <summary>
        /// One row per permission of a group, so a group with three permissions produces three rows
        /// that share the same GroupID.
        /// </summary>
        private static string[] PREMISSION_GROUP_NODES_TABLE = { "GroupID", "PermissionNodeID" };

        private static string PICTURES_WS = "Pictures";
        /// <summary>
        /// Only created for xlsx exports; each PictureID also names a separate worksheet that holds
        /// the image itself.
        /// </summary>
        private static string[] PICTURES_TABLE = { "PictureID", "PictureName", "Description" };

        /// <summary>
        /// Adds a worksheet and writes the header names into row 0 in array order; data rows
        /// therefore start at index 1.
        /// </summary>
        private void CreateWorkSheet(ExcelFile file, string wsName, string[] wsTable)
        {
            ExcelWorksheet ws = file.Worksheets.Add(wsName);

            for (int i = 0; i < wsTable.Length; i++)
            {
                ws.Rows[0].Cells[i].Value = wsTable[i];
            }
        }

        /// <summary>
        /// Builds the workbook in memory and returns it as .xlsx when isXlsx is true, otherwise as
        /// .xls. The .xls path skips the Pictures sheet, the location picture column and all image
        /// worksheets, so no images are read from the database.
        /// </summary>
        public byte[] ExcelExport(bool isXlsx)
        {
            // GemBox needs a license to be set before an ExcelFile is created, so this call has to
            // come first.
            SpreadsheetInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");

            // Each map translates a database primary key into the sequential export ID written to
            // the sheet. The indexer throws KeyNotFoundException when a referenced key was never
            // mapped, so a table has to be exported before any table that refers to it.
            Dictionary<int, int> locationIDMap = new Dictionary<int, int>();
            int locationID = 0;
            Dictionary<int, int> equipIDMap = new Dictionary<int, int>();
            int equipID = 0;
            Dictionary<int, int> panelID = new Dictionary<int, int>();
            int panelIdCount = 0;
            Dictionary<int, int> panelPortIdMap = new Dictionary<int, int>();
            int panelPortIdCount = 0;
            Dictionary<int, int> passivePanelPortIdMap = new Dictionary<int, int>();
            int passivePanelPortIdCount = 0;
            Dictionary<int, int> serverPortIdMap = new Dictionary<int, int>();
            int serverPortIdCount = 0;
            Dictionary<int, int> switchPortIdMap = new Dictionary<int, int>();
            int switchPortIdconut = 0;
            Dictionary<int,int> addressIdMap = new Dictionary<int,int>();
            int addressID = 0;
            Dictionary<int, int> userIdMap = new Dictionary<int, int>();
            int userID = 0;
            Dictionary<int, int> domainIdMap = new Dictionary<int, int>();
            int domainId = 0;
            Dictionary<int, int> permGroupIdMap = new Dictionary<int, int>();
            int permGroupId = 0;
            Dictionary<int, int> clusterIdMap = new Dictionary<int, int>();
            int clusterId = 0;
            Dictionary<int, int> pictureIdMap = new Dictionary<int, int>();
            int pictureID = 0;

            // Row cursor shared by all sheets; it is reset to 1 before each sheet because row 0
            // holds the headers.
            int r = 1;

            ExcelFile exportFile = new ExcelFile();

            // Sheets are created in this fixed order, which becomes their order in the workbook;
            // image worksheets added later by AddPicture come after them.
            CreateWorkSheet(exportFile, LOCATION_WS, LOCATION_TABLE);
            CreateWorkSheet(exportFile, DEVICE_WS, DEVICE_TABLE);
            CreateWorkSheet(exportFile, OUTLET_WS, OUTLET_TABLE);
            CreateWorkSheet(exportFile, RACK_WS, RACK_TABLE);
            CreateWorkSheet(exportFile, RACK_EQUIP_WS, RACK_EQUIP_TABLE);
            CreateWorkSheet(exportFile, SWITCH_WS, SWITCH_TABLE);
            CreateWorkSheet(exportFile, SWITCH_PORT_WS, SWITCH_PORT_TABLE);
            CreateWorkSheet(exportFile, CLUSTER_WS, CLUSTER_TABLE);
            CreateWorkSheet(exportFile, SCANNER_WS, SCANNER_TABLE	);
            CreateWorkSheet(exportFile, PANEL_WS, PANEL_TABLE);
            CreateWorkSheet(exportFile, PANEL_PORTS_WS, PANEL_PORTS_TABLE);
            CreateWorkSheet(exportFile, PASSIVE_PANEL_WS, PASSIVE_PANEL_TABLE);
            CreateWorkSheet(exportFile, PASSIVE_PANEL_PORTS_WS, PASSIVE_PANEL_PORTS_TABLE);
            CreateWorkSheet(exportFile, SERVER_WS, SERVER_TABLE);
            CreateWorkSheet(exportFile, SERVER_PORTS_WS, SERVER_PORTS_TABLE);
            CreateWorkSheet(exportFile, ADDSRESS_WS, ADDRESS_TABLE);     
            CreateWorkSheet(exportFile, USER_WS, USER_TABLE);
            CreateWorkSheet(exportFile, DOMAIN_WS, DOMAIN_TABLE);
            CreateWorkSheet(exportFile, PERMISSION_GROUPS_WS, PERMISSION_GROUPS_TABLE);
            CreateWorkSheet(exportFile, PERMISSION_GROUP_NODES_WS, PREMISSION_GROUP_NODES_TABLE);

            // The Pictures sheet exists only in xlsx mode, matching the guarded loop below.
            if (isXlsx)            
                CreateWorkSheet(exportFile, PICTURES_WS, PICTURES_TABLE);            

            using (var wrapper = new WebEntityWrapper())
            {
                var dbContext = wrapper.Context;
                if (isXlsx)
                {
                    // Pictures must be numbered before locations, because the location loop looks
                    // up pictureIdMap for column 7.
                    var pictures = dbContext.Pictures.ToList();
                    foreach (var pic in pictures)
                    {
                        // For example, pictures with database IDs 7 and 12 become export IDs 1 and
                        // 2, and their images go to worksheets named "1" and "2".
                        pictureIdMap[pic.ID] = ++pictureID;
                        exportFile.Worksheets[PICTURES_WS].Rows[r].Cells[0].Value = pictureID;
                        exportFile.Worksheets[PICTURES_WS].Rows[r].Cells[1].Value = pic.FileName;
                        exportFile.Worksheets[PICTURES_WS].Rows[r].Cells[2].Value = pic.Description;
                        AddPicture(exportFile, pictureID.ToString(), pic.Image);
                        r++;
                    }
                }
                // Reset after the picture loop, which may have advanced r even though locations go
                // to a different sheet.
                r = 1;
                //LOCATIONS
                var locations = dbContext.Locations.Include("Picture").ToList();      
                // Holds forward references: for a parent database ID not yet exported, the list of
                // location rows still waiting for that parent's export ID in column 3.
                Dictionary<int, List<int>> imageWSInx = new Dictionary<int,List<int>>();         
                // Locations arrive in query order, so a child can come before its parent; parents
                // seen earlier are resolved at once and later ones are back-filled through
                // imageWSInx.
                foreach (var location in locations)
                {
                    locationIDMap[location.LocationID] = ++locationID;
                    exportFile.Worksheets[LOCATION_WS].Rows[r].Cells[0].Value = locationID;

                    // Back-fills children written earlier. For example, row 1 (parent database ID
                    // 9) is stored under key 9; when location 9 reaches row 3 with export ID 3,
                    // row 1's column 3 is set to 3.
                    if (imageWSInx.ContainsKey(location.LocationID))
                    {
                        foreach (var index in imageWSInx[location.LocationID])
                        {
                            exportFile.Worksheets[LOCATION_WS].Rows[index].Cells[3].Value = locationID;
                        }
                    }
                    exportFile.Worksheets[LOCATION_WS].Rows[r].Cells[1].Value = location.Name;
                    // Location types are stored as bytes and written as the LocationType enum name
                    // rather than as a number.
                    exportFile.Worksheets[LOCATION_WS].Rows[r].Cells[2].Value = ((LocationType)location.Type).ToString();
                    if (location.ParentID != null)
                    {
                        // A parent that is already exported is written straight away; otherwise
                        // this row is queued in imageWSInx and filled once the parent appears. If
                        // the parent never appears, the cell stays empty.
                        if (locationIDMap.ContainsKey(location.ParentID.Value))
                            exportFile.Worksheets[LOCATION_WS].Rows[r].Cells[3].Value = locationIDMap[location.ParentID.Value];
                        else
                        {
                            if (!imageWSInx.ContainsKey(location.ParentID.Value) || imageWSInx[location.ParentID.Value] == null)
                                imageWSInx[location.ParentID.Value] = new List<int>();
                            imageWSInx[location.ParentID.Value].Add(r);
                        }
                    }

                    exportFile.Worksheets[LOCATION_WS].Rows[r].Cells[4].Value = location.SequentialNum;

                    // Coordinates are written only when both X and Y are present; if either is
                    // missing, both cells stay empty.
                    if (location.X != null)
                        if (location.Y != null)
                
                        {
                            exportFile.Worksheets[LOCATION_WS].Rows[r].Cells[5].Value = location.X.Value;
                            exportFile.Worksheets[LOCATION_WS].Rows[r].Cells[6].Value = location.Y.Value;
                        }
                    // pictureIdMap is filled only in xlsx mode, so this lookup has to stay behind
                    // the isXlsx check or it would throw on .xls exports.
                    if (isXlsx)
                        if (location.Picture != null)
                            exportFile.Worksheets[LOCATION_WS].Rows[r].Cells[7].Value = pictureIdMap[location.Picture.ID];

                    r++;
                }

                r = 1;

                //DEVICES                
                var devices = dbContext.Locations.OfType<Device>().Include("Ports").ToList();
                // Devices are a subtype of Location, so every device already has an export ID in
                // locationIDMap from the location pass.
                foreach (var device in devices)
                {
                    exportFile.Worksheets[DEVICE_WS].Rows[r].Cells[0].Value = locationIDMap[device.LocationID];
                    exportFile.Worksheets[DEVICE_WS].Rows[r].Cells[1].Value = ((DeviceType)device.DeviceType).ToString();
                    DevicePort devicePort = device.Port;
                    // The outlet column is reached through the device's port and that port's
                    // outlet port; a device with no port or no attached outlet leaves columns 2, 7
                    // and 12 empty as needed.
                    OutletPort outletPort = devicePort != null ? devicePort.GetOutletPort() : null;
                    if (outletPort != null)
                        exportFile.Worksheets[DEVICE_WS].Rows[r].Cells[2].Value = locationIDMap[outletPort.GetOutlet().LocationID];
                    if (device.NumOfPorts != null)
                        exportFile.Worksheets[DEVICE_WS].Rows[r].Cells[3].Value = device.NumOfPorts.Value;
                    exportFile.Worksheets[DEVICE_WS].Rows[r].Cells[4].Value = device.Manufacturer;
                    exportFile.Worksheets[DEVICE_WS].Rows[r].Cells[5].Value = device.ModelNumber;
                    exportFile.Worksheets[DEVICE_WS].Rows[r].Cells[6].Value = device.SerialNumber;
                    if (devicePort != null)
                        exportFile.Worksheets[DEVICE_WS].Rows[r].Cells[7].Value = devicePort.MachineName;
                    if (device.CableColor != null)
                        exportFile.Worksheets[DEVICE_WS].Rows[r].Cells[8].Value = device.CableColor.Value;
                    if (device.CableType != null)
                        exportFile.Worksheets[DEVICE_WS].Rows[r].Cells[9].Value = ((CableType)device.CableType).ToString();
                    if (device.CableLength != null)
                        exportFile.Worksheets[DEVICE_WS].Rows[r].Cells[10].Value = device.CableLength.Value;
                    exportFile.Worksheets[DEVICE_WS].Rows[r].Cells[11].Value = device.AssetTag;
                    if (devicePort != null)
                        exportFile.Worksheets[DEVICE_WS].Rows[r].Cells[12].Value = devicePort.IsCompatible;
                    r++;
                }
            

                r = 1;

                //OUTLETS
                var outlets = dbContext.Locations.OfType<Outlet>().ToList();
                // Outlets are also Location rows, so their first column reuses the export ID
                // assigned in the location pass.
                foreach (var outlet in outlets)
                {
                    exportFile.Worksheets[OUTLET_WS].Rows[r].Cells[0].Value = locationIDMap[outlet.LocationID];
                    if (outlet.CableType != null)
                        exportFile.Worksheets[OUTLET_WS].Rows[r].Cells[1].Value = ((CableType)outlet.CableType).ToString();
                    if (outlet.CableColor != null)
                        exportFile.Worksheets[OUTLET_WS].Rows[r].Cells[2].Value = outlet.CableColor.Value;
                    if (outlet.CableLength != null)
                        exportFile.Worksheets[OUTLET_WS].Rows[r].Cells[3].Value = outlet.CableLength.Value;
                    exportFile.Worksheets[OUTLET_WS].Rows[r].Cells[4].Value = outlet.Description;

                    if (outlet.SecurityLevel != null)
                        exportFile.Worksheets[OUTLET_WS].Rows[r].Cells[5].Value = outlet.SecurityLevel.Value;
                    exportFile.Worksheets[OUTLET_WS].Rows[r].Cells[6].Value = outlet.MarkedNum;
                    r++;
                }

                r = 1;

                //RACKS
                var racks = dbContext.Locations.OfType<Rack>().ToList();
                foreach (var rack in racks)
                {
                    // Racks are Location rows as well, so they take their export ID from
                    // locationIDMap rather than getting a new number.
                    exportFile.Worksheets[RACK_WS].Rows[r].Cells[0].Value = locationIDMap[rack.LocationID];
                    exportFile.Worksheets[RACK_WS].Rows[r].Cells[1].Value = rack.NumberOfU;
                    r++;
                }

                r = 1;

                //RACK EQUIPMENT
                var rackEquip = dbContext.RackEquipment.ToList();
                // All rack equipment subclasses share one numbering in equipIDMap, so switches,
                // scanners, panels, servers and passive panels written later find their IDs here.
                foreach (var rackEqup in rackEquip)
                {
                    equipIDMap[rackEqup.EquipID] = ++equipID;
                    exportFile.Worksheets[RACK_EQUIP_WS].Rows[r].Cells[0].Value = equipID;
                    exportFile.Worksheets[RACK_EQUIP_WS].Rows[r].Cells[1].Value = ((EquipmentType)rackEqup.EquipType).ToString();
                    exportFile.Worksheets[RACK_EQUIP_WS].Rows[r].Cells[2].Value = rackEqup.EquipName;
                    // Writes the owning rack's location export ID; this needs the Rack navigation
                    // property to be non-null.
                    exportFile.Worksheets[RACK_EQUIP_WS].Rows[r].Cells[3].Value = locationIDMap[rackEqup.Rack.LocationID];
                    if (rackEqup.Unum != null)
                        exportFile.Worksheets[RACK_EQUIP_WS].Rows[r].Cells[4].Value = rackEqup.Unum.Value;
                    if (rackEqup.Usize != null)
                         exportFile.Worksheets[RACK_EQUIP_WS].Rows[r].Cells[5].Value = rackEqup.Usize.Value;
                    exportFile.Worksheets[RACK_EQUIP_WS].Rows[r].Cells[6].Value = rackEqup.AssetTag;
                    r++;
                }

                r = 1;

                //CLUSTER
                var clusters = dbContext.Clusters.ToList();
                // Clusters are numbered before switches because the switch loop maps each switch's
                // cluster through clusterIdMap.
                foreach (var cluster in clusters)
                {
                    clusterIdMap[cluster.Id] = ++clusterId;
                    exportFile.Worksheets[CLUSTER_WS].Rows[r].Cells[0].Value = clusterId;
                    exportFile.Worksheets[CLUSTER_WS].Rows[r].Cells[1].Value = cluster.Name;
                    r++;
                }

                r = 1;

                //SWITCH
                var switches = dbContext.RackEquipment.OfType<ServerLogic.Models.Switch>().Include("Cluster").ToList();
                foreach (var asw in switches)
                {
                    // Switches are RackEquipment, so their export ID comes from the shared
                    // equipIDMap rather than a new counter.
                    exportFile.Worksheets[SWITCH_WS].Rows[r].Cells[0].Value = equipIDMap[asw.EquipID];
                    exportFile.Worksheets[SWITCH_WS].Rows[r].Cells[1].Value = asw.NumOfPorts;
                    exportFile.Worksheets[SWITCH_WS].Rows[r].Cells[2].Value = asw.Manufacturer;
                    exportFile.Worksheets[SWITCH_WS].Rows[r].Cells[3].Value = asw.ModelNumber;
                    exportFile.Worksheets[SWITCH_WS].Rows[r].Cells[4].Value = asw.SerialNumber;
                    exportFile.Worksheets[SWITCH_WS].Rows[r].Cells[5].Value = asw.NumOfUplinkPorts;
                    if (asw.ManagementPort != null)
                        exportFile.Worksheets[SWITCH_WS].Rows[r].Cells[6].Value =  asw.ManagementPort.Value;
                    if (asw.PoeMode != null)
                        exportFile.Worksheets[SWITCH_WS].Rows[r].Cells[7].Value =  ((PoeMode)(byte)asw.PoeMode.Value).ToString();
                    exportFile.Worksheets[SWITCH_WS].Rows[r].Cells[8].Value =  asw.IsCompatible;
                    if (asw.PortOffset!= null)
                        exportFile.Worksheets[SWITCH_WS].Rows[r].Cells[9].Value = asw.PortOffset;
                    if (asw.IsMaster != null)
                        exportFile.Worksheets[SWITCH_WS].Rows[r].Cells[10].Value = (asw.IsMaster == true) ? true : false;
                    if (asw.MemberNum != null)
                        exportFile.Worksheets[SWITCH_WS].Rows[r].Cells[11].Value = asw.MemberNum;
                    if (asw.SnmpNum != null)
                        exportFile.Worksheets[SWITCH_WS].Rows[r].Cells[12].Value = asw.SnmpNum;
                    if (asw.Cluster != null)
                        exportFile.Worksheets[SWITCH_WS].Rows[r].Cells[13].Value =  clusterIdMap[asw.Cluster.Id];

                    // HwType and ConnectorType are written as raw values here, unlike the Server
                    // sheet, which writes enum names.
                    exportFile.Worksheets[SWITCH_WS].Rows[r].Cells[14].Value =  asw.HwType;
                    exportFile.Worksheets[SWITCH_WS].Rows[r].Cells[15].Value =  asw.ConnectorType;

                    r++;
                }

                r = 1;

                // SWITCH PORT
                var switchPorts = dbContext.Ports.OfType<SwitchPort>().Include("RackEquipment").ToList();
                // Switch ports must be numbered before smart panel ports, which look up
                // switchPortIdMap for their SwitchPortID column.
                foreach (var switchPort in switchPorts)
                {
                    switchPortIdMap[switchPort.PortId] = ++switchPortIdconut;
                    exportFile.Worksheets[SWITCH_PORT_WS].Rows[r].Cells[0].Value =  switchPortIdconut;
                    // GetSwitch returns the owning switch, whose export ID from the rack equipment
                    // pass is written in column 1.
                    exportFile.Worksheets[SWITCH_PORT_WS].Rows[r].Cells[1].Value =  equipIDMap[switchPort.GetSwitch().EquipID];
                    exportFile.Worksheets[SWITCH_PORT_WS].Rows[r].Cells[2].Value = switchPort.PortNum;
                    if (switchPort.PoeType != null)
                        exportFile.Worksheets[SWITCH_PORT_WS].Rows[r].Cells[3].Value =  ((PoeMode)(byte)switchPort.PoeType.Value).ToString();
                    if (switchPort.PoeOption != null)
                        exportFile.Worksheets[SWITCH_PORT_WS].Rows[r].Cells[4].Value = ((PoeOption)(byte)switchPort.PoeOption.Value).ToString();
                    if (switchPort.CableType != null)
                        exportFile.Worksheets[SWITCH_PORT_WS].Rows[r].Cells[5].Value = ((CableType)switchPort.CableType.Value).ToString();
                    if (switchPort.CableColor != null)
                        exportFile.Worksheets[SWITCH_PORT_WS].Rows[r].Cells[6].Value = (switchPort.CableColor.Value);
                    if (switchPort.CableLength != null)
                        exportFile.Worksheets[SWITCH_PORT_WS].Rows[r].Cells[7].Value = switchPort.CableLength.Value;
                
                    if (switchPort.Vlan != null)
                        exportFile.Worksheets[SWITCH_PORT_WS].Rows[r].Cells[8].Value = switchPort.Vlan.Value;
                    
                    exportFile.Worksheets[SWITCH_PORT_WS].Rows[r].Cells[9].Value = switchPort.IsCompatible;
                    exportFile.Worksheets[SWITCH_PORT_WS].Rows[r].Cells[10].Value = switchPort.ConnectorType;

                    r++;
                }

                r = 1;

                //SCANNER LICENSES
                var scanners = dbContext.ScannerLicenses.Include("Scanner").ToList();
                // One row is written per scanner license, not per scanner. A license with no
                // scanner still gets a row, with only its hardware ID and key filled in.
                foreach (var scanner in scanners)
                {
                    if (scanner.Scanner != null)
                    {
                        exportFile.Worksheets[SCANNER_WS].Rows[r].Cells[0].Value = equipIDMap[scanner.Scanner.EquipID];
                        exportFile.Worksheets[SCANNER_WS].Rows[r].Cells[1].Value = scanner.Scanner.NumOfPorts;
                        exportFile.Worksheets[SCANNER_WS].Rows[r].Cells[2].Value = ((ConnectType)(byte)scanner.Scanner.Architecture).ToString();
                    }
                    exportFile.Worksheets[SCANNER_WS].Rows[r].Cells[3].Value = scanner.ScannerHWID;
                    exportFile.Worksheets[SCANNER_WS].Rows[r].Cells[4].Value = scanner.ActivationKey;

                    r++;
                }

                r = 1;

                //SMART PANEL
                var panels = dbContext.RackEquipment.OfType<SmartPanel>().ToList();
                foreach (var panel in panels)
                {
                    // Smart panels take their export ID from the shared equipIDMap.
                    exportFile.Worksheets[PANEL_WS].Rows[r].Cells[0].Value = equipIDMap[panel.EquipID];
                    exportFile.Worksheets[PANEL_WS].Rows[r].Cells[1].Value =  panel.NumOfPorts;
                    exportFile.Worksheets[PANEL_WS].Rows[r].Cells[2].Value =  ((PanelHWType)(byte)panel.HwType).ToString();
                    exportFile.Worksheets[PANEL_WS].Rows[r].Cells[3].Value =  ((ScannerPortType)(byte)panel.PanelType).ToString();
                    // Architecture.Value is read without a null check, so every smart panel is
                    // expected to have an architecture set.
                    exportFile.Worksheets[PANEL_WS].Rows[r].Cells[4].Value =  ((ConnectType)(byte)panel.Architecture.Value).ToString();
                    exportFile.Worksheets[PANEL_WS].Rows[r].Cells[5].Value =  panel.ModelNumber;
                    // When PanelVersion is null, G1Smart is written as the default; this column
                    // sits under the CopperHwType header.
                    exportFile.Worksheets[PANEL_WS].Rows[r].Cells[6].Value = panel.PanelVersion != null ? ((PanelVersion) (byte)panel.PanelVersion.Value).ToString() : PanelVersion.G1Smart.ToString();
                    r++;
                }

                r = 1;

                //SMART PANEL PORT
                var panelPorts = dbContext.Ports.OfType<SmartPanelPort>().Include("RackEquipment").ToList();
                // Smart panel ports are numbered here; passive panel ports later refer to them
                // through panelPortIdMap.
                foreach (var panelPort in panelPorts)
                {
                    panelPortIdMap[panelPort.PortId] = ++panelPortIdCount;
                    exportFile.Worksheets[PANEL_PORTS_WS].Rows[r].Cells[0].Value =  panelPortIdCount;
                    exportFile.Worksheets[PANEL_PORTS_WS].Rows[r].Cells[1].Value =  panelPort.PortNum;
                    exportFile.Worksheets[PANEL_PORTS_WS].Rows[r].Cells[2].Value =  equipIDMap[panelPort.GetSmartPanel().EquipID];
                    // Looks at the port on the back side of the panel port. If it belongs to a
                    // location (such as an outlet), its location export ID is written; otherwise,
                    // if it belongs to equipment, the equipment export ID goes into the same
                    // column.
                    var adjacentPort = panelPort.GetAttachedPort(Port.Side.Back, false);
                    if (adjacentPort != null) 
                    {
                        if (adjacentPort.Location != null)
                            exportFile.Worksheets[PANEL_PORTS_WS].Rows[r].Cells[3].Value = locationIDMap[adjacentPort.Location.LocationID];
                        else if (adjacentPort.RackEquipment != null)
                            exportFile.Worksheets[PANEL_PORTS_WS].Rows[r].Cells[3].Value = equipIDMap[adjacentPort.RackEquipment.EquipID];
                    }
                     
                    // The attached switch port has to be of the SwitchPort type exported above,
                    // otherwise switchPortIdMap has no entry and the lookup throws.
                    var attachedSwitchPort = panelPort.GetAttachedSwitchPort(false);
                    if (attachedSwitchPort != null )
                        exportFile.Worksheets[PANEL_PORTS_WS].Rows[r].Cells[4].Value =  switchPortIdMap[attachedSwitchPort.PortId];

                    // Channel scanning is a CopperPort property; any other port type is written as
                    // false.
                    exportFile.Worksheets[PANEL_PORTS_WS].Rows[r].Cells[5].Value = panelPort is CopperPort ? (panelPort as CopperPort).EnableChannelScan : false;
                    exportFile.Worksheets[PANEL_PORTS_WS].Rows[r].Cells[6].Value = panelPort.ConnectorType;
                    r++;
                }

                r = 1;

                //SERVER
                var servers = dbContext.RackEquipment.OfType<Server>().ToList();
                // Servers take their export ID from the shared equipIDMap, and their type fields
                // are written as enum names.
                foreach (var server in servers)
                {
                    exportFile.Worksheets[SERVER_WS].Rows[r].Cells[0].Value =  equipIDMap[server.EquipID];
                    exportFile.Worksheets[SERVER_WS].Rows[r].Cells[1].Value =  server.NumOfPorts;
                    exportFile.Worksheets[SERVER_WS].Rows[r].Cells[2].Value =  ((PanelHWType)(byte)server.HwType).ToString();
                    exportFile.Worksheets[SERVER_WS].Rows[r].Cells[3].Value =  ((ConnectorType)server.ConnectorType).ToString();
                    exportFile.Worksheets[SERVER_WS].Rows[r].Cells[4].Value =  server.Manufacturer;
                    exportFile.Worksheets[SERVER_WS].Rows[r].Cells[5].Value =  server.ModelNumber;
                    exportFile.Worksheets[SERVER_WS].Rows[r].Cells[6].Value = server.SerialNumber;
                    exportFile.Worksheets[SERVER_WS].Rows[r].Cells[7].Value =  server.IsCompatible;
                    r++;
                }

                r = 1;

                //SERVER PORT
                var serverPorts = dbContext.Ports.OfType<ServerPort>().Include("RackEquipment").ToList();
                // Server ports are numbered before passive panel ports, which look up
                // serverPortIdMap for their front side.
                foreach (var serverPort in serverPorts)
                {
                    serverPortIdMap[serverPort.PortId] = ++serverPortIdCount;
                    exportFile.Worksheets[SERVER_PORTS_WS].Rows[r].Cells[0].Value =  serverPortIdCount;
                    exportFile.Worksheets[SERVER_PORTS_WS].Rows[r].Cells[1].Value =  serverPort.PortNum;
                    exportFile.Worksheets[SERVER_PORTS_WS].Rows[r].Cells[2].Value =  equipIDMap[serverPort.GetServer().EquipID];
                    // HwType is written using the PanelHWType enum names, the same enum used for
                    // the panel and passive panel sheets.
                    exportFile.Worksheets[SERVER_PORTS_WS].Rows[r].Cells[3].Value =  ((PanelHWType)serverPort.HwType).ToString();
                    exportFile.Worksheets[SERVER_PORTS_WS].Rows[r].Cells[4].Value =  ((ServerLogic.ConnectorType)serverPort.ConnectorType).ToString();
                    exportFile.Worksheets[SERVER_PORTS_WS].Rows[r].Cells[5].Value =  serverPort.IsCompatible;
                    if (serverPort.CableColor != null)
                        exportFile.Worksheets[SERVER_PORTS_WS].Rows[r].Cells[6].Value = serverPort.CableColor.Value;
                    if (serverPort.CableType != null)
                        exportFile.Worksheets[SERVER_PORTS_WS].Rows[r].Cells[7].Value = ((CableType)serverPort.CableType.Value).ToString();
                    if (serverPort.CableLength != null)
                        exportFile.Worksheets[SERVER_PORTS_WS].Rows[r].Cells[8].Value = serverPort.CableLength;
                    r++;
                }

                r = 1;

                //PASSIVE PANEL
                var passivePanels = dbContext.RackEquipment.OfType<PassivePanel>().ToList();
                // Passive panels take their export ID from the shared equipIDMap like the other
                // equipment.
                foreach (var passivePanel in passivePanels)
                {
                    exportFile.Worksheets[PASSIVE_PANEL_WS].Rows[r].Cells[0].Value =  equipIDMap[passivePanel.EquipID];
                    exportFile.Worksheets[PASSIVE_PANEL_WS].Rows[r].Cells[1].Value =  passivePanel.NumOfPorts;
                    exportFile.Worksheets[PASSIVE_PANEL_WS].Rows[r].Cells[2].Value =  ((PanelHWType)passivePanel.HwType).ToString();
                    exportFile.Worksheets[PASSIVE_PANEL_WS].Rows[r].Cells[3].Value =  ((ServerLogic.ConnectorType)passivePanel.ConnectorType).ToString();
                    exportFile.Worksheets[PASSIVE_PANEL_WS].Rows[r].Cells[4].Value =  passivePanel.ModelNumber;
                    r++;
                }

                r = 1;

                //PASSIVE PANEL PORT
                var passivePorts = dbContext.Ports.OfType<PassivePort>().Include("RackEquipment").ToList();
                // Passive ports are exported last among the port types because both of their link
                // columns depend on maps filled earlier.
                foreach (var passivePort in passivePorts)
                {
                    passivePanelPortIdMap[passivePort.PortId] = ++passivePanelPortIdCount;
                    exportFile.Worksheets[PASSIVE_PANEL_PORTS_WS].Rows[r].Cells[0].Value = passivePanelPortIdCount;
                    exportFile.Worksheets[PASSIVE_PANEL_PORTS_WS].Rows[r].Cells[1].Value = passivePort.PortNum;
                    exportFile.Worksheets[PASSIVE_PANEL_PORTS_WS].Rows[r].Cells[2].Value = equipIDMap[passivePort.GetPassivePanel().EquipID];
                    // The front side is expected to be a server port and the back side a smart
                    // panel port; a port of any other type attached on either side has no entry in
                    // the matching map and the lookup throws.
                    var attachedSeverPort = passivePort.GetAttachedPort(Port.Side.Front, false);
                    if (attachedSeverPort != null)
                        exportFile.Worksheets[PASSIVE_PANEL_PORTS_WS].Rows[r].Cells[3].Value = serverPortIdMap[attachedSeverPort.PortId];
                    var attachedPanelPort = passivePort.GetAttachedPort(Port.Side.Back, false);
                    if (attachedPanelPort != null)
                        exportFile.Worksheets[PASSIVE_PANEL_PORTS_WS].Rows[r].Cells[4].Value = panelPortIdMap[attachedPanelPort.PortId];

                    r++;
                }

                r = 1;

                //ADDRESS
                var addresses = dbContext.Addresses.Include("Location").ToList();
                // Each address refers to its location through locationIDMap, so Address.Location
                // must be set for every address.
                foreach (var address in addresses)
                {
                    addressIdMap[address.AddressID] = ++addressID;
                    exportFile.Worksheets[ADDSRESS_WS].Rows[r].Cells[0].Value = addressID;
                    exportFile.Worksheets[ADDSRESS_WS].Rows[r].Cells[1].Value =  locationIDMap[address.Location.LocationID];
                    exportFile.Worksheets[ADDSRESS_WS].Rows[r].Cells[2].Value =  address.Country;
                    exportFile.Worksheets[ADDSRESS_WS].Rows[r].Cells[3].Value =  address.State;
                    exportFile.Worksheets[ADDSRESS_WS].Rows[r].Cells[4].Value =  address.City;
                    exportFile.Worksheets[ADDSRESS_WS].Rows[r].Cells[5].Value =  address.Street;
                    exportFile.Worksheets[ADDSRESS_WS].Rows[r].Cells[6].Value =  address.Number;
                    exportFile.Worksheets[ADDSRESS_WS].Rows[r].Cells[7].Value =  address.PoBox;
                    exportFile.Worksheets[ADDSRESS_WS].Rows[r].Cells[8].Value =  address.ZipCode;
                    exportFile.Worksheets[ADDSRESS_WS].Rows[r].Cells[9].Value =  address.MapUrl;
                    r++;
                }

                r = 1;

                // PERMISSIONS GROUP
                var permGroups = dbContext.PermGroup.Include("Permissions").ToList();
                // The nodes sheet needs its own row cursor because one group can add any number of
                // node rows, while r moves by one per group.
                int i = 1;
                foreach (var permGroup in permGroups)
                {
                    // Groups are numbered before users because the user loop maps each user's
                    // group through permGroupIdMap.
                    permGroupIdMap[permGroup.GrpID] = ++permGroupId;
                    exportFile.Worksheets[PERMISSION_GROUPS_WS].Rows[r].Cells[0].Value = permGroupId;
                    exportFile.Worksheets[PERMISSION_GROUPS_WS].Rows[r].Cells[1].Value =  permGroup.Name;
                    exportFile.Worksheets[PERMISSION_GROUPS_WS].Rows[r].Cells[2].Value =  permGroup.Description;
                    r++;
                    foreach (var pg in permGroup.Permissions)
                    {
                        exportFile.Worksheets[PERMISSION_GROUP_NODES_WS].Rows[i].Cells[0].Value =  permGroupId;
                        // TreeID is written unchanged; permission nodes are not renumbered.
                        exportFile.Worksheets[PERMISSION_GROUP_NODES_WS].Rows[i].Cells[1].Value =  pg.TreeID;
                        i++;
                    }
                }

                r = 1;

                //DOMAIN
                var domains = dbContext.Domains.ToList();
                // Domains are numbered before users so that column 13 of the user sheet can be
                // mapped through domainIdMap.
                foreach (var domain in domains)
                {
                    domainIdMap[domain.ID] = ++domainId;
                    exportFile.Worksheets[DOMAIN_WS].Rows[r].Cells[0].Value = domainId;
                    exportFile.Worksheets[DOMAIN_WS].Rows[r].Cells[1].Value = domain.DomainName;
                    r++;
                }

                r = 1;

                //USER
                var users = dbContext.Users.Include("PermGroup").Include("Domains").ToList();
                foreach (var user in users)
                {
                    userIdMap[user.UserID] = ++userID;
                    exportFile.Worksheets[USER_WS].Rows[r].Cells[0].Value = userID;
                    // Every user is expected to have a PermGroup; a null group would throw here.
                    exportFile.Worksheets[USER_WS].Rows[r].Cells[1].Value =  permGroupIdMap[user.PermGroup.GrpID];
                    exportFile.Worksheets[USER_WS].Rows[r].Cells[2].Value =  user.FirstName;
                    exportFile.Worksheets[USER_WS].Rows[r].Cells[3].Value = user.LastName;
                    exportFile.Worksheets[USER_WS].Rows[r].Cells[4].Value =  user.Login;
                    // The Password column takes the value returned by UserManager.GetPassword for
                    // this user ID, using the same context.
                    exportFile.Worksheets[USER_WS].Rows[r].Cells[5].Value =  UserManager.GetPassword(dbContext, user.UserID);
                    exportFile.Worksheets[USER_WS].Rows[r].Cells[6].Value = user.Description;
                    exportFile.Worksheets[USER_WS].Rows[r].Cells[7].Value = user.Email;
                    exportFile.Worksheets[USER_WS].Rows[r].Cells[8].Value = user.Phone;            
                    exportFile.Worksheets[USER_WS].Rows[r].Cells[9].Value =   user.ShowAlarm;         
                    exportFile.Worksheets[USER_WS].Rows[r].Cells[10].Value = user.SendEmail;
                    exportFile.Worksheets[USER_WS].Rows[r].Cells[11].Value = user.SendSMS;
                    // A null Active flag is written as false.
                    exportFile.Worksheets[USER_WS].Rows[r].Cells[12].Value = user.Active !=null ?user.Active.Value : false;
                    // 0 means no domain; it can never clash with a real entry because export IDs
                    // start at 1.
                    exportFile.Worksheets[USER_WS].Rows[r].Cells[13].Value = user.Domain !=null ?domainIdMap[user.Domain.ID] : 0;
                    if (isXlsx)
                    {
                        // A user's picture goes to its own worksheet named after the login, next
                        // to the numbered picture sheets.
                        if (user.Picture != null)
                            AddPicture(exportFile, user.Login, user.Picture);
                    }
                    r++;
                }                
            }
            
            // The workbook is saved after the using block has closed the database context; the
            // format follows isXlsx.
            MemoryStream memoryStream = new MemoryStream();
            if (isXlsx)            
                exportFile.SaveXlsx(memoryStream);
            else
                exportFile.SaveXls(memoryStream);

            return memoryStream.ToArray();
        }
 
        /// <summary>
        /// Adds a worksheet called name and places the image on it at (10,10) at its pixel size.
        /// System.Drawing decodes the bytes only to find the format and the size. It returns false
        /// for formats it does not map; the callers in this class ignore the return value.
        /// </summary>
        private bool AddPicture(ExcelFile exportFile, string name, byte[] picture)
        {
            // The worksheet is added before the format check, so an unknown format leaves an empty
            // sheet behind.
            ExcelWorksheet ws = exportFile.Worksheets.Add(name);
            MemoryStream imageMemoryStream = new MemoryStream();
            imageMemoryStream.Write(picture, 0, picture.Length); 
            // Decoding with validateImageData set to true makes bytes that are not an image throw
            // here instead of failing later inside GemBox.
            System.Drawing.Image picImg = System.Drawing.Image.FromStream(imageMemoryStream, false, true);

            // Write left the stream position at the end, so it is rewound before GemBox reads the
            // image from the same stream.
            imageMemoryStream.Seek(0, SeekOrigin.Begin); 
            ExcelPictureFormat format;
            // RawFormat is compared against each known System.Drawing format in turn to pick the
            // matching GemBox format.
            if (picImg.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg))
                format = ExcelPictureFormat.Jpeg;
            else if (picImg.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Gif))
                format = ExcelPictureFormat.Gif;
            else if (picImg.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Png))
                format = ExcelPictureFormat.Png;
            else if (picImg.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Bmp))
                format = ExcelPictureFormat.Bmp;
            else if (picImg.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Icon))
                format = ExcelPictureFormat.Ico;
            else if (picImg.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Tiff))
                format = ExcelPictureFormat.Tiff;
            else if (picImg.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Wmf))
                format = ExcelPictureFormat.Wmf;
            else if (picImg.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Exif))
                format = ExcelPictureFormat.Exif;
            else if (picImg.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Emf))
                format = ExcelPictureFormat.Emf;
            else if (picImg.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.MemoryBmp))
                format = ExcelPictureFormat.Bmp;
            else
                return false;
             // The rectangle sets position and size in pixels: the top-left corner at (10,10),
             // with the image's own width and height.
             ws.Pictures.Add(imageMemoryStream, new System.Drawing.Rectangle(10, 10, picImg.Width, picImg.Height),format);     
            return true;
        }
        public bool ExcelImport(Stream importStream, bool isXlsx)
        {
           return true;
        }

        /// <summary>
        /// Replaces the database contents with the staged model in the m_ fields and returns false
        /// on any exception after logging it. Background work is stopped before the truncate and
        /// restarted in finally, whether the import succeeded or not. companyID picks the staged
        /// location whose name is copied onto the existing company, and adminUser, when given,
        /// overwrites the existing admin's profile.
        /// </summary>
        private bool SaveToDB(int? companyID, int? mainGroupID, User adminUser)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                try
                {
                    WebEntities dbContext = wrapper.Context;

                    // The work-order thread and both schedulers are stopped so that none of them
                    // touches tables while they are being truncated and refilled.
                    WorkOrdersManager.Instance.StopWOThread();
                    CleanupManager.Instance.StopScheduler();
                    BackupManager.Instance.StopScheduler();

                    // The truncate runs on the configured database name before anything is added,
                    // so any failure after this point leaves the database partly filled.
                    ConfigurationManager.Instance.TruncateDatabase(ConfigurationManager.Instance.DbName);
                    ScannerManager.Instance.ClearDictionary();

                    // A company location must still exist after the truncate; sites and buildings
                    // are attached to it.
                    Location company = dbContext.Locations.FirstOrDefault(l => l.Type == (byte)LocationType.Company);
                    if (company == null) throw new Exception("A company does not exist in the DB");
                    if (companyID != null)
                    {
                        // Only the name is taken from the staged company; the existing company row
                        // keeps its own key.
                        company.Name = m_locations[companyID.Value].Name; 
                    }

                    // Sites are re-parented to the existing company so that their ParentID takes
                    // the company's real key.
                    IEnumerable<Location> sites = m_locations.Values.Where(l => l.Type == (byte)LocationType.Site);
                    foreach(Location site in sites)
                    {
                        site.Parent = company;
                        site.ParentID = company.LocationID;
                    }
                    AddLocations(dbContext, sites);
                    // Each level is saved before the next so that the database has assigned keys
                    // that children can copy into ParentID.
                    dbContext.SaveChanges();

                    IEnumerable<Location> buildings = m_locations.Values.Where(l => l.Type == (byte)LocationType.Building).OrderBy(l => l.SequentialNum);
                    foreach (Location building in buildings)
                    {
                        // Buildings placed directly under the staged company are moved to the
                        // existing one; buildings under a site keep the site, which was saved just
                        // above.
                        if (building.Parent.Type == (byte)LocationType.Company)
                            building.Parent = company;
                    }
                    AddLocations(dbContext, buildings);
                    dbContext.SaveChanges();

                    // Floors and rooms are added in the same way, one level per save, ordered by
                    // SequentialNum.
                    IEnumerable<Location> floors = m_locations.Values.Where(l => l.Type == (byte)LocationType.Floor).OrderBy(l => l.SequentialNum);
                    AddLocations(dbContext, floors);
                    dbContext.SaveChanges();

                    IEnumerable<Location> rooms = m_locations.Values.Where(l => l.Type == (byte)LocationType.Room ||
                        l.Type == (byte)LocationType.NetworkRoom || l.Type == (byte)LocationType.DataCenterRoom).OrderBy(l => l.SequentialNum);
                    AddLocations(dbContext, rooms);
                    dbContext.SaveChanges();

                    if (adminUser != null)
                    {
                        // The admin is found by a case-insensitive login match and is updated in
                        // place rather than replaced.
                        User admin = dbContext.Users.FirstOrDefault(u => u.Login.ToLower() == "admin");
                        if (admin == null) throw new Exception("The admin user does not exist in the DB");

                        admin.FirstName = adminUser.FirstName;
                        admin.LastName = adminUser.LastName;
                        admin.Description = adminUser.Description;
                        admin.Picture = adminUser.Picture;
                        admin.Email = adminUser.Email;
                        admin.Phone = adminUser.Phone;
                        admin.ShowAlarm = adminUser.ShowAlarm;
                        admin.SendEmail = adminUser.SendEmail;
                        admin.SendSMS = adminUser.SendSMS;

                        // Each work order's flags say which user references to point at the admin:
                        // index 0 for the creator and index 1 for the assignee.
                        foreach (KeyValuePair<WorkOrderFF_SmartPatchCord, bool[]> wo in m_workOrders)
                        {
                            if (wo.Value[0]) wo.Key.CreatedUser = admin;
                            if (wo.Value[1]) wo.Key.AssignedUser = admin;
                        }
                    }

                    // Devices, outlets and racks get ParentID from their parent, which was saved
                    // in an earlier level.
                    IEnumerable<Location> nonLocationLocations = m_locations.Values.Where(l => l.Type == (byte)LocationType.Device 
                        || l.Type == (byte)LocationType.Outlet || l.Type == (byte)LocationType.Rack).OrderBy(l => l.SequentialNum);
                    foreach (Location device in nonLocationLocations)
                    {
                        device.ParentID = device.Parent.LocationID;
                    }

                    // Only racks are added to the context explicitly here; ToList takes a snapshot
                    // of the filtered sequence first.
                    foreach (Rack rack in nonLocationLocations.OfType<Rack>().ToList())
                    {
                        dbContext.AddToLocations(rack);
                    }

                    foreach (Picture picture in m_pictures.Values)
                    {
                        // Only pictures with no linked locations are added here.
                        if (picture.Locations == null || picture.Locations.Count == 0)
                            dbContext.AddToPictures(picture);
                    }

                    foreach (ScannerLicense license in m_scannerLicenses)
                    {
                        // Only licenses that are not linked to a scanner are added here.
                        if (license.Scanner == null)
                            dbContext.AddToScannerLicenses(license);
                    }

                    PermGroup adminGroup = null;
                    PermGroup roGroup = null;
                    // The built-in Administrators and ReadOnly groups are reused from the database
                    // and only get the imported description and members; every other group is
                    // added as a new group.
                    foreach (PermGroup group in m_groups.Values)
                    {
                        if (group.Name == "Administrators")
                        {
                            adminGroup = dbContext.PermGroup.FirstOrDefault(g => g.Name == "Administrators");
                            adminGroup.Description = group.Description;
                            // Members are copied to a list first because setting u.PermGroup
                            // changes the group's Members collection through relationship fixup,
                            // which would break an enumeration of that same collection.
                            var members = new List<User>();
                            foreach (User u in group.Members)
                            {
                                members.Add(u);
                            }
                            foreach (User u in members)
                            {
                                u.PermGroup = adminGroup;
                                dbContext.AddToUsers(u);
                            }
                            continue;
                        }
                        if (group.Name == "ReadOnly")
                        {
                            roGroup = dbContext.PermGroup.FirstOrDefault(g => g.Name == "ReadOnly");
                            roGroup.Description = group.Description;
                            var members = new List<User>();
                            foreach (User u in group.Members)
                            {
                                members.Add(u);
                            }
                            foreach (User u in members)
                            {
                                u.PermGroup = roGroup;
                                dbContext.AddToUsers(u);
                            }
                            continue;
                        }
                        // Staged permission tree IDs are resolved to existing Permission rows; IDs
                        // with no matching row are skipped.
                        if (m_permissions.ContainsKey(group.GrpID))
                        {
                            foreach (int treeID in m_permissions[group.GrpID])
                            {
                                Permission p = dbContext.Permissions.Include("PermGroup")
                                    .FirstOrDefault(pr => pr.TreeID == treeID);
                                if (p != null)
                                {
                                    group.Permissions.Add(p);
                                }
                            }
                        }
                        dbContext.AddToPermGroup(group);
                    }
                    dbContext.SaveChanges();
                    // After saving, any other group named Administrators or ReadOnly apart from
                    // the one kept is deleted, leaving one of each.
                    PermGroup emptyGroup = dbContext.PermGroup.FirstOrDefault(g => g.GrpID != adminGroup.GrpID && g.Name == "Administrators");
                    if (emptyGroup != null) dbContext.DeleteObject(emptyGroup);
                    emptyGroup = dbContext.PermGroup.FirstOrDefault(g => g.GrpID != roGroup.GrpID && g.Name == "ReadOnly");
                    if (emptyGroup != null) dbContext.DeleteObject(emptyGroup);
                    dbContext.SaveChanges();

                    // Passwords are set only after the save, when each user has its database
                    // UserID.
                    foreach (var user in m_passwords)
                    {
                        UserManager.SetPassword(dbContext, user.Key.UserID, user.Value);
                    }
                    dbContext.SaveChanges();
                    return true;
                }
                catch (Exception ex)
                {
                    // The exception is logged through LogDebug and the method returns false;
                    // finally still restarts the background work.
                    LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                    return false;
                }
                finally
                {
                    // Runs on success and on failure, restarting work stopped at the start and
                    // reloading scanners from the refilled tables.
                    WorkOrdersManager.Instance.ResumeWOThread();
                    CleanupManager.Instance.StartScheduler(false);
                    BackupManager.Instance.StartScheduler(false);
                    ScannerManager.Instance.LoadScanners();
                }
            }
        }

        /// <summary>
        /// Sets ParentID from each parent's key in one pass, then adds every location in a second
        /// pass. Parents must already be saved: for example, a floor whose building was saved with
        /// key 42 gets ParentID 42.
        /// </summary>
        private void AddLocations(WebEntities context, IEnumerable<Location> locations)
        {
            foreach (Location location in locations)
            {
                location.ParentID = location.Parent.LocationID;
            }

            foreach (Location location in locations)
            {
                context.AddToLocations(location);
            }
        }

        /// <summary>
        /// Checks that child's type may sit under parent's type and that no sibling shares its
        /// SequentialNum, then links the two; it throws with a message naming the location on any
        /// breach. A Company may never have a parent.
        /// </summary>
        private void AddChildToLocation(Location parent, Location child)
        {
            LocationType childType = (LocationType)child.Type;
            switch (childType)
            {
                case LocationType.Company:
                    throw new Exception("Company with location id " + child.LocationID + "cannot have a parent");
                case LocationType.Site:
                    if (parent.Type != (byte)LocationType.Company)
                    {
                        throw new Exception("Site with location id " + child.LocationID + "should have a company as a parent");
                    }
                    break;

                case LocationType.Building:
                    // A building may sit under a site or directly under the company.
                    if ((parent.Type != (byte)LocationType.Company) && (parent.Type != (byte)LocationType.Site))
                    {
                        throw new Exception("Building with location id " + child.LocationID + "should have a site as a parent");
                    }
                    break;
                case LocationType.Floor:
                    if (parent.Type != (byte)LocationType.Building)
                    {
                        throw new Exception("Floor with location id " + child.LocationID + "should have a building as a parent");
                    }
                    break;
                case LocationType.Room:
                case LocationType.NetworkRoom:
                case LocationType.DataCenterRoom:
                    if (parent.Type != (byte)LocationType.Floor)
                    {
                        throw new Exception(child.Type + " with location id " + child.LocationID + "should have a floor as a parent");
                    }
                    break;
                case LocationType.Outlet:
                case LocationType.Device:
                    // Outlets and devices may sit under a floor or any of the three room types.
                    if (parent.Type != (byte)LocationType.Floor && parent.Type != (byte)LocationType.NetworkRoom && 
                        parent.Type != (byte)LocationType.Room && parent.Type != (byte)LocationType.DataCenterRoom)
                    {
                        throw new Exception((LocationType)child.Type + " with location id " + child.LocationID + "should have a floor, a room or a network room as a parent");
                    }
                    break;
                case LocationType.Rack:
                    if (parent.Type != (byte)LocationType.Floor && parent.Type != (byte)LocationType.NetworkRoom && 
                        parent.Type != (byte)LocationType.Room && parent.Type != (byte)LocationType.DataCenterRoom )
                    {
                        throw new Exception((LocationType)child.Type + " with location id " + child.LocationID + "should have a room or a network room as a parent");
                    }
                    break;
                default:
                    // Any type not listed above is rejected.
                    throw new Exception("Location type in " + child.Type + " is not supported.");
            }

            // SequentialNum must be unique among the children of one parent; for example, two
            // floors numbered 2 under the same building throw here.
            foreach (Location sibling in parent.Children)
            {
                if (sibling.SequentialNum == child.SequentialNum)
                {
                    throw new Exception((LocationType)sibling.Type + " " + sibling.LocationID + " and " + (LocationType)child.Type + " " + child.LocationID + " cannot have the same parent and the same sequential ID");
                }
            }
            child.Parent = parent;
            child.ParentID = 1;
            parent.Children.Add(child);            
        }

        /// <summary>
        /// Base64-decodes toDecrypt and decrypts it with TripleDES in ECB mode with PKCS7 padding,
        /// returning the UTF-8 text. A wrong key or damaged input throws a CryptographicException
        /// instead of returning a value.
        /// </summary>
        public static string Decrypt(string toDecrypt, string key, bool useHashing)
        {
            byte[] keyArray;
            byte[] toDecryptArray = Convert.FromBase64String(toDecrypt);

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                // MD5 gives a 16-byte key, which TripleDES accepts as a two-key key.
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            // Without hashing, the UTF-8 bytes of key are used directly, so key must encode to 16
            // or 24 bytes or this setter throws.
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);

            return UTF8Encoding.UTF8.GetString(resultArray);
        }

        /// <summary>
        /// Staged import state read by SaveToDB: locations keyed by int (companyID is looked up
        /// here), pictures keyed by int, licenses, and groups keyed by int.
        /// </summary>
        Dictionary<int, Location> m_locations = new Dictionary<int, Location>();
        Dictionary<int, Picture> m_pictures = new Dictionary<int, Picture>();
        List<ScannerLicense> m_scannerLicenses = new List<ScannerLicense>();
        Dictionary<int, PermGroup> m_groups = new Dictionary<int, PermGroup>();
        /// <summary>
        /// Maps a group's GrpID to the permission TreeIDs that SaveToDB attaches to that group.
        /// </summary>
        Dictionary<int, HashSet<int>> m_permissions = new Dictionary<int, HashSet<int>>();
        /// <summary>
        /// Password text per user, applied with UserManager.SetPassword after users are saved.
        /// </summary>
        Dictionary<User, string> m_passwords = new Dictionary<User, string>();
        /// <summary>
        /// Per work order, two flags that say whether the creator (index 0) and the assignee (index
        /// 1) should be set to the admin.
        /// </summary>
        Dictionary<WorkOrderFF_SmartPatchCord, bool[]> m_workOrders = new Dictionary<WorkOrderFF_SmartPatchCord, bool[]>();
    }
}
