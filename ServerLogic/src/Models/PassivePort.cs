/*
 * Represents a port on a passive panel. RefreshFrontState derives the front-side display state
 * from the port's front connection, the scanner connection flag of the port at the other end, the
 * server's online mode and any work-order status. GetPort loads the port together with its
 * RackEquipment. Update re-reads the stored copy, copies HwType and ConnectorType onto it, saves
 * and logs, then returns the refreshed stored copy. AttachedTermEquipment looks on the front side
 * first and on the back side only as a fallback.
 */
using ServerLogic.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using CommonServersLib.Translations;
using CommonServersLib;
using ServerLogic.SiteLicenseService;

namespace ServerLogic.Models
{
	[DataContract(IsReference = true), Serializable()]
	[EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="PassivePort")]
	public partial class PassivePort : BasePanelPort, IChannelScanned
	{
		/// <summary>
		/// Reset to UTC now in both the constructor and OnDeserialized, so it never carries a value
		/// across serialization.
		/// </summary>
		private DateTime m_timestamp;

		/// <summary>
		/// Create a new PassivePort object.
		/// </summary>
		/// <param name="portId">Initial value of the PortId property.</param>
		/// <param name="hwType">Initial value of the HwType property.</param>
		/// <param name="connectorType">Initial value of the ConnectorType property.</param>
		/// <param name="portNum">Initial value of the PortNum property.</param>
		/// <param name="orientation">Initial value of the Orientation property.</param>
		public static PassivePort CreatePassivePort(global::System.Int32 portId, global::System.Int32 hwType, global::System.Int32 connectorType, global::System.Int32 portNum, global::System.Int32 orientation)
		{
			PassivePort passivePort = new PassivePort();
			passivePort.PortId = portId;
			passivePort.HwType = hwType;
			passivePort.ConnectorType = connectorType;
			passivePort.PortNum = portNum;
			passivePort.Orientation = orientation;
			return passivePort;
		}

		public override void RefreshFrontState(WebEntities context, List<PortConnection> cachedFrontConns = null, bool isPreloaded = false)
		{
			// Unused is the result when there is no front connection and the port does not report
			// itself connected.
			this._frontState = FrontState.Unused;

			PortConnection connection = null;

			// A caller-supplied list skips the database query. Only its first entry is used, and
			// an empty list behaves like no connection.
			if(cachedFrontConns == null)
				connection = this.GetPortConnection(Port.Side.Front, false);
			else
				connection = cachedFrontConns.FirstOrDefault();

			if (connection != null)
			{
				// Picks whichever end of the connection is not this port.
				Port attachedPort = connection.Port1.PortId == this.PortId ? connection.Port2 : connection.Port1;
				Scanner s = null;
				bool hasScanner = (attachedPort is BasePanelPort) && (attachedPort as BasePanelPort).GetOrTestAttachedScanner(ref s);
				// IsConnected != true treats both false and null as disconnected, but only when a
				// scanner was found for the attached port.
				bool isDisconnected = hasScanner && (attachedPort is IScannedPort) && (attachedPort as IScannedPort).IsConnected != true;
				// Missing needs online mode; offline, a scanned but disconnected peer still shows
				// as Connected.
				if (LicensingManager.Instance.IsServerOnlineMode() && isDisconnected)
					this._frontState = FrontState.Missing;
				else
					this._frontState = FrontState.Connected;

				// Work-order statuses override Missing or Connected. Example: online, with the
				// peer disconnected (Missing), status AttachedWO and IsWoPastDue true, the final
				// state is WoConnectPastDue.
				if (connection.Status == (byte)PortConnection.ConnectionStatus.AttachedWO)
				{
					this._frontState = FrontState.WoConnect;
					if (connection.IsWoPastDue == true)
					{
						this._frontState = FrontState.WoConnectPastDue;
					}
				}
				if (connection.Status == (byte)PortConnection.ConnectionStatus.DetachedWO)
				{
					this._frontState = FrontState.WoDisconnect;
					if (connection.IsWoPastDue == true)
					{
						this._frontState = FrontState.WoDisconnectPastDue;
					}
				}
			}
			else if ((this is IScannedPort) && (this as IScannedPort).IsConnected == true)
				this._frontState = FrontState.Used;
		}

		/// <summary>
		/// Loads RackEquipment lazily. A missing panel, or equipment that is not a PassivePanel,
		/// ends in the same NullReferenceException.
		/// </summary>
		public PassivePanel GetPassivePanel()
		{
			try
			{
				if (this.RackEquipment == null)
					WebEntities.LoadReference(this.RackEquipmentReference);

				PassivePanel panel = this.RackEquipment as PassivePanel;

				if (panel == null)
					throw new NullReferenceException("DB ERROR");

				return panel;
			}
			catch (Exception)
			{
				throw new NullReferenceException("DB ERROR");
			}
		}

		public DateTime Timestamp
		{
			get { return m_timestamp; }
			set { m_timestamp = value; }
		}


		public PassivePort()
		{
			m_timestamp = DateTime.Now.ToUniversalTime();
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			m_timestamp = DateTime.Now.ToUniversalTime();
		}

        /// <summary>
        /// Hides the base GetPort and eager-loads RackEquipment. Unlike the outlet port, it does
        /// not load a scanner port. Returns null for an unknown id.
        /// </summary>
        public new static PassivePort GetPort(int portID)
		{
			using (var webEntityWrapper = new WebEntityWrapper())
			{
				var context = webEntityWrapper.Context;
				return context.Ports.OfType<PassivePort>().Include("RackEquipment").FirstOrDefault(p => p.PortId == portID);
			}
		}

		public override Port Update()
		{
			using (var webEntityWrapper = new WebEntityWrapper())
			{
				var context = webEntityWrapper.Context;
				// This read runs in GetPort's own wrapper, not in the context opened above.
				PassivePort dbPort = PassivePort.GetPort(PortId);

				if (dbPort == null)
				{
					throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_NotExists"), PortId));
				}

				// Changing HwType is refused while something is attached on the front.
				// ConnectorType has no such check.
				if (dbPort.GetAttachedPort(Port.Side.Front) != null && dbPort.HwType != HwType)
				{
					throw new InvalidOperationException(
						string.Format(
							TranslationManager.GetException("PassivePort_CannotUpdateHwType"), (PanelHWType)HwType));
				}

				dbPort.HwType = HwType;
				dbPort.ConnectorType = this.ConnectorType;

				// ApplyCurrentValues copies dbPort's values onto the entity with the same key
				// tracked in this context's Ports set. The change is then recorded before
				// SaveChanges persists it.
				context.ApplyCurrentValues("Ports", dbPort);
				ChangeMonitor.Instance.SetChange(context, dbPort, ChangeStatus.Update);
				context.SaveChanges();

				// Logs only after a successful save, so a failed save leaves no log entry.
				LogManager.AddLog(Category.User, LogCategory.PassivePort,
					string.Format(TranslationManager.GetLog("Log_PassivePortUpdated"), PortNum),
					UserManager.GetCurrentUser(context), System.Diagnostics.TraceEventType.Information);
				dbPort.RefreshState(context);
				return dbPort;
			}
		}

		/// <summary>
		/// Returns the front-side peer if it is an ITerminalEquip. Otherwise it checks the back
		/// side, and returns null when neither side qualifies.
		/// </summary>
		public ITerminalEquip AttachedTermEquipment(bool isPreloaded = false, WebEntities context = null)
		{
			Port frontPort = this.GetAttachedPort(Port.Side.Front, isPreloaded);

			if ((frontPort != null) && (frontPort is ITerminalEquip))
			{
				return frontPort as ITerminalEquip;
			}
			else
			{
				Port backPort = this.GetAttachedPort(Port.Side.Back, isPreloaded);
				if ((backPort != null) && (backPort is ITerminalEquip))
				{
					return backPort as ITerminalEquip;
				}
			}
			return null;
		}
	}
}
