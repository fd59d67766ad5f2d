/*
 * Describes rack equipment that carries its own ports, as an Entity Framework entity derived from
 * RackEquipment. The KnownType attributes let Switch and Server instances pass through
 * data-contract serialization wherever a RackEndDevice is expected. It adds the total and uplink
 * port counts, the connector type, a compatibility flag and a hardware type. Each setter reports
 * the change to the framework before and after storing the value and calls a partial hook on
 * either side. None of the setters compares against the old value, so assigning the same value
 * still produces notifications.
 */
using System;

using System.Runtime.Serialization;
using System.Data.Objects.DataClasses;
using System.Xml.Serialization;
using System.Data.Objects;

using CommonServersLib.Translations;

namespace ServerLogic.Models {
	[Serializable]
	[EdmEntityType(NamespaceName = "ServerLogic", Name = "RackEndDevice")]
	[DataContract(IsReference = true)]
	[KnownType(typeof(Switch))]
	[KnownType(typeof(Server))]
	public partial class RackEndDevice : RackEquipment {
		/// <summary>
		/// Create a new RackEndDevice object.
		/// </summary>
		/// <param name="equipID">Initial value of the EquipID property.</param>
		/// <param name="equipType">Initial value of the EquipType property.</param>
		/// <param name="numOfPorts">Initial value of the NumOfPorts property.</param>
		/// <param name="connectorType">Initial value of the ConnectorType property.</param>
		/// <param name="isCompatible">Initial value of the IsCompatible property.</param>
		/// <param name="hwType">Initial value of the HwType property.</param>
		public static RackEndDevice CreateRackEndDevice(int equipID, int equipType, int numOfPorts, int connectorType, bool isCompatible, int hwType) {
			// Sets the base EquipID and EquipType together with this type's required fields.
			// NumOfUplinkPorts is not a parameter and stays null until it is assigned.
			RackEndDevice rackEndDevice = new RackEndDevice();
			rackEndDevice.EquipID = equipID;
			rackEndDevice.EquipType = equipType;
			rackEndDevice.NumOfPorts = numOfPorts;
			rackEndDevice.ConnectorType = connectorType;
			rackEndDevice.IsCompatible = isCompatible;
			rackEndDevice.HwType = hwType;
			return rackEndDevice;
		}

		#region Primitive Properties
		
		/// <summary>
		/// Required in the model, so it always has a value. Zero is stored as given.
		/// </summary>
		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
		public int NumOfPorts {
			get {
				return _NumOfPorts;
			}
			set {
				OnNumOfPortsChanging(value);
				ReportPropertyChanging("NumOfPorts");
				_NumOfPorts = StructuralObject.SetValidValue(value, "NumOfPorts");
				ReportPropertyChanged("NumOfPorts");
				OnNumOfPortsChanged();
			}
		}
		private int _NumOfPorts;
		partial void OnNumOfPortsChanging(int value);
		partial void OnNumOfPortsChanged();
		
		/// <summary>
		/// Nullable in the model, so a device can be stored with no uplink count at all, which is
		/// separate from a count of zero.
		/// </summary>
		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
		public Nullable<int> NumOfUplinkPorts {
			get {
				return _NumOfUplinkPorts;
			}
			set {
				OnNumOfUplinkPortsChanging(value);
				ReportPropertyChanging("NumOfUplinkPorts");
				_NumOfUplinkPorts = StructuralObject.SetValidValue(value, "NumOfUplinkPorts");
				ReportPropertyChanged("NumOfUplinkPorts");
				OnNumOfUplinkPortsChanged();
			}
		}
		private Nullable<int> _NumOfUplinkPorts;
		partial void OnNumOfUplinkPortsChanging(Nullable<int> value);
		partial void OnNumOfUplinkPortsChanged();
		
		/// <summary>
		/// Stored as a plain int, with no enum applied in this type.
		/// </summary>
		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
		public int ConnectorType {
			get {
				return _ConnectorType;
			}
			set {
				OnConnectorTypeChanging(value);
				ReportPropertyChanging("ConnectorType");
				_ConnectorType = StructuralObject.SetValidValue(value, "ConnectorType");
				ReportPropertyChanged("ConnectorType");
				OnConnectorTypeChanged();
			}
		}
		private int _ConnectorType;
		partial void OnConnectorTypeChanging(int value);
		partial void OnConnectorTypeChanged();
		
		/// <summary>
		/// Required boolean, so it defaults to false unless the factory or a setter assigns it.
		/// </summary>
		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
		public bool IsCompatible {
			get {
				return _IsCompatible;
			}
			set {
				OnIsCompatibleChanging(value);
				ReportPropertyChanging("IsCompatible");
				_IsCompatible = StructuralObject.SetValidValue(value, "IsCompatible");
				ReportPropertyChanged("IsCompatible");
				OnIsCompatibleChanged();
			}
		}
		private bool _IsCompatible;
		partial void OnIsCompatibleChanging(bool value);
		partial void OnIsCompatibleChanged();
		
		/// <summary>
		/// Stored as a plain int, like ConnectorType. The factory makes callers supply it.
		/// </summary>
		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
		public int HwType {
			get {
				return _HwType;
			}
			set {
				OnHwTypeChanging(value);
				ReportPropertyChanging("HwType");
				_HwType = StructuralObject.SetValidValue(value, "HwType");
				ReportPropertyChanged("HwType");
				OnHwTypeChanged();
			}
		}
		private int _HwType;
		partial void OnHwTypeChanging(int value);
		partial void OnHwTypeChanged();

		#endregion
	}
}
