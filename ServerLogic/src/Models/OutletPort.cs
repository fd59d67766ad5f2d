/*
 * Represents the port of an outlet and connects it to the wider port graph. GetPort opens its own
 * context wrapper and hands off to GetOutletPort, which eager-loads the owning Location and then
 * the related scanner port. GetDevicePort and AttachedTermEquipment inspect the front-side
 * attached port and return it only if it is a DevicePort. Any exception raised along the way is
 * rethrown as a NullReferenceException reading "DB ERROR". ChannelState is a value cached from
 * ChannelManager, and Rescan goes from the attached smart panel port to its scanner to queue a
 * rescan command.
 */
using ServerLogic.Security;
using System;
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
	[EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="OutletPort")]
	public partial class OutletPort : Port, IChannelScanned
	{
        #region Private fields

        /// <summary>
        /// Stays Undefined until RefreshChannelState runs or a deserialized value is assigned
        /// through the ChannelState setter.
        /// </summary>
        private OutletServerStatus _channelState = OutletServerStatus.Undefined;
        #endregion

        /// <summary>
        /// Set to the current UTC time in both the constructor and OnDeserialized. After
        /// deserialization it therefore holds the arrival time, not the sender's value.
        /// </summary>
        private DateTime m_timestamp;

		/// <summary>
		/// Create a new OutletPort object.
		/// </summary>
		/// <param name="portId">Initial value of the PortId property.</param>
		/// <param name="hwType">Initial value of the HwType property.</param>
		/// <param name="connectorType">Initial value of the ConnectorType property.</param>
		/// <param name="portNum">Initial value of the PortNum property.</param>
		/// <param name="orientation">Initial value of the Orientation property.</param>
		public static OutletPort CreateOutletPort(global::System.Int32 portId, global::System.Int32 hwType, global::System.Int32 connectorType, global::System.Int32 portNum, global::System.Int32 orientation)
		{
			OutletPort outletPort = new OutletPort();
			outletPort.PortId = portId;
			outletPort.HwType = hwType;
			outletPort.ConnectorType = connectorType;
			outletPort.PortNum = portNum;
			outletPort.Orientation = orientation;
			return outletPort;
		}

        public DevicePort GetDevicePort()
        {
			try
			{
				// Only the front side is checked; a device attached on the back is not returned.
				Port outletFrontCompPort = this.GetAttachedPort(Port.Side.Front);
				if (null != outletFrontCompPort)
				{
					if (outletFrontCompPort is DevicePort)
					{
						return outletFrontCompPort as DevicePort;
					}
				}

				return null;
			}
			catch (Exception)
			{
				// The original exception is replaced, so callers see only this message and type.
				throw new NullReferenceException("DB ERROR"); 
			}
		}

		public Outlet GetOutlet()
		{
			try
			{
				// Loads the Location reference lazily, only when it is not already populated.
				if (this.Location == null)
					WebEntities.LoadReference(this.LocationReference);

				Outlet outlet = this.Location as Outlet;
				// A location of any other subtype is reported the same way as a missing one, and
				// the catch below rethrows it with the same message.
				if (outlet == null)
					throw new NullReferenceException("DB ERROR");

				return outlet;
			}
			catch (Exception)
			{
				throw new NullReferenceException("DB ERROR");
			}
		}

        [DataMember]
        public OutletServerStatus ChannelState
        {
            get { return _channelState; }
            set { _channelState = value; }
        }

		public void RefreshChannelState()
		{
			// Overwrites the cached state with the channel entry looked up by this port's PortId.
			_channelState = ChannelManager.Instance.GetChannel(this.PortId).ChannelState;
		}

		public DateTime Timestamp
		{
			get { return m_timestamp; }
			set { m_timestamp = value; }
		}

		public OutletPort()
		{
			// Stamps the UTC creation time used by Timestamp.
			m_timestamp = DateTime.Now.ToUniversalTime();
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			m_timestamp = DateTime.Now.ToUniversalTime();
		}

		/// <summary>
		/// Hides the base GetPort. The wrapper is disposed as the method returns, so the caller
		/// receives an entity outside any open wrapper.
		/// </summary>
		public new static OutletPort GetPort(int portID)
		{
			using (var webEntityWrapper = new WebEntityWrapper())
			{
				var context = webEntityWrapper.Context;
				return GetOutletPort(portID, context);
			}
		}

        public static OutletPort GetOutletPort(int portID, WebEntities context)
        {
			// Include("Location") loads the owning outlet in the same query, so GetOutlet will not
			// need a lazy load for ports obtained here.
			var port = context.Ports.OfType<OutletPort>().Include("Location")
				.FirstOrDefault(s => s.PortId == portID);
			// FirstOrDefault can return null for an unknown id, and null is then returned as is.
			if (port != null)
				port.LoadRelativeScannerPort();
			// Null for an unknown id; otherwise the port with its Location and related scanner
			// port loaded.
			return port;
		}

		/// <summary>
		/// Writes nothing from this instance back to the database. It re-reads the stored port,
		/// logs an update naming its outlet, refreshes that copy's state and returns it.
		/// </summary>
		public override Port Update()
		{
			using (var webEntityWrapper = new WebEntityWrapper())
			{
				var context = webEntityWrapper.Context;
				// GetPort uses its own wrapper, separate from the context above, which serves only
				// the user lookup and RefreshState.
				var dbPort = OutletPort.GetPort(PortId);
				if (dbPort == null)
				{
					throw new ArgumentNullException(string.Format(TranslationManager.GetException("Outlet_NotExists"), Location.LocationID));
				}

				LogManager.AddLog(Category.User, LogCategory.Location,
					string.Format(TranslationManager.GetLog("Log_LocationUpdated"), LocationType.Outlet, dbPort.GetOutlet().Name),
					UserManager.GetCurrentUser(context), System.Diagnostics.TraceEventType.Information);
				// The refreshed stored copy is returned, not this instance.
				dbPort.RefreshState(context);
				return dbPort;
			}
		}

		/// <summary>
		/// Behaves like GetDevicePort, but passes isPreloaded through to GetAttachedPort.
		/// </summary>
		public ITerminalEquip AttachedTermEquipment(bool isPreloaded = false, WebEntities context = null)
		{
			try
			{
				Port outletFrontCompPort = this.GetAttachedPort(Port.Side.Front, isPreloaded);
				if (null != outletFrontCompPort)
				{
					if (outletFrontCompPort is DevicePort)
					{
						return outletFrontCompPort as DevicePort;
					}
				}

				return null;
			}
			catch (Exception)
			{
				throw new NullReferenceException("DB ERROR");
			}
		}

		/// <summary>
		/// Does nothing unless a smart panel port is attached and its panel has a scanner port with
		/// a loaded scanner.
		/// </summary>
		public void Rescan()
		{
			using (var webEntityWrapper = new WebEntityWrapper())
			{
				var context = webEntityWrapper.Context;
				SmartPanelPort smartPort = this.GetAttachedSmartPort();
				if (smartPort != null)
				{
					// LoadParent runs first so that GetSmartPanel can resolve the panel.
					smartPort.LoadParent();
					if (smartPort.GetSmartPanel() != null)
						smartPort.GetSmartPanel().ScannerPortReference.CreateSourceQuery().Include("Scanner").ToList();
					if ((smartPort.GetSmartPanel() != null) && (smartPort.GetSmartPanel().ScannerPort != null))
					{
						var sp = smartPort.GetSmartPanel().ScannerPort;
						// Arguments are the scanner port number, its type narrowed through byte to
						// ScannerPortType, and the smart panel port's own number.
						var cmd = new RescanOutletCommand(sp.PortNum, (ScannerPortType)(byte)sp.Type, smartPort.PortNum);
						// Without a loaded scanner the command is built but not queued, and no
						// error is raised.
						if (sp.Scanner != null)
							ScannerManager.Instance.AddCommand(cmd, sp.Scanner.EquipID);
					}
				}
			}
		}
	}
}
