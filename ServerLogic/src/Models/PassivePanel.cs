using System;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using ServerLogic.Security;


using CommonServersLib.Translations;
using CommonServersLib;

namespace ServerLogic.Models
{
	[DataContract(IsReference = true), Serializable()]
	[EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="PassivePanel")]
	public partial class PassivePanel : BasePanel
	{
		/// <summary>
		/// Create a new PassivePanel object.
		/// </summary>
		/// <param name="equipID">Initial value of the EquipID property.</param>
		/// <param name="equipType">Initial value of the EquipType property.</param>
		/// <param name="numOfPorts">Initial value of the NumOfPorts property.</param>
		/// <param name="hwType">Initial value of the HwType property.</param>
		/// <param name="connectorType">Initial value of the ConnectorType property.</param>
		/// <param name="panelType">Initial value of the PanelType property.</param>
		/// <param name="ledColor">Initial value of the LedColor property.</param>
		public static PassivePanel CreatePassivePanel(global::System.Int32 equipID, global::System.Int32 equipType, global::System.Int32 numOfPorts, global::System.Int32 hwType, global::System.Int32 connectorType, global::System.Int32 panelType, global::System.Int32 ledColor)
		{
			PassivePanel passivePanel = new PassivePanel();
			passivePanel.EquipID = equipID;
			passivePanel.EquipType = equipType;
			passivePanel.NumOfPorts = numOfPorts;
			passivePanel.HwType = hwType;
			passivePanel.ConnectorType = connectorType;
			passivePanel.PanelType = panelType;
			passivePanel.LedColor = ledColor;
			return passivePanel;
		}

        /// <summary>
        /// Passive panels never report an attached scanner port in serialized output.
        /// </summary>
        public override bool ShouldSerializeAttachedScannerPortId()
        {
            return false;
        }

		public override int MaxNumOfPorts
		{
			get
			{
				// Cassette panels derive their capacity from the first cassette's connector type,
				// e.g. 4 cassettes of the LC 6x6 kind give 4 * LC_TO_LC_6X6_NUM_OF_PORTS ports.
				if (MaxNumOfCassettes > 0)
				{
					// An empty Cassettes set falls through to the default below.
					var cassette = Cassettes.FirstOrDefault();
					// LC to LC 6x6
					if (cassette != null && cassette.Type == (int)CassetteType.LCtoLC_6X6)
						return MaxNumOfCassettes * Cassette.LC_TO_LC_6X6_NUM_OF_PORTS;
					// LC to LC 12x12
					if (cassette != null && cassette.Type == (int)CassetteType.LCtoLC_12X12)
						return MaxNumOfCassettes * Cassette.LC_TO_LC_12X12_NUM_OF_PORTS;
				}
				// Used for non-cassette panels and for cassette types not matched above.
				return 48;
			}
		}

		public override int MaxNumOfCassettes
		{
			get
			{
				// Only ArrayRevolution panels take cassettes: 12 for the 4U size, 4 for any other
				// size.
				if (this.PanelVersion == (int)ServerLogic.PanelVersion.ArrayRevolution)
				{
					if (this.Usize == (int)PanelSize.FourU)
					{
						return 12;
					}
					else
					{
						return 4;
					}

				}
				else
				{
					return 0;
				}
			}
		}

		public override bool ManagedInSiteLicense
		{
			get { return true; }
		}

		public override bool SupportsPatchCords
		{
			get { return false; }
		}

		public override void AddPorts(WebEntities context)
		{
			// NumOfPorts is recalculated first so the loop creates ports 1 to NumOfPorts.
			this.NumOfPorts = this.CalculateNumOfPorts();
			for (int portNum = 1; portNum <= this.NumOfPorts; portNum++)
				CreatePort(portNum, context);
		}

		public void CreatePort(int portNum, WebEntities context)
		{
			PassivePort port = new PassivePort(); 
			port.PortNum = portNum;
			port.RackEquipment = this;
			port.ConnectorType = this.ConnectorType;
			port.HwType = this.HwType;
			port.Architecture = Architecture;
			context.AddToPorts(port);
			// Saves once per port, so a failure partway leaves the ports created so far already
			// stored.
			context.SaveChanges();
		}
	}
}
