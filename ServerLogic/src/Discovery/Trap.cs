/*
 * Turns an alarm into an SNMP trap: a trap OID chosen by the alarm's category, and a list of
 * varbinds describing the alarm. Every OID is read from brand configuration at construction time,
 * so the trap follows whatever that configuration holds. The varbinds always include server name,
 * date, alarm ID, alarm details, object details and message in that order. A scanner hardware ID
 * is appended when the alarm has a scanner.
 */
using System.Collections.Generic;
using CommonServersLib;
using CommonServersLib.Brands;
using ServerLogic.Models;
using ServerLogic.Security;
using ServerLogic.Utility;
using SnmpProxyAPI;
using SnmpProxyAPI.MessageConstants;

namespace ServerLogic.Discovery
{
    public class Trap
    {
        private string m_oid;
        private List<SnmpVarBind> m_varbinds;

        public string Oid
        {
            get { return m_oid; }
            set { m_oid = value; }
        }

        public List<SnmpVarBind> Varbinds
        {
            get { return m_varbinds; }
            set { m_varbinds = value; }
        }

        public Trap(Alarm alarm)
        {
            // SmartPanel and ScannerPort share the panel trap OID. A category not listed here
            // leaves m_oid null.
            switch ((AlarmsCategory)alarm.CategoryID)
            {
                case AlarmsCategory.Scanner:
                    m_oid = BrandConfManager.Instance.Read("ScannerTrapOID");
                    break;

                case AlarmsCategory.SmartPanel:
                case AlarmsCategory.ScannerPort:
                    m_oid = BrandConfManager.Instance.Read("PanelTrapOID");
                    break;

                case AlarmsCategory.PatchCord:
                    m_oid = BrandConfManager.Instance.Read("PCTrapOID"); 
                    break;

                case AlarmsCategory.WorkOrder:
                    m_oid = BrandConfManager.Instance.Read("WOTrapOID");
                    break;

                case AlarmsCategory.SmartPanelPort:
                    m_oid = BrandConfManager.Instance.Read("PanelPortTrapOID");
                    break;

                case AlarmsCategory.Discovery:
                    m_oid = BrandConfManager.Instance.Read("DiscoveryTrapOID");
                    break;

                case AlarmsCategory.Licensing:
                    m_oid = BrandConfManager.Instance.Read("LicensingTrapOID");
                    break;

                case AlarmsCategory.General:
                    m_oid = BrandConfManager.Instance.Read("GeneralTrapOID");
                    break;

                case AlarmsCategory.ActiveDirectory:
                    m_oid = BrandConfManager.Instance.Read("ActiveDirectoryTrapOID");
                    break;

                case AlarmsCategory.ContactPort:
                    m_oid = BrandConfManager.Instance.Read("ContactPortTrapOID");
                    break;

                case AlarmsCategory.PassivePort:
                    m_oid = BrandConfManager.Instance.Read("PassivePortTrapOID");
                    break;
            }

            // The server name comes from the "ServerName" configuration key, the same key
            // SnmpAgentManager writes when the agent's SysName changes.
            m_varbinds = new List<SnmpVarBind>
                {
                    new SnmpVarBind(BrandConfManager.Instance.Read("ServerNameOID"), SnmpType.OctetString, ConfigWrapper.Instance.Read("ServerName")),
                    new SnmpVarBind(BrandConfManager.Instance.Read("DateOID"), SnmpType.OctetString, alarm.Date),
                    new SnmpVarBind(BrandConfManager.Instance.Read("AlarmIdOID"), SnmpType.Integer, alarm.AlarmID),
                    new SnmpVarBind(BrandConfManager.Instance.Read("AlarmDetailsOID"), SnmpType.OctetString, alarm.GetAlarmTrapDetails()),
                    new SnmpVarBind(BrandConfManager.Instance.Read("ObjectDetailsOID"), SnmpType.OctetString, alarm.GetAlarmObjectTrapDetails()),
                    new SnmpVarBind(BrandConfManager.Instance.Read("MessageOID"), SnmpType.OctetString, alarm.Message),
                };
            // The scanner's license reference is loaded explicitly when it is not already loaded,
            // so ScannerLicense is populated before ScannerHWID is read. The scanner ID is then
            // added as the last varbind.
            if (alarm.Scanner != null)
            {
                if (!alarm.Scanner.ScannerLicenseReference.IsLoaded)
                {
                    alarm.Scanner.ScannerLicenseReference.Load();
                }
                m_varbinds.Add(new SnmpVarBind(BrandConfManager.Instance.Read("ScannerIdOID"), SnmpType.Integer, alarm.Scanner.ScannerLicense.ScannerHWID));
            }
        }
    }
}
