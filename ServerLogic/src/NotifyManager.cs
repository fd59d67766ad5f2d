/*
 * Builds, stores, pages, enriches and deletes alarm records for scanners, scanner ports, panel
 * ports, patch cords, work orders, discovery results, licensing and general server events. Most
 * Raise methods choose a translated message template, a resource key and a comma-joined Parameters
 * string from the state of the objects passed in, then hand the alarm to AddAlarm, which sets
 * status and date, saves it, records an insert with ChangeMonitor and sends a trap. Raise methods
 * that take a WebEntities context work inside the caller's unit of work; the others open and
 * dispose their own WebEntityWrapper. The static query methods page alarms newest first by AlarmID
 * and keep the last filtered list in the ASP.NET session, so GetMoreFilteredAlarms only has data
 * after a GetFilteredAlarms call in the same session. Deletes either go through the entity context
 * with a ChangeMonitor Delete record per alarm, or through stored procedures that write no such
 * records.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using CommonServersLib;
using CommonServersLib.Translations;
using ServerLogic.Models;
using ServerLogic.SiteLicenseService;
using ServerLogic.Utility;
using System.Data.EntityClient;

namespace ServerLogic
{
    public class NotifyManager
    {
        private const int ALARMS_LIMIT = 10000;
        /// <summary>
        /// Configuration key for the page size used by every alarm query below. Its value is read
        /// as text and parsed with int.Parse on each call, so a non-numeric value makes those
        /// queries throw instead of returning a page.
        /// </summary>
        private const string ALARMS_COUNT = "AlarmsCount";
        /// <summary>
        /// Largest number of ids sent to the delete stored procedure in one call.
        /// DeleteAlarms(List&lt;AlarmId&gt;) splits longer lists into rounds of this size.
        /// </summary>
        private const int DELETE_BULK = 5000;
        /// <summary>
        /// Created by the static initializer when the type is first used. Together with the private
        /// constructor this gives one shared instance; the class has no instance fields, so every
        /// Raise call depends only on its arguments and the context it uses.
        /// </summary>
        private static readonly NotifyManager m_Instanse = new NotifyManager();

        /// <summary>
        /// Entry point for the instance Raise methods; the query and delete methods are static and
        /// need no instance.
        /// </summary>
        public static NotifyManager Instance
        {
            get
            {
                return m_Instanse;
            }
        }

        private NotifyManager()
        {
        }

        /// <summary>
        /// Stamps the alarm with the current time, unless a date is already set, and New status,
        /// then stores it and sends a trap.
        /// An alarm whose Message is empty is neither stored nor trapped. A null Message is not
        /// empty, so it still goes ahead.
        /// </summary>
        private void AddAlarm(Alarm alarm, WebEntities context)
        {
            // A Date the caller already set is kept. Otherwise the alarm is stamped with now.
            if (alarm.Date == default(DateTime))
            {
                alarm.Date = DateTime.Now;
            }
            // Status is forced to New on every path, so this method cannot store an alarm in any
            // other state, even if the caller set one.
            alarm.Status = (int)AlarmStatus.New;

            // Only the exact empty string skips storing and trapping. This is a plain comparison,
            // so text made only of spaces is still stored.
            if (alarm.Message != "")
            {
                try
                {
                    // The alarm is inserted and saved before SetChange is called, so the change
                    // record is written for an alarm already in the store; the second SaveChanges
                    // persists that change record.
                    context.AddToAlarms(alarm);
                    context.SaveChanges();
                    ChangeMonitor.Instance.SetChange(context, alarm, ChangeStatus.Insert);
                    context.SaveChanges();
                }
                catch (Exception)
                {
                    // A failure in either save lands here. The exception is not rethrown and
                    // DeleteDuplicateChanges is the only recovery step, so the caller sees the
                    // same outcome whether or not the insert succeeded.
                    ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                }

                // This call sits outside the try block, so the trap is sent even when saving
                // failed.
                TrapsManager.Instance.SendTrap(alarm);
            }
        }

        /// <summary>
        /// Raises the alarm for a scanner port whose link state changed. The port's own panel link,
        /// isConnected and isCopper choose one of eight resource keys, and the alarm goes through
        /// AddAlarm in the caller's context.
        /// </summary>
        public void RaiseScannerPortAlarm(int scannerId, ScannerPort port, bool isCopper, bool isConnected, WebEntities context)
        {
            Alarm alarm = new Alarm();
            // The scanner reference of the port is loaded first so port.Scanner is populated when
            // it is copied onto the alarm.
            WebEntities.LoadReference(port.ScannerReference);
            alarm.Scanner = port.Scanner;
            alarm.ScannerPort = port;
            alarm.CategoryID = (int)AlarmsCategory.ScannerPort;
            ScannerPortType scannerPortType = (ScannerPortType)port.Type;
            // The display name of the enum value is used in both the message and Parameters, not
            // the raw number.
            string portType = Helper.GetEnumValueName(scannerPortType);
            // A port already linked to a panel gets the Designed wording with the panel name. A
            // port without a panel gets the New wording, which can only name the port type and
            // number.
            if (port.BasePanel != null)
            {
                if (isConnected)
                {
                    // Only SmartPanel and ContactPanel panels produce a message. For any other
                    // panel type Message stays null and the alarm is still handed to AddAlarm.
                    if (port.BasePanel is SmartPanel || port.BasePanel is ContactPanel)
                    {
                        if (isCopper)
                        {
                            // The format arguments are port type, panel name, port type again and
                            // port number, so the template can use the type twice. Parameters
                            // keeps only type and panel name; type T on panel SP-1 gives "T,SP-1".
                            alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_DesignedCopperPanelConnected"), portType, port.BasePanel.EquipName, portType, port.PortNum);
                            alarm.ResourceID = "Alarm_DesignedCopperPanelConnected";
                            alarm.Parameters = portType.ToString() + "," + port.BasePanel.EquipName;
                        }
                        else
                        {
                            alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_DesignedFiberPanelConnected"), portType, port.BasePanel.EquipName, portType, port.PortNum);
                            alarm.ResourceID = "Alarm_DesignedFiberPanelConnected";
                            alarm.Parameters = portType.ToString() + "," + port.BasePanel.EquipName;
                        }
                    }
                }
                else
                {
                    if (port.BasePanel is SmartPanel || port.BasePanel is ContactPanel)
                    {
                        if (isCopper)
                        {
                            alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_DesignedCopperPanelDisconnected"), portType, port.BasePanel.EquipName, portType, port.PortNum);
                            alarm.ResourceID = "Alarm_DesignedCopperPanelDisconnected";
                            alarm.Parameters = portType.ToString() + "," + port.BasePanel.EquipName;
                        }
                        else
                        {
                            alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_DesignedFiberPanelDisconnected"), portType, port.BasePanel.EquipName, portType, port.PortNum);
                            alarm.ResourceID = "Alarm_DesignedFiberPanelDisconnected";
                            alarm.Parameters = portType.ToString() + "," + port.BasePanel.EquipName;
                        }
                    }
                }
            }
            else
            {
                if (isConnected)
                {
                    if (isCopper)
                    {
                        // With no panel to name, Parameters is port type and port number; type T
                        // on port 4 gives "T,4".
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_NewCopperPanelConnected"), portType, port.PortNum);
                        alarm.ResourceID = "Alarm_NewCopperPanelConnected";
                        alarm.Parameters = portType.ToString() + "," + port.PortNum;
                    }
                    else
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_NewFiberPanelConnected"), portType, port.PortNum);
                        alarm.ResourceID = "Alarm_NewFiberPanelConnected";
                        alarm.Parameters = portType.ToString() + "," + port.PortNum;
                    }
                }
                else
                {
                    if (isCopper)
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_NewCopperPanelDisconnected"), portType, port.PortNum);
                        alarm.ResourceID = "Alarm_NewCopperPanelDisconnected";
                        alarm.Parameters = portType.ToString() + "," + port.PortNum;
                    }
                    else
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_NewFiberPanelDisconnected"), portType, port.PortNum);
                        alarm.ResourceID = "Alarm_NewFiberPanelDisconnected";
                        alarm.Parameters = portType.ToString() + "," + port.PortNum;
                    }
                }
            }

            // Hands the alarm to AddAlarm, which sets date and status and stores it in the
            // caller's context.
            AddAlarm(alarm, context);
        }

        /// <summary>
        /// Raises an alarm for a passive copper port from the state code the scanner reported for
        /// it, naming the port's smart panel.
        /// </summary>
        public void RaisePortScannerStateAlarm(int scannerId, CopperPort port, WebEntities context)
        {

            Alarm alarm = new Alarm();
            alarm.Port = port;
            // FirstOrDefault leaves Scanner null when no scanner has this EquipID; the alarm is
            // still stored without a scanner link.
            alarm.Scanner = context.RackEquipment.OfType<Scanner>().FirstOrDefault(s => s.EquipID == scannerId);
            alarm.CategoryID = (int)AlarmsCategory.PassivePort;

            // A null port ends the call here and nothing is stored; the alarm built above is
            // discarded.
            if (port == null)
            {
                return;
            }

            // GetSmartPanel must return a panel for this port, since its name is read straight
            // away and used in every message.
            string panelName = port.GetSmartPanel().EquipName;

            // Status codes 0 to 4 each map to their own resource key. Any other value falls to the
            // Undefined key, so an unrecognised code still produces an alarm rather than being
            // dropped.
            switch (port.ScannerStatus)
            {
                case 0:
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_OpenStateSmartPort"), panelName, port.PortNum);
                        alarm.ResourceID = "Alarm_OpenStateSmartPort";
                        break;
                    }
                case 1:
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_OutletStatePort"), panelName, port.PortNum);
                        alarm.ResourceID = "Alarm_OutletStatePort";
                        break;
                    }
                case 2:
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_PartialStatePort"), panelName, port.PortNum);
                        alarm.ResourceID = "Alarm_PartialStatePort";
                        break;
                    }
                case 3:
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_FullStatePort"), panelName, port.PortNum);
                        alarm.ResourceID = "Alarm_FullStatePort";
                        break;
                    }
                case 4:
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_UnstableStatePort"), panelName, port.PortNum);
                        alarm.ResourceID = "Alarm_UnstableStatePort";
                        break;
                    }
                default:
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_UndefinedStatePort"), panelName, port.PortNum);
                        alarm.ResourceID = "Alarm_UndefinedStatePort";
                        break;
                    }
            }
            // Parameters is the same shape for every status; panel A1, port 7 gives "A1,7".
            alarm.Parameters = panelName + "," + port.PortNum;
            AddAlarm(alarm, context);
        }

        /// <summary>
        /// Raises the alarm for a smart patch cord between a PP-side and a CC-side smart panel
        /// port. Whether the cord was designed, whether it is connected, and its hardware type
        /// choose the wording.
        /// </summary>
        public void RaiseSmartPcAlarm(int scannerId, PatchCord patchCord, SmartPanelPort ppPort, SmartPanelPort ccPort, WebEntities context, PanelHWType patchCordType)
        {
            // A null patch cord ends the call and nothing is stored.
            if (patchCord == null)
            {
                return;
            }

            Alarm alarm = new Alarm();
            alarm.Scanner = context.RackEquipment.OfType<Scanner>().FirstOrDefault(s => s.EquipID == scannerId);
            alarm.CategoryID = (int)AlarmsCategory.PatchCord;
            // The alarm is linked to the cord itself; FillPatchCordDetails later reloads the
            // connection through this reference when the alarm is opened.
            alarm.PortConnection = patchCord;

            // The two flags and the hardware type pick one of eight keys: designed or unknown
            // cord, connected or disconnected, copper or any other type, which takes the fiber
            // wording.
            if (patchCord != null && patchCord.IsDesigned)
            {
                if (patchCord != null && patchCord.IsConnected)
                {
                    if (patchCordType == PanelHWType.Copper)
                    {
                        // ppPort and ccPort are read through GetSmartPanel on every branch, so
                        // both must be non-null and belong to a panel. Parameters is PP panel, PP
                        // port, CC panel, CC port; for example "SP-1,3,SP-2,5".
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_DesignedCopperPcConnected"), ppPort.GetSmartPanel().EquipName, ppPort.PortNum, ccPort.GetSmartPanel().EquipName, ccPort.PortNum);
                        alarm.ResourceID = "Alarm_DesignedCopperPcConnected";
                        alarm.Parameters = ppPort.GetSmartPanel().EquipName + "," + ppPort.PortNum.ToString() + "," + ccPort.GetSmartPanel().EquipName + "," + ccPort.PortNum.ToString();
                    }
                    else
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_DesignedFiberPcConnected"), ppPort.GetSmartPanel().EquipName, ppPort.PortNum, ccPort.GetSmartPanel().EquipName, ccPort.PortNum);
                        alarm.ResourceID = "Alarm_DesignedFiberPcConnected";
                        alarm.Parameters = ppPort.GetSmartPanel().EquipName + "," + ppPort.PortNum.ToString() + "," + ccPort.GetSmartPanel().EquipName + "," + ccPort.PortNum.ToString();
                    }
                }
                else
                {
                    if (patchCordType == PanelHWType.Copper)
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_DesignedCopperPcDisconnected"), ppPort.GetSmartPanel().EquipName, ppPort.PortNum, ccPort.GetSmartPanel().EquipName, ccPort.PortNum);
                        alarm.ResourceID = "Alarm_DesignedCopperPcDisconnected";
                        alarm.Parameters = ppPort.GetSmartPanel().EquipName + "," + ppPort.PortNum.ToString() + "," + ccPort.GetSmartPanel().EquipName + "," + ccPort.PortNum.ToString();
                    }
                    else
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_DesignedFiberPcDisconnected"), ppPort.GetSmartPanel().EquipName, ppPort.PortNum, ccPort.GetSmartPanel().EquipName, ccPort.PortNum);
                        alarm.ResourceID = "Alarm_DesignedFiberPcDisconnected";
                        alarm.Parameters = ppPort.GetSmartPanel().EquipName + "," + ppPort.PortNum.ToString() + "," + ccPort.GetSmartPanel().EquipName + "," + ccPort.PortNum.ToString();
                    }
                }
            }
            else
            {
                if (patchCord != null && patchCord.IsConnected)
                {
                    if (patchCordType == PanelHWType.Copper)
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_UnknownCopperPcConnected"), ppPort.GetSmartPanel().EquipName, ppPort.PortNum, ccPort.GetSmartPanel().EquipName, ccPort.PortNum);
                        alarm.ResourceID = "Alarm_UnknownCopperPcConnected";
                        alarm.Parameters = ppPort.GetSmartPanel().EquipName + "," + ppPort.PortNum.ToString() + "," + ccPort.GetSmartPanel().EquipName + "," + ccPort.PortNum.ToString();
                    }
                    else
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_UnknownFiberPcConnected"), ppPort.GetSmartPanel().EquipName, ppPort.PortNum, ccPort.GetSmartPanel().EquipName, ccPort.PortNum);
                        alarm.ResourceID = "Alarm_UnknownFiberPcConnected";
                        alarm.Parameters = ppPort.GetSmartPanel().EquipName + "," + ppPort.PortNum.ToString() + "," + ccPort.GetSmartPanel().EquipName + "," + ccPort.PortNum.ToString();
                    }
                }
                else
                {
                    if (patchCordType == PanelHWType.Copper)
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_UnknownCopperPcDisconnected"), ppPort.GetSmartPanel().EquipName, ppPort.PortNum, ccPort.GetSmartPanel().EquipName, ccPort.PortNum);
                        alarm.ResourceID = "Alarm_UnknownCopperPcDisconnected";
                        alarm.Parameters = ppPort.GetSmartPanel().EquipName + "," + ppPort.PortNum.ToString() + "," + ccPort.GetSmartPanel().EquipName + "," + ccPort.PortNum.ToString();
                    }
                    else
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_UnknownFiberPcDisconnected"), ppPort.GetSmartPanel().EquipName, ppPort.PortNum, ccPort.GetSmartPanel().EquipName, ccPort.PortNum);
                        alarm.ResourceID = "Alarm_UnknownFiberPcDisconnected";
                        alarm.Parameters = ppPort.GetSmartPanel().EquipName + "," + ppPort.PortNum.ToString() + "," + ccPort.GetSmartPanel().EquipName + "," + ccPort.PortNum.ToString();
                    }
                }
            }
            AddAlarm(alarm, context);
        }

        /// <summary>
        /// Raises the alarm for a newly connected non-smart connection between a panel port and
        /// another port. Several conditions end the call silently before any alarm is built, and
        /// the wording depends on hardware type and on what the far end is.
        /// </summary>
        public void RaisePcConnectedAlarm(int? scannerId, PortConnection patchCord, WebEntities context)
        {
            // A null connection ends the call and nothing is stored.
            if (patchCord == null)
            {
                return;
            }

            // PatchCord instances are left out here, as are connections where either port has no
            // rack equipment key, meaning it is not mounted on equipment in the store.
            if (patchCord is PatchCord || patchCord.Port1.RackEquipmentReference.EntityKey == null || patchCord.Port2.RackEquipmentReference.EntityKey == null)
            {
                return;
            }

            // Connections with PublicFiber or Span status never raise a connect alarm.
            if (patchCord.Status == (int)PortConnection.ConnectionStatus.PublicFiber ||
               patchCord.Status == (int)PortConnection.ConnectionStatus.Span)
            {
                return;
            }

            BasePanelPort localPort = null;
            Port remotePort = null;

            // Port1 is the local side when it is a panel port; otherwise Port2 is cast, and if
            // that is not a panel port either the cast gives null and the check below returns.
            if (patchCord.Port1 is BasePanelPort)
            {
                localPort = patchCord.Port1 as BasePanelPort;
                remotePort = patchCord.Port2 as Port;
            }
            else
            {
                localPort = patchCord.Port2 as BasePanelPort;
                remotePort = patchCord.Port1 as Port;
            }

            if (localPort == null || remotePort == null)
            {
                return;
            }

            localPort.LoadParent();
            remotePort.LoadParent();
            // The alarm is held back when either side is a scanned port on a panel that has a
            // scanner port and that side reports IsConnected false, so a connection the scanner
            // has not confirmed raises nothing yet.
            if ((localPort is IScannedPort &&
                 (localPort).GetPanel().ScannerPortReference.EntityKey != null &&
                 (localPort as IScannedPort).IsConnected == false) ||
                (remotePort is IScannedPort &&
                 (remotePort as BasePanelPort).GetPanel().ScannerPortReference.EntityKey != null &&
                 (remotePort as IScannedPort).IsConnected == false))
            {
                return;
            }

            var alarm = new Alarm();
            // Date is set here, so AddAlarm keeps this time instead of stamping its own.
            alarm.Date = DateTime.Now;
            if (scannerId != null)
            {
                alarm.Scanner = context.RackEquipment.OfType<Scanner>().FirstOrDefault(s => s.EquipID == scannerId);
            }
            else
            {
                // Without an id the scanner is found through the local port first; the remote port
                // is tried only when that fails and the remote is a panel port. If neither finds
                // one, the alarm has no scanner.
                Scanner scanner = null;
                if (!localPort.GetOrTestAttachedScanner(ref scanner, true) && remotePort is BasePanelPort)
                {
                    (remotePort as BasePanelPort).GetOrTestAttachedScanner(ref scanner, true);
                }
                if (scanner != null)
                {
                    alarm.Scanner = scanner;
                }
            }
            alarm.CategoryID = (int)AlarmsCategory.PatchCord;
            // The connection is linked so FillPatchCordDetails can reload it directly from this
            // reference.
            alarm.PortConnection = patchCord;

            // The copper hardware type picks the copper keys; any other HwType uses the fiber
            // keys.
            if (localPort.HwType == (int)PanelHWType.Copper)
            {
                // Panel-to-panel connections list the PP-type side first: if the local panel's
                // PanelType is PP the local port leads, otherwise the remote one does. For a local
                // port 5 on CC-2, not a PP panel, and a remote port 9 on PP-1, Parameters is
                // "PP-1,9,CC-2,5".
                if (remotePort is BasePanelPort)
                {
                    if (localPort.GetPanel().PanelType == (int)ScannerPortType.PP)
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_CopperPcConnected"), localPort.RackEquipment.EquipName, localPort.PortNum, remotePort.RackEquipment.EquipName, remotePort.PortNum);
                        alarm.ResourceID = "Alarm_CopperPcConnected";
                        alarm.Parameters = localPort.RackEquipment.EquipName + "," + localPort.PortNum.ToString() + "," + remotePort.RackEquipment.EquipName + "," + remotePort.PortNum.ToString();
                    }
                    else
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_CopperPcConnected"), remotePort.RackEquipment.EquipName, remotePort.PortNum, localPort.RackEquipment.EquipName, localPort.PortNum);
                        alarm.ResourceID = "Alarm_CopperPcConnected";
                        alarm.Parameters = remotePort.RackEquipment.EquipName + "," + remotePort.PortNum.ToString() + "," + localPort.RackEquipment.EquipName + "," + localPort.PortNum.ToString();
                    }
                }
                else
                {
                    // A far end that is not a panel port gets the Ic wording, always with the
                    // local side first.
                    alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_CopperIcPcConnected"), localPort.RackEquipment.EquipName, localPort.PortNum, remotePort.RackEquipment.EquipName, remotePort.PortNum);
                    alarm.ResourceID = "Alarm_CopperIcPcConnected";
                    alarm.Parameters = localPort.RackEquipment.EquipName + "," + localPort.PortNum.ToString() + "," + remotePort.RackEquipment.EquipName + "," + remotePort.PortNum.ToString();
                }
            }
            else  //FIBER
            {
                if (remotePort is BasePanelPort)
                {
                    if (localPort.GetPanel().PanelType == (int)ScannerPortType.PP)
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_FiberPcConnected"), localPort.RackEquipment.EquipName, localPort.PortNum, remotePort.RackEquipment.EquipName, remotePort.PortNum);
                        alarm.ResourceID = "Alarm_FiberPcConnected";
                        alarm.Parameters = localPort.RackEquipment.EquipName + "," + localPort.PortNum.ToString() + "," + remotePort.RackEquipment.EquipName + "," + remotePort.PortNum.ToString();
                    }
                    else
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_FiberPcConnected"), remotePort.RackEquipment.EquipName, remotePort.PortNum, localPort.RackEquipment.EquipName, localPort.PortNum);
                        alarm.ResourceID = "Alarm_FiberPcConnected";
                        alarm.Parameters = remotePort.RackEquipment.EquipName + "," + remotePort.PortNum.ToString() + "," + localPort.RackEquipment.EquipName + "," + localPort.PortNum.ToString();
                    }
                }
                else
                {
                    alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_FiberIcPcConnected"), localPort.RackEquipment.EquipName, localPort.PortNum, remotePort.RackEquipment.EquipName, remotePort.PortNum);
                    alarm.ResourceID = "Alarm_FiberIcPcConnected";
                    alarm.Parameters = localPort.RackEquipment.EquipName + "," + localPort.PortNum.ToString() + "," + remotePort.RackEquipment.EquipName + "," + remotePort.PortNum.ToString();
                }
            }

            AddAlarm(alarm, context);
        }

        /// <summary>
        /// Raises the alarm for a non-smart connection that was removed. It takes either the
        /// connection or its two ports, reads the scanned state of each side, and decides from
        /// those readings and isWo whether the disconnect deserves an alarm.
        /// </summary>
        public void RaisePcDisconnectedAlarm(int? scannerId, PortConnection patchCord, Port port1, Port port2, bool isWo, WebEntities context)
        {
            // When a connection is given, its ports replace port1 and port2; the separate port
            // arguments are only used when patchCord is null.
            if (patchCord != null)
            {
                port1 = patchCord.Port1;
                port2 = patchCord.Port2;
            }
            
            // Either end on a SmartPanelPort ends the call; this method raises nothing for smart
            // panel ports.
            if ((port1 is SmartPanelPort) || (port2 is SmartPanelPort))
            {
                return;
            }
            if (port1 == null || port2 == null)
            {
                return;
            }

            BasePanelPort localPort = null;
            Port remotePort = null;

            // Same local and remote choice as the connect case, except the remote side here is any
            // Port, not only one cast from the connection.
            if (port1 is BasePanelPort)
            {
                localPort = port1 as BasePanelPort;
                remotePort = port2;
            }
            else
            {
                localPort = port2 as BasePanelPort;
                remotePort = port1;
            }

            if(localPort == null || remotePort == null)
            {
                return;
            }

            // Each side gets a three-state reading: null when the port is not scanned or its panel
            // has no scanner port, otherwise the port's own IsConnected. The remote side must also
            // be a BasePanelPort to be read.
            bool? localPortConnected = (localPort is IScannedPort && localPort.GetPanel().ScannerPortReference.EntityKey != null) ?
                (localPort as IScannedPort).IsConnected : null;

            bool? remotePortConnected = (remotePort is IScannedPort && remotePort is BasePanelPort && (remotePort as BasePanelPort).GetPanel().ScannerPortReference.EntityKey != null) ?
                (remotePort as IScannedPort).IsConnected : null;

            // With a connection, the same exclusions as the connect case apply: PatchCord
            // instances, ports without rack equipment keys, and PublicFiber or Span status.
            if (patchCord != null)
            {
                if (patchCord is PatchCord)
                {
                    return;
                }
                if (port1.RackEquipmentReference.EntityKey == null || port2.RackEquipmentReference.EntityKey == null)
                {
                    return;
                }

                if (patchCord.Status == (int)PortConnection.ConnectionStatus.PublicFiber ||
                   patchCord.Status == (int)PortConnection.ConnectionStatus.Span)
                {
                    return;
                }
                // The alarm is raised only when exactly one side reports false and the other is
                // true or unknown. Local false with remote null goes ahead; both false, or neither
                // false, returns without an alarm.
                if ((localPortConnected == false && remotePortConnected != false) ||
                    (remotePortConnected == false && localPortConnected != false))
                {
                }
                else
                {
                    return;
                }
            }
            else
            {
                // Without a connection and unless isWo is set, the call returns when one side
                // reports false and the other has any reading. Local false with remote true
                // returns; local false with remote null, both null, or both true goes on; isWo
                // true always goes on.
                if (!isWo && (localPortConnected == false && remotePortConnected.HasValue ||
                              remotePortConnected == false && localPortConnected.HasValue))
                {
                    return;
                }
            }

            Alarm alarm = new Alarm();
            // Scanner lookup follows the same order as in RaisePcConnectedAlarm: the given id,
            // then the local port, then a remote panel port.
            if (scannerId != null)
            {
                alarm.Scanner = context.RackEquipment.OfType<Scanner>().FirstOrDefault(s => s.EquipID == scannerId);
            }
            else
            {
                Scanner scanner = null;
                if (!localPort.GetOrTestAttachedScanner(ref scanner, true) && remotePort is BasePanelPort)
                {
                    (remotePort as BasePanelPort).GetOrTestAttachedScanner(ref scanner, true);
                }
                if (scanner != null)
                {
                    alarm.Scanner = scanner;
                }
            }
            alarm.CategoryID = (int)AlarmsCategory.PatchCord;
            // The alarm is linked to the local port, not the connection, and no Date is set, so
            // AddAlarm stamps the current time. FillPatchCordDetails later finds the patch cord
            // from this port.
            alarm.Port = localPort;

            // Wording and ordering follow the connect case: copper or fiber by local HwType,
            // PP-type side first between panels, Ic wording when the far end is not a panel port.
            if (localPort.HwType == (int)PanelHWType.Copper)
            {
                if (remotePort is BasePanelPort)
                {
                    if (localPort.GetPanel().PanelType == (int)ScannerPortType.PP)
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_CopperPcDisconnected"), localPort.RackEquipment.EquipName, localPort.PortNum, remotePort.RackEquipment.EquipName, remotePort.PortNum);
                        alarm.ResourceID = "Alarm_CopperPcDisconnected";
                        alarm.Parameters = localPort.RackEquipment.EquipName + "," + localPort.PortNum.ToString() + "," + remotePort.RackEquipment.EquipName + "," + remotePort.PortNum.ToString();
                    }
                    else
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_CopperPcDisconnected"), remotePort.RackEquipment.EquipName, remotePort.PortNum, localPort.RackEquipment.EquipName, localPort.PortNum);
                        alarm.ResourceID = "Alarm_CopperPcDisconnected";
                        alarm.Parameters = remotePort.RackEquipment.EquipName + "," + remotePort.PortNum.ToString() + "," + localPort.RackEquipment.EquipName + "," + localPort.PortNum.ToString();
                    }
                }
                else
                {
                    alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_CopperIcPcDisconnected"), localPort.RackEquipment.EquipName, localPort.PortNum, remotePort.RackEquipment.EquipName, remotePort.PortNum);
                    alarm.ResourceID = "Alarm_CopperIcPcDisconnected";
                    alarm.Parameters = localPort.RackEquipment.EquipName + "," + localPort.PortNum.ToString() + "," + remotePort.RackEquipment.EquipName + "," + remotePort.PortNum.ToString();
                }
            }
            else  //FIBER
            {
                if (remotePort is BasePanelPort)
                {
                    if (localPort.GetPanel().PanelType == (int)ScannerPortType.PP)
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_FiberPcDisconnected"), localPort.RackEquipment.EquipName, localPort.PortNum, remotePort.RackEquipment.EquipName, remotePort.PortNum);
                        alarm.ResourceID = "Alarm_FiberPcDisconnected";
                        alarm.Parameters = localPort.RackEquipment.EquipName + "," + localPort.PortNum.ToString() + "," + remotePort.RackEquipment.EquipName + "," + remotePort.PortNum.ToString();
                    }
                    else
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_FiberPcDisconnected"), remotePort.RackEquipment.EquipName, remotePort.PortNum, localPort.RackEquipment.EquipName, localPort.PortNum);
                        alarm.ResourceID = "Alarm_FiberPcDisconnected";
                        alarm.Parameters = remotePort.RackEquipment.EquipName + "," + remotePort.PortNum.ToString() + "," + localPort.RackEquipment.EquipName + "," + localPort.PortNum.ToString();
                    }
                }
                else
                {
                    alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_FiberIcPcDisconnected"), localPort.RackEquipment.EquipName, localPort.PortNum, remotePort.RackEquipment.EquipName, remotePort.PortNum);
                    alarm.ResourceID = "Alarm_FiberIcPcDisconnected";
                    alarm.Parameters = localPort.RackEquipment.EquipName + "," + localPort.PortNum.ToString() + "," + remotePort.RackEquipment.EquipName + "," + remotePort.PortNum.ToString();
                }
            }

            AddAlarm(alarm, context);
        }

        /// <summary>
        /// Raises the alarm for a work order that is past due or closed, choosing wording from the
        /// order's concrete type, its status and whether it connects or disconnects.
        /// </summary>
        public void RaiseWoAlarm(int? scannerId, WorkOrder workOrder, WebEntities context)
        {
            Alarm alarm = new Alarm();
            // Date is set here, so AddAlarm keeps it.
            alarm.Date = DateTime.Now;
            alarm.WorkOrder = workOrder;
            // Without an id the alarm has no scanner; work orders are not searched for one.
            if (scannerId != null)
            {
                alarm.Scanner = context.RackEquipment.OfType<Scanner>().FirstOrDefault(s => s.EquipID == scannerId);
            }
            alarm.CategoryID = (int)AlarmsCategory.WorkOrder;

            // The type checks below are separate ifs, not else-ifs, so an order matching more than
            // one type ends with the wording of the last match.
            if (workOrder is WorkOrderFF_SmartPatchCord)
            {
                // Both ports' RackEquipment references are loaded before the panel names are read
                // below.
                SmartPanelPort ppPort = (workOrder as WorkOrderFF_SmartPatchCord).GetPPPort();
                WebEntities.LoadReference(ppPort.RackEquipmentReference);
                SmartPanelPort ccPort = (workOrder as WorkOrderFF_SmartPatchCord).GetCCPort();
                WebEntities.LoadReference(ccPort.RackEquipmentReference);

                // Only PastDue and Done produce a message; any other status leaves Message null
                // for this order type.
                switch (workOrder.Status)
                {
                    case (int)WoStatus.PastDue:
                        {
                            // IsConnect is compared with true, so any other value takes the
                            // disconnect wording.
                            if (workOrder.IsConnect == true)
                            {
                                alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoPcConnectPastDue"), workOrder.WoID, ppPort.GetSmartPanel().EquipName, ppPort.PortNum, ccPort.GetSmartPanel().EquipName, ccPort.PortNum);
                                alarm.ResourceID = "Alarm_WoPcConnectPastDue";
                                // Parameters starts with the work order id; order 12 from SP-1
                                // port 3 to SP-2 port 5 gives "12,SP-1,3,SP-2,5".
                                alarm.Parameters = workOrder.WoID.ToString() + "," + ppPort.GetSmartPanel().EquipName + "," + ppPort.PortNum.ToString() + "," + ccPort.GetSmartPanel().EquipName + "," + ccPort.PortNum.ToString();
                            }
                            else
                            {
                                alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoPcDisconnectPastDue"), workOrder.WoID, ppPort.GetSmartPanel().EquipName, ppPort.PortNum, ccPort.GetSmartPanel().EquipName, ccPort.PortNum);
                                alarm.ResourceID = "Alarm_WoPcDisconnectPastDue";
                                alarm.Parameters = workOrder.WoID.ToString() + "," + ppPort.GetSmartPanel().EquipName + "," + ppPort.PortNum.ToString() + "," + ccPort.GetSmartPanel().EquipName + "," + ccPort.PortNum.ToString();
                            }
                        }
                        break;

                    case (int)WoStatus.Done:
                        {
                            if (workOrder.IsConnect == true)
                            {
                                alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoPcConnectedClosed"), workOrder.WoID, ppPort.GetSmartPanel().EquipName, ppPort.PortNum, ccPort.GetSmartPanel().EquipName, ccPort.PortNum);
                                alarm.ResourceID = "Alarm_WoPcConnectedClosed";
                                alarm.Parameters = workOrder.WoID.ToString() + "," + ppPort.GetSmartPanel().EquipName + "," + ppPort.PortNum.ToString() + "," + ccPort.GetSmartPanel().EquipName + "," + ccPort.PortNum.ToString();
                            }
                            else
                            {
                                alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoPcDisconnectedClosed"), workOrder.WoID, ppPort.GetSmartPanel().EquipName, ppPort.PortNum, ccPort.GetSmartPanel().EquipName, ccPort.PortNum);
                                alarm.ResourceID = "Alarm_WoPcDisconnectedClosed";
                                alarm.Parameters = workOrder.WoID.ToString() + "," + ppPort.GetSmartPanel().EquipName + "," + ppPort.PortNum.ToString() + "," + ccPort.GetSmartPanel().EquipName + "," + ccPort.PortNum.ToString();
                            }
                        }
                        break;

                }
            }

            // Scanner port orders get a message whatever their status. The port type is written
            // with ToString here, not with GetEnumValueName as elsewhere.
            if (workOrder is ScannerPortPanelWorkOrder)
            {
                if (workOrder.IsConnect == true)
                {
                    alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoScannerPortConnectClosed"), workOrder.WoID, (workOrder as ScannerPortPanelWorkOrder).ScannerPort.PortNum, ((ScannerPortType)(workOrder as ScannerPortPanelWorkOrder).ScannerPort.Type).ToString(), (workOrder as ScannerPortPanelWorkOrder).ScannerPort.BasePanel.EquipName);
                    alarm.ResourceID = "Alarm_WoScannerPortConnectClosed";
                    alarm.Parameters = workOrder.WoID.ToString() + "," + (workOrder as ScannerPortPanelWorkOrder).ScannerPort.PortNum.ToString() + "," + ((ScannerPortType)(workOrder as ScannerPortPanelWorkOrder).ScannerPort.Type).ToString() + "," + (workOrder as ScannerPortPanelWorkOrder).ScannerPort.BasePanel.EquipName;
                }
                else
                {
                    alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoScannerPortDisconnectClosed"), workOrder.WoID, (workOrder as ScannerPortPanelWorkOrder).ScannerPort.PortNum, ((ScannerPortType)(workOrder as ScannerPortPanelWorkOrder).ScannerPort.Type).ToString(), (workOrder as ScannerPortPanelWorkOrder).ScannerPort.BasePanel.EquipName);
                    alarm.ResourceID = "Alarm_WoScannerPortDisconnectClosed";
                    alarm.Parameters = workOrder.WoID.ToString() + "," + (workOrder as ScannerPortPanelWorkOrder).ScannerPort.PortNum.ToString() + "," + ((ScannerPortType)(workOrder as ScannerPortPanelWorkOrder).ScannerPort.Type).ToString() + "," + (workOrder as ScannerPortPanelWorkOrder).ScannerPort.BasePanel.EquipName;
                }
            }
            if (workOrder is WorkOrderFB_EndDevicePanel)
            {
                BasePanelPort panelPort = (workOrder as WorkOrderFB_EndDevicePanel).GetPanelPort();
                WebEntities.LoadReference(panelPort.RackEquipmentReference);
                RackEndDevicePort deviceHW = (workOrder as WorkOrderFB_EndDevicePanel).GetEndDevicePort();
                WebEntities.LoadReference(deviceHW.RackEquipmentReference);
                // panelName here is the display name of the panel's type, not the panel's own
                // name; the panel itself is named by its RackEquipment in the message.
                string panelName = Helper.GetEnumValueName((ScannerPortType)panelPort.GetPanel().PanelType);
                switch (workOrder.Status)
                {
                    case (int)WoStatus.PastDue:
                        {
                            if (workOrder.IsConnect == true)
                            {
                                alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoSmartPanelEndDeviceConnectPastDue"), workOrder.WoID, panelName, panelPort.RackEquipment.EquipName, panelPort.PortNum, deviceHW.RackEquipment.EquipName, deviceHW.PortNum);
                                alarm.ResourceID = "Alarm_WoSmartPanelEndDeviceConnectPastDue";
                                // Parameters has six fields: order id, panel type name, panel
                                // name, panel port, device name and device port.
                                alarm.Parameters = workOrder.WoID.ToString() + "," + panelName + "," + panelPort.RackEquipment.EquipName + "," + panelPort.PortNum.ToString() + "," + deviceHW.RackEquipment.EquipName + "," + deviceHW.PortNum.ToString();
                            }
                            else
                            {
                                alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoSmartPanelEndDeviceDisconnectPastDue"), workOrder.WoID, panelName, panelPort.RackEquipment.EquipName, panelPort.PortNum, deviceHW.RackEquipment.EquipName, deviceHW.PortNum);
                                alarm.ResourceID = "Alarm_WoSmartPanelEndDeviceDisconnectPastDue";
                                alarm.Parameters = workOrder.WoID.ToString() + "," + panelName + "," + panelPort.RackEquipment.EquipName + "," + panelPort.PortNum.ToString() + "," + deviceHW.RackEquipment.EquipName + "," + deviceHW.PortNum.ToString();
                            }
                        }
                        break;

                    case (int)WoStatus.Done:
                        {
                            if (workOrder.IsConnect == true)
                            {
                                alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoSmartPanelEndDeviceConnectClosed"), workOrder.WoID, panelName, panelPort.RackEquipment.EquipName, panelPort.PortNum, deviceHW.RackEquipment.EquipName, deviceHW.PortNum);
                                alarm.ResourceID = "Alarm_WoSmartPanelEndDeviceConnectClosed";
                                alarm.Parameters = workOrder.WoID.ToString() + "," + panelName + "," + panelPort.RackEquipment.EquipName + "," + panelPort.PortNum.ToString() + "," + deviceHW.RackEquipment.EquipName + "," + deviceHW.PortNum.ToString();
                            }
                            else
                            {
                                alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoSmartPanelEndDeviceDisconnectClosed"), workOrder.WoID, panelName, panelPort.RackEquipment.EquipName, panelPort.PortNum, deviceHW.RackEquipment.EquipName, deviceHW.PortNum);
                                alarm.ResourceID = "Alarm_WoSmartPanelEndDeviceDisconnectClosed";
                                alarm.Parameters = workOrder.WoID.ToString() + "," + panelName + "," + panelPort.RackEquipment.EquipName + "," + panelPort.PortNum.ToString() + "," + deviceHW.RackEquipment.EquipName + "," + deviceHW.PortNum.ToString();
                            }
                        }
                        break;
                }
            }

            if (workOrder is WorkOrderFF_OutletDevice)
            {
                OutletPort outlet = (workOrder as WorkOrderFF_OutletDevice).GetOutletPort();
                // Outlet and device ports are named by their locations, so both location
                // references are loaded first. Status is not checked for this order type.
                outlet.LocationReference.Load();
                DevicePort deviceHW = (workOrder as WorkOrderFF_OutletDevice).GetDevicePort();
                deviceHW.LocationReference.Load();

                if (workOrder.IsConnect == true)
                {
                    alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoDeviceConnectClosed"), workOrder.WoID, outlet.Location.Name, deviceHW.Location.Name);
                    alarm.ResourceID = "Alarm_WoDeviceConnectClosed";
                    alarm.Parameters = workOrder.WoID.ToString() + "," + outlet.Location.Name + "," + deviceHW.Location.Name;
                }
                else
                {
                    alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoDeviceDisconnectClosed"), workOrder.WoID, outlet.Location.Name, deviceHW.Location.Name);
                    alarm.ResourceID = "Alarm_WoDeviceDisconnectClosed";
                    alarm.Parameters = workOrder.WoID.ToString() + "," + outlet.Location.Name + "," + deviceHW.Location.Name;
                }
            }

            // Panel-to-end-device orders differ from the branch above only in leaving out the
            // panel type name, giving five fields in Parameters.
            if (workOrder is WorkOrderFF_EndDevicePanel)
            {
                BasePanelPort panelPort = (workOrder as WorkOrderFF_EndDevicePanel).GetPanelPort();
                WebEntities.LoadReference(panelPort.RackEquipmentReference);
                RackEndDevicePort deviceHW = (workOrder as WorkOrderFF_EndDevicePanel).GetEndDevicePort();
                WebEntities.LoadReference(deviceHW.RackEquipmentReference);

                switch (workOrder.Status)
                {
                    case (int)WoStatus.PastDue:
                        {
                            if (workOrder.IsConnect == true)
                            {
                                alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoPanelEndDeviceConnectPastDue"), workOrder.WoID, panelPort.RackEquipment.EquipName, panelPort.PortNum, deviceHW.RackEquipment.EquipName, deviceHW.PortNum);
                                alarm.ResourceID = "Alarm_WoPanelEndDeviceConnectPastDue";
                                alarm.Parameters = workOrder.WoID.ToString() + "," + panelPort.RackEquipment.EquipName + "," + panelPort.PortNum.ToString() + "," + deviceHW.RackEquipment.EquipName + "," + deviceHW.PortNum.ToString();
                            }
                            else
                            {
                                alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoPanelEndDeviceDisconnectPastDue"), workOrder.WoID, panelPort.RackEquipment.EquipName, panelPort.PortNum, deviceHW.RackEquipment.EquipName, deviceHW.PortNum);
                                alarm.ResourceID = "Alarm_WoPanelEndDeviceDisconnectPastDue";
                                alarm.Parameters = workOrder.WoID.ToString() + "," + panelPort.RackEquipment.EquipName + "," + panelPort.PortNum.ToString() + "," + deviceHW.RackEquipment.EquipName + "," + deviceHW.PortNum.ToString();
                            }
                        }
                        break;

                    case (int)WoStatus.Done:
                        {
                            if (workOrder.IsConnect == true)
                            {
                                alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoPanelEndDeviceConnectClosed"), workOrder.WoID, panelPort.RackEquipment.EquipName, panelPort.PortNum, deviceHW.RackEquipment.EquipName, deviceHW.PortNum);
                                alarm.ResourceID = "Alarm_WoPanelEndDeviceConnectClosed";
                                alarm.Parameters = workOrder.WoID.ToString() + "," + panelPort.RackEquipment.EquipName + "," + panelPort.PortNum.ToString() + "," + deviceHW.RackEquipment.EquipName + "," + deviceHW.PortNum.ToString();
                            }
                            else
                            {
                                alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoPanelEndDeviceDisconnectClosed"), workOrder.WoID, panelPort.RackEquipment.EquipName, panelPort.PortNum, deviceHW.RackEquipment.EquipName, deviceHW.PortNum);
                                alarm.ResourceID = "Alarm_WoPanelEndDeviceDisconnectClosed";
                                alarm.Parameters = workOrder.WoID.ToString() + "," + panelPort.RackEquipment.EquipName + "," + panelPort.PortNum.ToString() + "," + deviceHW.RackEquipment.EquipName + "," + deviceHW.PortNum.ToString();
                            }
                        }
                        break;
                }
            }

            // Panel-to-panel orders reuse the patch cord resource keys but name each panel from
            // RackEquipment instead of GetSmartPanel, so they also cover panels that are not
            // smart.
            if (workOrder is WorkOrderFF_PanelPanel)
            {
                BasePanelPort ppPort = (workOrder as WorkOrderFF_PanelPanel).GetPPPort();
                WebEntities.LoadReference(ppPort.RackEquipmentReference);
                BasePanelPort ccPort = (workOrder as WorkOrderFF_PanelPanel).GetCCPort();
                WebEntities.LoadReference(ccPort.RackEquipmentReference);

                switch (workOrder.Status)
                {
                    case (int)WoStatus.PastDue:
                        {
                            if (workOrder.IsConnect == true)
                            {
                                alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoPcConnectPastDue"), workOrder.WoID, ppPort.RackEquipment.EquipName, ppPort.PortNum, ccPort.RackEquipment.EquipName, ccPort.PortNum);
                                alarm.ResourceID = "Alarm_WoPcConnectPastDue";
                                alarm.Parameters = workOrder.WoID.ToString() + "," + ppPort.RackEquipment.EquipName + "," + ppPort.PortNum.ToString() + "," + ccPort.RackEquipment.EquipName + "," + ccPort.PortNum.ToString();
                            }
                            else
                            {
                                alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoPcDisconnectPastDue"), workOrder.WoID, ppPort.RackEquipment.EquipName, ppPort.PortNum, ccPort.RackEquipment.EquipName, ccPort.PortNum);
                                alarm.ResourceID = "Alarm_WoPcDisconnectPastDue";
                                alarm.Parameters = workOrder.WoID.ToString() + "," + ppPort.RackEquipment.EquipName + "," + ppPort.PortNum.ToString() + "," + ccPort.RackEquipment.EquipName + "," + ccPort.PortNum.ToString();
                            }
                        }
                        break;

                    case (int)WoStatus.Done:
                        {
                            if (workOrder.IsConnect == true)
                            {
                                alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoPcConnectedClosed"), workOrder.WoID, ppPort.RackEquipment.EquipName, ppPort.PortNum, ccPort.RackEquipment.EquipName, ccPort.PortNum);
                                alarm.ResourceID = "Alarm_WoPcConnectedClosed";
                                alarm.Parameters = workOrder.WoID.ToString() + "," + ppPort.RackEquipment.EquipName + "," + ppPort.PortNum.ToString() + "," + ccPort.RackEquipment.EquipName + "," + ccPort.PortNum.ToString();
                            }
                            else
                            {
                                alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_WoPcDisconnectedClosed"), workOrder.WoID, ppPort.RackEquipment.EquipName, ppPort.PortNum, ccPort.RackEquipment.EquipName, ccPort.PortNum);
                                alarm.ResourceID = "Alarm_WoPcDisconnectedClosed";
                                alarm.Parameters = workOrder.WoID.ToString() + "," + ppPort.RackEquipment.EquipName + "," + ppPort.PortNum.ToString() + "," + ccPort.RackEquipment.EquipName + "," + ccPort.PortNum.ToString();
                            }
                        }
                        break;
                }
            }
            // One AddAlarm call covers every order type, including those that matched no branch.
            AddAlarm(alarm, context);
        }

        /// <summary>
        /// Raises a connect or disconnect alarm for a scanned panel port in the caller's context;
        /// ports that are not IScannedPort raise nothing.
        /// </summary>
        public void RaisePanelPortAlarm(int scannerId, BasePanelPort port, WebEntities context)
        {
            if (!(port is IScannedPort))
            {
                return;
            }

            Alarm alarm = new Alarm();
            alarm.Port = port;
            alarm.Scanner = context.RackEquipment.OfType<Scanner>().FirstOrDefault(s => s.EquipID == scannerId);
            // Message, resource key, Parameters and category all come from the port and its panel.
            SetAlarmPropertiesByPortType(port, ref alarm);
            AddAlarm(alarm, context);
        }

        /// <summary>
        /// Fills message, resource key, Parameters and category from the port's hardware type, its
        /// IsConnected flag and its panel type.
        /// </summary>
        private void SetAlarmPropertiesByPortType(BasePanelPort panelPort, ref Alarm alarm)
        {
            ScannerPortType panelType = (ScannerPortType)panelPort.GetPanel().PanelType;
            string portType = Helper.GetEnumValueName(panelType);
            // FiberOptics picks the fiber keys and every other HwType the G2 keys. The arguments
            // are panel type name, panel name and port number, and Parameters repeats them; for
            // example "T,SP-1,4".
            if (panelPort.HwType == (int)PanelHWType.FiberOptics)
            {
                // IsConnected is compared with true, so any other value takes the disconnected
                // wording.
                if (panelPort.IsConnected == true)
                {
                    alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_FiberPortConnected"), portType, panelPort.RackEquipment.EquipName, panelPort.PortNum);
                    alarm.ResourceID = "Alarm_FiberPortConnected";
                    alarm.Parameters = portType + "," + panelPort.RackEquipment.EquipName + "," + panelPort.PortNum;
                }
                else
                {
                    alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_FiberPortDisconnected"), portType, panelPort.RackEquipment.EquipName, panelPort.PortNum);
                    alarm.ResourceID = "Alarm_FiberPortDisconnected";
                    alarm.Parameters = portType + "," + panelPort.RackEquipment.EquipName + "," + panelPort.PortNum;
                }
            }
            else
            {
                if (panelPort.IsConnected == true)
                {
                    alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_G2PortConnected"), portType, panelPort.RackEquipment.EquipName, panelPort.PortNum);
                    alarm.ResourceID = "Alarm_G2PortConnected";
                    alarm.Parameters = portType + "," + panelPort.RackEquipment.EquipName + "," + panelPort.PortNum;
                }
                else
                {
                    alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_G2PortDisconnected"), portType, panelPort.RackEquipment.EquipName, panelPort.PortNum);
                    alarm.ResourceID = "Alarm_G2PortDisconnected";
                    alarm.Parameters = portType + "," + panelPort.RackEquipment.EquipName + "," + panelPort.PortNum;
                }
            }
            // CategoryID is set only for FiberPort, G2Port and ContactPanelPort; for any other
            // port type it is left unset.
            if (panelPort is FiberPort || panelPort is G2Port)
            {
                alarm.CategoryID = (int)AlarmsCategory.PassivePort;
            }
            if (panelPort is ContactPanelPort)
            {
                alarm.CategoryID = (int)AlarmsCategory.ContactPort;
            }
        }

        /// <summary>
        /// Raises a scanner fault or restored alarm in its own context.
        /// </summary>
        public void RaiseScannerAlarm(int scannerId, ScannerState state)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                Alarm alarm = new Alarm();
                // The scanner with this EquipID must exist, since its EquipName and Architecture
                // are read right away.
                alarm.Scanner = context.RackEquipment.OfType<Scanner>().FirstOrDefault(s => s.EquipID == scannerId);
                alarm.CategoryID = (int)AlarmsCategory.Scanner;
                alarm.Parameters = alarm.Scanner.EquipName;

                // ScannerState.Off gives the fault wording and every other state the restored
                // wording. CrossConnect architecture picks the plain key and any other
                // architecture the _Inter key.
                if (state == ScannerState.Off)
                {
                    if ((ConnectType)alarm.Scanner.Architecture == ConnectType.CrossConnect)
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_ScannerFault"), alarm.Scanner.EquipName);
                        alarm.ResourceID = "Alarm_ScannerFault";
                    }
                    else
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_ScannerFault_Inter"), alarm.Scanner.EquipName);
                        alarm.ResourceID = "Alarm_ScannerFault_Inter";
                    }
                }
                else
                {
                    if ((ConnectType)alarm.Scanner.Architecture == ConnectType.CrossConnect)
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_ScannerRestored"), alarm.Scanner.EquipName);
                        alarm.ResourceID = "Alarm_ScannerRestored";
                    }
                    else
                    {
                        alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_ScannerRestored_Inter"), alarm.Scanner.EquipName);
                        alarm.ResourceID = "Alarm_ScannerRestored_Inter";
                    }
                }

                AddAlarm(alarm, context);
            }

        }

        /// <summary>
        /// Records that a scanner connected, without piling up duplicates: an existing connect
        /// alarm is refreshed at most once an hour, and a new one is added only when none exists.
        /// </summary>
        public void RaiseScannerConflictAlarm(int scannerEquipId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                // Threshold for refreshing: an existing alarm older than one hour counts as stale.
                DateTime recentTime = DateTime.Now.AddHours(-1);

                Scanner scanner = context.RackEquipment.OfType<Scanner>().FirstOrDefault(s => s.EquipID == scannerEquipId);

                // Both texts are built so an existing alarm is found whichever architecture it was
                // raised under. Matching is by translated text, so it depends on the translation
                // in use when each alarm was stored.
                string interScannervalue = string.Format(TranslationManager.GetAlarm("Alarm_ScannerConnectType_Inter"), scanner.EquipName);
                string crossScannervalue = string.Format(TranslationManager.GetAlarm("Alarm_ScannerConnectType"), scanner.EquipName);

                Alarm hasConnectAlarm = context.Alarms.FirstOrDefault(a =>
                    (a.Message == interScannervalue || a.Message == crossScannervalue) &&
                     a.Scanner.EquipID == scannerEquipId);

                if (hasConnectAlarm != null)
                {
                    // A stale match is refreshed in place: its date moves to now and a Delete
                    // followed by an Insert change is recorded. With now at 10:30, an alarm dated
                    // 09:00 is refreshed and one dated 10:00 is left alone. No trap is sent on
                    // this path.
                    if (hasConnectAlarm.Date < recentTime)
                    {
                        hasConnectAlarm.Date = DateTime.Now;
                        ChangeMonitor.Instance.SetChange(context, hasConnectAlarm, ChangeStatus.Delete);
                        ChangeMonitor.Instance.SetChange(context, hasConnectAlarm, ChangeStatus.Insert);

                        context.SaveChanges();
                    }
                }
                else
                {
                    //first time connect to scanner
                    Alarm alarm = new Alarm();
                    alarm.Scanner = scanner;
                    alarm.CategoryID = (int)AlarmsCategory.Scanner;
                    alarm.Parameters = alarm.Scanner.EquipName;

                    // The new alarm reuses the text already built, chosen by architecture as in
                    // RaiseScannerAlarm.
                    if ((ConnectType)alarm.Scanner.Architecture == ConnectType.CrossConnect)
                    {
                        alarm.Message = crossScannervalue;
                        alarm.ResourceID = "Alarm_ScannerConnectType";
                    }
                    else
                    {
                        alarm.Message = interScannervalue;
                        alarm.ResourceID = "Alarm_ScannerConnectType_Inter";
                    }

                    AddAlarm(alarm, context);
                }
            }

        }

        /// <summary>
        /// Raises a scanner operation failure alarm in its own context, with the given value kept
        /// as Details and the scanner name as Parameters.
        /// </summary>
        public void RaiseScannerOperationFailed(int scannerEquipId, string value)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                Alarm alarm = new Alarm();
                alarm.Scanner = context.RackEquipment.OfType<Scanner>().FirstOrDefault(s => s.EquipID == scannerEquipId);
                alarm.Details = value;
                alarm.CategoryID = (int)AlarmsCategory.Scanner;
                alarm.Parameters = alarm.Scanner.EquipName;
                if ((ConnectType)alarm.Scanner.Architecture == ConnectType.CrossConnect)
                {
                    alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_ScannerOperationFailed"), alarm.Scanner.EquipName);
                    alarm.ResourceID = "Alarm_ScannerOperationFailed";
                }
                else
                {
                    alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_ScannerOperationFailed_Inter"), alarm.Scanner.EquipName);
                    alarm.ResourceID = "Alarm_ScannerOperationFailed_Inter";
                }

                AddAlarm(alarm, context);
            }

        }

        /// <summary>
        /// Raises a discovery alarm for a switch whose IP or MAC changed, in its own context.
        /// </summary>
        public void RaiseDiscoveryAlarm(Switch sw, bool isIpChanged)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                Alarm alarm = new Alarm();
                // The switch is linked as RackEquipment; FillAlarmDetails later finds it through
                // this reference and reloads it as a Switch.
                alarm.RackEquipment = sw;
                alarm.CategoryID = (int)AlarmsCategory.Discovery;
                // isIpChanged picks the IP wording; false always means the MAC wording.
                if (isIpChanged)
                {
                    alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_DiscoverySwitchIp"), sw.EquipName, sw.IP);
                    alarm.ResourceID = "Alarm_DiscoverySwitchIp";
                    alarm.Parameters = sw.EquipName + "," + sw.IP.ToString();
                }
                else
                {
                    alarm.Message = string.Format(TranslationManager.GetAlarm("Alarm_DiscoverySwitchMac"), sw.EquipName, sw.MAC);
                    alarm.ResourceID = "Alarm_DiscoverySwitchMac";
                    alarm.Parameters = sw.EquipName + "," + sw.MAC.ToString();
                }
                AddAlarm(alarm, context);
            }

        }

        /// <summary>
        /// Raises a discovery alarm for an end device seen behind a channel port. alarmType is the
        /// resource key for the message and becomes the ResourceID.
        /// </summary>
        public void RaiseDiscoveryAlarm(Port lastChannelPort, ITerminalEquip termEquip, MacIp macip, string alarmType)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                // A null channel port or null address ends the call with nothing stored.
                if (lastChannelPort == null || macip == null)
                {
                    return;
                }

                Alarm alarm = new Alarm();
                // When termEquip is given it is used as a Port; otherwise the last channel port is
                // used.
                Port port = (termEquip == null) ? lastChannelPort : (termEquip as Port);
                // A port with a location links the alarm to that location, loading it when needed;
                // a port without one links the alarm to the port itself. FillAlarmDetails looks
                // for these links when the alarm is opened.
                if (port.LocationReference.EntityKey != null)
                {
                    if (!port.LocationReference.IsLoaded)
                    {
                        port.LocationReference.Load();
                    }
                    alarm.Location = port.Location;
                }
                else
                {
                    alarm.Port = port;
                }

                alarm.CategoryID = (int)AlarmsCategory.Discovery;
                alarm.Message = string.Format(TranslationManager.GetAlarm(alarmType), (termEquip != null ? (termEquip as Port).ParentName : TranslationManager.GetCaption("ENDDEVICE")), (termEquip != null ? " " + (termEquip as Port).PortLabel : ""), (lastChannelPort != null ? lastChannelPort.ParentName : ""), (lastChannelPort != null ? lastChannelPort.PortLabel : ""), (macip.IP != "" ? macip.IP + "/" : " ") + macip.Mac);
                alarm.ResourceID = alarmType;
                // Parameters joins the same five values with commas, leading spaces included.
                alarm.Parameters = (termEquip != null ? (termEquip as Port).ParentName : TranslationManager.GetCaption("ENDDEVICE")) + "," + (termEquip != null ? " " + (termEquip as Port).PortLabel : "") + "," + (lastChannelPort != null ? lastChannelPort.ParentName : "") + "," + (lastChannelPort != null ? lastChannelPort.PortLabel : "") + "," + (macip.IP != "" ? macip.IP + "/" : " ") + macip.Mac;
                AddAlarm(alarm, context);
            }

        }

        /// <summary>
        /// Stores the given text as a Discovery alarm with no ResourceID, no Parameters and no
        /// linked equipment.
        /// </summary>
        public void RaiseDiscoverySwitchAlarm(string value, Switch sw)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                Alarm alarm = new Alarm();
                alarm.CategoryID = (int)AlarmsCategory.Discovery;
                alarm.Message = value;
                AddAlarm(alarm, context);
            }

        }

        /// <summary>
        /// Raises a licensing alarm in its own context, refreshing a same-day alarm with identical
        /// text instead of adding another.
        /// </summary>
        public void RaiseLicensingAlarm(string value)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                // Alarms with exactly this text are loaded with ToList and checked in turn.
                foreach (Alarm oldAlarm in context.Alarms.Where(a => a.Message == value).ToList())
                {
                    // The day test compares short date strings of the alarm date and today.
                    // Raising the same text at 08:00 and 15:00 leaves one alarm dated 15:00;
                    // raising it the next day adds a new one.
                    if (oldAlarm.Date.ToShortDateString() == DateTime.Now.Date.ToShortDateString())
                    {
                        // The refresh is recorded as a Delete followed by an Insert change and,
                        // unlike RaiseScannerConflictAlarm, also sends a trap. The return means at
                        // most one alarm is refreshed.
                        oldAlarm.Date = DateTime.Now;
                        ChangeMonitor.Instance.SetChange(context, oldAlarm, ChangeStatus.Delete);
                        ChangeMonitor.Instance.SetChange(context, oldAlarm, ChangeStatus.Insert);
                        context.SaveChanges();
                        TrapsManager.Instance.SendTrap(oldAlarm);
                        return;
                    }
                }

                // A new licensing alarm has no ResourceID or Parameters.
                Alarm alarm = new Alarm();
                alarm.CategoryID = (int)AlarmsCategory.Licensing;
                alarm.Message = value;
                AddAlarm(alarm, context);
            }
        }

        /// <summary>
        /// Turns a negative license response into a licensing alarm with the matching translated
        /// text.
        /// </summary>
        public void RaiseLicensingAlarm(LicenseResponseResult result)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                // Only the six NAck results listed raise an alarm; any other result does nothing.
                // Each case goes through the string overload, which opens its own context and
                // applies the same-day refresh.
                switch (result)
                {
                    case LicenseResponseResult.NAckNoLicense:
                        {
                            Instance.RaiseLicensingAlarm(TranslationManager.GetAlarm("Alarm_LicenseError_NoLicense"));
                            break;
                        }
                    case LicenseResponseResult.NAckServerLimit:
                        {
                            Instance.RaiseLicensingAlarm(TranslationManager.GetAlarm("Alarm_LicenseError_ServerLimit"));
                            break;
                        }
                    case LicenseResponseResult.NAckScannerLimit:
                        {
                            Instance.RaiseLicensingAlarm(TranslationManager.GetAlarm("Alarm_LicenseError_ScannersLimit"));
                            break;
                        }
                    case LicenseResponseResult.NAckChannelLimit:
                        {
                            // The channel limit has separate wording for online and offline server
                            // mode.
                            string alarmCaption = LicensingManager.Instance.IsServerOnlineMode() ? TranslationManager.GetAlarm("Alarm_LicenseError_PanelsLimit") : TranslationManager.GetAlarm("Alarm_LicenseError_OfflinePanelsLimit");
                            Instance.RaiseLicensingAlarm(alarmCaption);
                            break;
                        }
                    case LicenseResponseResult.NAckSiteLicenseCorrupted:
                        {
                            Instance.RaiseLicensingAlarm(TranslationManager.GetAlarm("Alarm_LicenseError_SiteCorrupted"));
                            break;
                        }
                    case LicenseResponseResult.NAckSiteLicenseExpired:
                        {
                            Instance.RaiseLicensingAlarm(TranslationManager.GetAlarm("Alarm_LicenseError_Expired"));
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Stores a general alarm with a caller-chosen date and optional details in its own
        /// context. A default DateTime makes AddAlarm stamp the current time instead.
        /// </summary>
        public void RaiseGeneralAlarm(string value, DateTime date, string details = null, string userLogin = null)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                Alarm alarm = new Alarm();
                alarm.CategoryID = (int)AlarmsCategory.General;
                alarm.Message = value;
                // ResourceID is recovered by comparing the text with each known translated
                // message. The SMTP text is formatted with userLogin before comparing, so it
                // matches only when the same login is passed. Any other text gets the key General.
                if (value == TranslationManager.GetAlarm("Alarm_ServerDown"))
                {
                    alarm.ResourceID = "Alarm_ServerDown";
                }
                else if (value == TranslationManager.GetAlarm("Alarm_ServerUp"))
                {
                    alarm.ResourceID = "Alarm_ServerUp";
                }
                else if (value == TranslationManager.GetAlarm("Alarm_OfflineToOnlineTransition"))
                {
                    alarm.ResourceID = "Alarm_OfflineToOnlineTransition";
                }
                else if (value == string.Format(TranslationManager.GetAlarm("Alarm_SmtpFailure"), userLogin))
                {
                    alarm.ResourceID = "Alarm_SmtpFailure";
                    alarm.Parameters = userLogin;
                }
                else
                {
                    alarm.ResourceID = "General";
                }

                // This date is set before AddAlarm, which keeps it instead of stamping the
                // current time.
                alarm.Date = date;
                alarm.Details = details;
                AddAlarm(alarm, context);
            }

        }

        /// <summary>
        /// Stores an Active Directory alarm with the given text and details under a fixed resource
        /// key.
        /// </summary>
        public void RaiseADAlarm(string value, string details = null)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                Alarm alarm = new Alarm();
                alarm.CategoryID = (int)AlarmsCategory.ActiveDirectory;
                alarm.Message = value;
                alarm.ResourceID = "Alarm_ADSyncFailed";
                alarm.Details = details;
                AddAlarm(alarm, context);
            }

        }

        /// <summary>
        /// Copies the editable fields of a client-side alarm onto its stored copy, manages the
        /// completion date and trap on closing, records an Update change and returns the stored
        /// copy.
        /// </summary>
        public static Alarm UpdateAlarm(Alarm alarm, int assignedUserId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                // A null alarm throws before any read or write.
                if (alarm == null)
                {
                    throw new ArgumentNullException("Null reference", "alarm");
                }

                // The stored alarm must exist, since its fields are set without a check. An
                // unknown assignedUserId gives a null User, which clears the assignment.
                Alarm dbAlarm = context.Alarms.FirstOrDefault(a => a.AlarmID == alarm.AlarmID);
                User dbUser = context.Users.FirstOrDefault(u => u.UserID == assignedUserId);

                dbAlarm.User = dbUser;
                dbAlarm.Details = alarm.Details;
                dbAlarm.Status = alarm.Status;
                dbAlarm.ResourceID = alarm.ResourceID;
                // Closing sets CompletionDate and sends a trap only the first time; saving an
                // already closed alarm keeps the original date and sends nothing.
                if (alarm.Status == (int)AlarmStatus.Closed)
                {
                    if (dbAlarm.CompletionDate == null)
                    {
                        dbAlarm.CompletionDate = DateTime.Now;
                        TrapsManager.Instance.SendTrap(dbAlarm);
                    }
                }
                // New and Open clear CompletionDate, so a reopened alarm gets a fresh date and
                // trap when closed again. Any other status keeps the existing date.
                if (alarm.Status == (int)AlarmStatus.New || alarm.Status == (int)AlarmStatus.Open)
                {
                    dbAlarm.CompletionDate = null;
                }

                // The update is recorded against the alarm object passed in, while the stored copy
                // is what gets saved and returned.
                ChangeMonitor.Instance.SetChange(context, alarm, ChangeStatus.Update);

                context.SaveChanges();

                return dbAlarm;
            }

        }

        /// <summary>
        /// Returns one page of alarms, newest first by AlarmID, plus the total alarm count.
        /// </summary>
        public static AlarmsData GetAlarms(int startId, int count)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                List<Alarm> alarms = new List<Alarm>();
                // startId 0 means the newest page; any other value returns alarms older than that
                // id. With a page size of 100 and ids up to 500, the first call returns 500 to 401
                // and startId 401 returns 400 to 301.
                if (startId == 0)
                {
                    alarms = context.Alarms.OrderByDescending(a => a.AlarmID).Take(int.Parse(ServerLogic.Utility.ConfigWrapper.Instance.Read(ALARMS_COUNT))).ToList();
                }
                else
                {
                    alarms = context.Alarms.Where(a => a.AlarmID < startId).OrderByDescending(a => a.AlarmID).Take(int.Parse(ServerLogic.Utility.ConfigWrapper.Instance.Read(ALARMS_COUNT))).ToList();
                }

                // Count is the total number of alarms in the table, not the size of this page.
                return new AlarmsData(alarms, context.Alarms.Count());
            }

        }


        /// <summary>
        /// Get Alarms filtered by last advanced filter
        /// </summary>
        public static AlarmsData GetFilteredAlarms(AdvancedSearchFilter filter)
        {
            // Builds the filtered list in one context, stores all of it in session and returns its
            // first page.
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;
                var alarms = new List<Alarm>();
                // Matches for every equipment and every location are added to one list, so the
                // filters combine as a union.
                if (filter != null && filter.Equipments != null && filter.Equipments.Count > 0)
                {
                    foreach (var equipment in filter.Equipments)
                    {
                        if (equipment.EquipType == (int)EquipmentType.Scanner)
                        {
                            // Scanners match through the alarm's scanner link.
                            alarms.AddRange(context.Alarms.Where(a => a.Scanner != null && a.Scanner.EquipID == equipment.EquipID));
                        }
                        else
                        {
                            // Other equipment matches when its name is one whole comma-separated
                            // field of Parameters; for "SP-1,3,SP-2,5", SP-1 matches but SP does
                            // not. The test runs in memory after AsEnumerable, over every alarm
                            // with Parameters, once per equipment.
                            alarms.AddRange(context.Alarms.Where(a => a.Parameters != null).AsEnumerable().Where(a => a.Parameters.Split(',').Contains(equipment.EquipName)));
                        }
                    }
                }

                if (filter != null && filter.Locations != null && filter.Locations.Count > 0)
                {
                    foreach (var location in filter.Locations)
                    {
                        // Locations match by name the same way, against the same comma-separated
                        // fields.
                        alarms.AddRange(context.Alarms.Where(a => a.Parameters != null).AsEnumerable().Where(a => a.Parameters.Split(',').Contains(location.Name)));
                    }
                }
                // An alarm matched by several filters appears once, and the list is ordered newest
                // first so paging by AlarmID works in GetMoreFilteredAlarms.
                var totalAlarms = alarms.GroupBy(a => a.AlarmID).Select(a => a.First()).OrderByDescending(a => a.AlarmID).ToList();
                // The full list is kept in session under filteredAlarms for later pages; this
                // needs a current HTTP request with session state. With a null filter or empty
                // lists, an empty list is stored and an empty page returned.
                if (HttpContext.Current.Session["filteredAlarms"] != null)
                {
                    HttpContext.Current.Session["filteredAlarms"] = totalAlarms;
                }
                else
                {
                    HttpContext.Current.Session.Add("filteredAlarms", totalAlarms);
                }
                // The returned Count is the size of the whole filtered list, not of this page.
                return new AlarmsData(totalAlarms.Take(int.Parse(ServerLogic.Utility.ConfigWrapper.Instance.Read(ALARMS_COUNT))).ToList(), totalAlarms.Count());
            }

        }

        /// <summary>
        /// Get Alarms filtered by categoies
        /// </summary>
        public static AlarmsData GetFilteredAlarms(int[] categoryIds)
        {
            // Each category is queried separately and the results combined; an alarm with no
            // category never matches.
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;
                var alarms = new List<Alarm>();
                foreach (var categoryId in categoryIds)
                {
                    alarms.AddRange(context.Alarms.Where(a => a.CategoryID != null && a.CategoryID == categoryId));
                }
                // Same dedupe, ordering and session storage as the filter overload, so
                // GetMoreFilteredAlarms pages either result.
                var totalAlarms = alarms.GroupBy(a => a.AlarmID).Select(a => a.First()).OrderByDescending(a => a.AlarmID).ToList();
                if (HttpContext.Current.Session["filteredAlarms"] != null)
                {
                    HttpContext.Current.Session["filteredAlarms"] = totalAlarms;
                }
                else
                {
                    HttpContext.Current.Session.Add("filteredAlarms", totalAlarms);
                }
                return new AlarmsData(totalAlarms.Take(int.Parse(ServerLogic.Utility.ConfigWrapper.Instance.Read(ALARMS_COUNT))).ToList(), totalAlarms.Count());
            }
        }

        /// <summary>
        /// Get more Alarms filtered by last advanced filter
        /// </summary>
        public static AlarmsData GetMoreFilteredAlarms(int startId)
        {
            // Returns null, not an empty page, when no filtered list is in session. The stored
            // list is already newest first, so taking ids below startId gives the next page.
            if (HttpContext.Current.Session["filteredAlarms"] != null)
            {
                List<Alarm> alarms = (List<Alarm>)HttpContext.Current.Session["filteredAlarms"];
                return new AlarmsData(alarms.Where(a => a.AlarmID < startId).
                    Take(int.Parse(ServerLogic.Utility.ConfigWrapper.Instance.Read(ALARMS_COUNT))).ToList(), alarms.Count());
            }

            return null;
        }

        /// <summary>
        /// Pages the work order list held in session under filteredWorkOrders: ids below startId,
        /// in the list's stored order, page size from WorkOrdersCount. Returns null when nothing is
        /// stored.
        /// </summary>
        public static WorkOrdersData GetMoreFilteredWorkOrders(int startId)
        {
            if (HttpContext.Current.Session["filteredWorkOrders"] != null)
            {
                List<WorkOrder> woList = (List<WorkOrder>)HttpContext.Current.Session["filteredWorkOrders"];
                return new WorkOrdersData(woList.Where(a => a.WoID < startId).
                    Take(int.Parse(ServerLogic.Utility.ConfigWrapper.Instance.Read("WorkOrdersCount"))).ToList(), woList.Count());
            }

            return null;
        }

        /// <summary>
        /// Drops the stored filtered alarm list so later pages return null until a new filter runs.
        /// </summary>
        public static void ClearFilteredAlarms()
        {
            if (HttpContext.Current.Session["filteredAlarms"] != null)
            {
                HttpContext.Current.Session.Remove("filteredAlarms");
            }
        }

        /// <summary>
        /// Drops the stored filtered work order list in the same way.
        /// </summary>
        public static void ClearFilteredWorkOrders()
        {
            if (HttpContext.Current.Session["filteredWorkOrders"] != null)
            {
                HttpContext.Current.Session.Remove("filteredWorkOrders");
            }
        }

        public static int GetAlarmsCount()
        {
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                return (db.Context.Alarms.Count());
            }
        }

        /// <summary>
        /// Reloads an alarm by id and fills the linked objects its category needs, each through its
        /// own manager.
        /// </summary>
        public static Alarm FillAlarmDetails(Alarm alarm)
        {
            Alarm detailedAlarm = alarm;
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                // The alarm is reloaded by id in a fresh context; if it no longer exists the
                // result is null, not the alarm passed in.
                detailedAlarm = db.Context.Alarms.Where(a => a.AlarmID == alarm.AlarmID).FirstOrDefault();

                if (detailedAlarm != null)
                {
                    // CategoryID must have a value; the category decides which linked objects are
                    // loaded.
                    AlarmsCategory alarmCategory = (AlarmsCategory)detailedAlarm.CategoryID.Value;
                    switch (alarmCategory)
                    {
                        case AlarmsCategory.SmartPanel:
                        case AlarmsCategory.ScannerPort:
                            {
                                FillScannerPortDetails(detailedAlarm);
                                break;
                            }
                        case AlarmsCategory.SmartPanelPort:
                            {
                                FillPanelPortDetails(detailedAlarm);
                                break;
                            }
                        case AlarmsCategory.PatchCord:
                            {
                                FillPatchCordDetails(detailedAlarm);
                                break;
                            }
                        case AlarmsCategory.Scanner:
                            {
                                FillScannerDetails(detailedAlarm);
                                break;
                            }
                        case AlarmsCategory.WorkOrder:
                            {
                                FillWorkOrderDetails(detailedAlarm);
                                break;
                            }
                        // Discovery alarms link a switch, a location or a port depending on which
                        // discovery overload raised them; the first key present decides which one
                        // is loaded.
                        case AlarmsCategory.Discovery:
                            {
                                if (detailedAlarm.RackEquipmentReference.EntityKey != null)
                                {
                                    FillSwitchDetails(detailedAlarm);
                                }
                                else if (detailedAlarm.LocationReference.EntityKey != null)
                                {
                                    FillLocationDetails(detailedAlarm);
                                }
                                else if (detailedAlarm.PortReference.EntityKey != null)
                                {
                                    FillPortDetails(detailedAlarm);
                                }
                                break;
                            }
                        case AlarmsCategory.PassivePort:
                        case AlarmsCategory.ContactPort:
                            {
                                FillPortDetails(detailedAlarm);
                                break;
                            }
                        // Categories without a case here, such as General, Licensing and
                        // ActiveDirectory, are returned without extra loading.
                        default:
                            break;
                    }
                }
            }
            return detailedAlarm;
        }

        /// <summary>
        /// The Fill helpers each read the first key value of an EntityKey as an int id and load the
        /// object through its own manager, replacing the alarm's navigation property.
        /// </summary>
        private static void FillScannerPortDetails(Alarm alarm)
        {
            if (alarm.ScannerPortReference.EntityKey != null)
            {
                alarm.ScannerPort = ScannerPort.GetScannerPortNoRef((int)alarm.ScannerPortReference.EntityKey.EntityKeyValues[0].Value);
                if (alarm.ScannerPort != null && alarm.ScannerPort.BasePanelReference.EntityKey != null)
                {
                    // The panel is kept only if it is a SmartPanel; any other equipment becomes
                    // null through the as cast.
                    alarm.ScannerPort.BasePanel = RackEquipmentManager.GetEquipment((int)alarm.ScannerPort.BasePanelReference.EntityKey.EntityKeyValues[0].Value, false) as SmartPanel;
                }
            }
        }

        private static void FillPanelPortDetails(Alarm alarm)
        {
            if (alarm.PortReference.EntityKey != null)
            {
                alarm.Port = Port.GetPortNoRef((int)alarm.PortReference.EntityKey.EntityKeyValues[0].Value);
                if (alarm.Port != null && alarm.Port.RackEquipmentReference.EntityKey != null)
                {
                    // As above, only SmartPanel equipment survives the cast onto the port.
                    alarm.Port.RackEquipment = RackEquipmentManager.GetEquipment((int)alarm.Port.RackEquipmentReference.EntityKey.EntityKeyValues[0].Value, false) as SmartPanel;
                }
            }
        }

        /// <summary>
        /// Connect alarms link the connection itself, while disconnect alarms link only the local
        /// port, so the port is the fallback used to find the current patch cord.
        /// </summary>
        private static void FillPatchCordDetails(Alarm alarm)
        {
            if (alarm.PortConnectionReference.EntityKey != null)
            {
                alarm.PortConnection = PortConnectionManager.GetPortConnection((int)alarm.PortConnectionReference.EntityKey.EntityKeyValues[0].Value);
            }
            else if (alarm.PortReference.EntityKey != null)
            {
                alarm.PortConnection = PortConnectionManager.GetPcByPanelPort((int)alarm.PortReference.EntityKey.EntityKeyValues[0].Value);
            }
            else if (alarm.Port is SmartPanelPort)
            {
                alarm.PortConnection = (alarm.Port as SmartPanelPort).GetPatchCord(false);
            }
        }

        private static void FillScannerDetails(Alarm alarm)
        {
            if (alarm.ScannerReference.EntityKey != null)
            {
                alarm.Scanner = RackEquipmentManager.GetEquipment((int)alarm.ScannerReference.EntityKey.EntityKeyValues[0].Value, false) as Scanner;
            }
            if (alarm.Scanner != null && alarm.Scanner.ScannerLicenseReference.EntityKey != null)
            {
                // The license is found in the full license list by matching ScannerHWID to the
                // stored key value.
                alarm.Scanner.ScannerLicense = ScannerManager.Instance.GetScannerLicenses().Find(sl => sl.ScannerHWID == (int)alarm.Scanner.ScannerLicenseReference.EntityKey.EntityKeyValues[0].Value);
            }
        }

        private static void FillWorkOrderDetails(Alarm alarm)
        {
            if (alarm.WorkOrderReference.EntityKey != null)
            {
                alarm.WorkOrder = WorkOrdersManager.Instance.GetWorkOrder((int)alarm.WorkOrderReference.EntityKey.EntityKeyValues[0].Value);
            }
        }

        private static void FillSwitchDetails(Alarm alarm)
        {
            if (alarm.RackEquipmentReference.EntityKey != null)
            {
                alarm.RackEquipment = RackEquipmentManager.GetEquipment((int)alarm.RackEquipmentReference.EntityKey.EntityKeyValues[0].Value, false) as Switch;
            }
        }

        private static void FillLocationDetails(Alarm alarm)
        {
            if (alarm.LocationReference.EntityKey != null)
            {
                Location location = LocationManager.Instance.GetLocation((int)alarm.LocationReference.EntityKey.EntityKeyValues[0].Value, false);
                // The location is narrowed to Device or Outlet by its Type field; as gives the
                // same object, or null if its class does not match.
                if (location.Type == (int)LocationType.Device)
                {
                    alarm.Location = location as Device;
                }
                else if (location.Type == (int)LocationType.Outlet)
                {
                    alarm.Location = location as Outlet;
                }
                else
                {
                    alarm.Location = location;
                }
            }
        }

        private static void FillPortDetails(Alarm alarm)
        {
            if (alarm.PortReference.EntityKey != null)
            {
                alarm.Port = Port.GetPortNoRef((int)alarm.PortReference.EntityKey.EntityKeyValues[0].Value);
                if (alarm.Port != null && alarm.Port.RackEquipmentReference.EntityKey != null)
                {
                    // No cast here, so any kind of rack equipment is kept on the port.
                    alarm.Port.RackEquipment = RackEquipmentManager.GetEquipment((int)alarm.Port.RackEquipmentReference.EntityKey.EntityKeyValues[0].Value, false);
                }
            }
            
        }

        /// <summary>
        /// Deletes alarms by id through the AlarmsDeleteByIDList stored procedure over plain
        /// ADO.NET; no ChangeMonitor records are written.
        /// </summary>
        public static void DeleteAlarms(List<AlarmId> ids)
        {
            using (SqlConnection con = new SqlConnection(ConfigurationManager.Instance.ConnectionString))
            {
                con.Open();
                var cmd = con.CreateCommand();
                cmd.CommandText = "AlarmsDeleteByIDList";
                cmd.CommandType = CommandType.StoredProcedure;
                // The Structured type sends the DataTable rows as a table-valued parameter with
                // one int column, Id.
                SqlParameter tableParam = new SqlParameter("@IDs",SqlDbType.Structured);
                DataTable dt = new DataTable("DataType");
                dt.Columns.Add("Id", typeof(int));

                try
                {
                    // Each round sends at most DELETE_BULK ids and then removes them from the
                    // caller's list. With 12,000 ids, rounds send 5000, 5000 and 2000, and the
                    // loop breaks after the third. The last round is never removed, so the
                    // caller's list still holds it afterwards; an empty list sends nothing.
                    while (ids.Count > 0)
                    {
                        // Clearing first keeps the single parameter object from being added to the
                        // collection twice.
                        cmd.Parameters.Clear();
                        dt.Rows.Clear();
                        foreach (AlarmId id in ids.Take(DELETE_BULK))
                        {
                            dt.Rows.Add(id.Id);
                        }
                        tableParam.Value = dt;
                        cmd.Parameters.Add(tableParam);
                        cmd.ExecuteNonQuery();

                        if (ids.Count > DELETE_BULK)
                        {
                            ids.RemoveRange(0, DELETE_BULK);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure is logged and not rethrown; rounds already sent stay deleted, as
                    // no transaction is opened here.
                    LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                }
                finally
                {
                    con.Close();
                }
            }
        }

        /// <summary>
        /// Deletes every alarm of a scanner through a stored procedure, with the command timeout
        /// raised to 180 seconds; no ChangeMonitor records are written.
        /// </summary>
        public static void DeleteAlarms(int scannerId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                context.CommandTimeout = 180;
                context.AlarmsDeleteByScannerID(scannerId);
            }
        }

        /// <summary>
        /// Deletes alarms linked to any of the given locations, recording a Delete change for each,
        /// and saves once at the end.
        /// </summary>
        public static void DeleteLocationAlarms(int[] locationsId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                foreach (Alarm alarm in context.Alarms.Where(WebEntities.BuildContainsExpression<Alarm, int>(a => a.Location.LocationID, locationsId)))
                {
                    context.DeleteObject(alarm);
                    ChangeMonitor.Instance.SetChange(context, alarm, ChangeStatus.Delete);
                }
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Clears the whole alarm table and records one DeleteAll change.
        /// </summary>
        public static void DeleteAllAlarms()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                // One alarm is read before the table is cleared so ChangeMonitor has an entity to
                // attach the DeleteAll record to; with an empty table it gets null.
                Alarm alarm = wrapper.Context.Alarms.FirstOrDefault();
                ConfigurationManager.Instance.DeleteAllFromTable("Alarm");
                ChangeMonitor.Instance.SetChange(context, alarm, ChangeStatus.DeleteAll);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Deletes one alarm with a Delete change; an unknown id does nothing.
        /// </summary>
        public static void DeleteAlarm(int alarmId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                Alarm alarm = context.Alarms.FirstOrDefault(a => a.AlarmID == alarmId);
                if (alarm != null)
                {
                    context.DeleteObject(alarm);
                    ChangeMonitor.Instance.SetChange(context, alarm, ChangeStatus.Delete);
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Matches are loaded with ToList before deleting, and every deletion and its Delete change
        /// are saved together in one SaveChanges.
        /// </summary>
        public static void DeleteWoAlarms(List<int> woIds)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                foreach (Alarm alarm in context.Alarms.Where(WebEntities.BuildContainsExpression<Alarm, int>(wo => wo.WorkOrder.WoID, woIds)).ToList())
                {
                    context.DeleteObject(alarm);
                    ChangeMonitor.Instance.SetChange(context, alarm, ChangeStatus.Delete);
                }
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Serializable page result: Alarms is one page and Count the total behind it, which is the
        /// whole table for GetAlarms and the filtered list for the filter methods.
        /// </summary>
        [DataContract]
        public class AlarmsData
        {
            [DataMember]
            public List<Alarm> Alarms
            {
                get;
                set;
            }
            [DataMember]
            public int Count
            {
                get;
                set;
            }

            public AlarmsData(List<Alarm> alarms, int count)
            {
                Alarms = alarms;
                Count = count;
            }
        }

        /// <summary>
        /// Serializable page of work orders, with Count holding the size of the whole stored list
        /// rather than of the page.
        /// </summary>
        [DataContract]
        public class WorkOrdersData
        {
            [DataMember]
            public List<WorkOrder> WorkOrders
            {
                get;
                set;
            }
            [DataMember]
            public int Count
            {
                get;
                set;
            }

            public WorkOrdersData(List<WorkOrder> workOrders, int count)
            {
                WorkOrders = workOrders;
                Count = count;
            }
        }
    }
}
