/*
 * Represents one stored connection between two ports as an Entity Framework entity. Scalar setters
 * report each change to the framework before and after storing the value. The two ports, the work
 * orders and the alarms are reached through the entity's RelationshipManager under named
 * relationships, and Port1Id/Port2Id read a port's id from the reference key without loading the
 * port. GetPcTrapDetails loads both ports and then builds a readable patch cord description in one
 * of two formats: one for two panel ports, and one for a rack end device port paired with a panel
 * port.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using CommonServersLib.Translations;

namespace ServerLogic.Models {
	[Serializable]
	[EdmEntityType(NamespaceName = "ServerLogic", Name = "PortConnection")]
	[DataContract(IsReference = true)]
	[KnownType(typeof(PatchCord))]
	public partial class PortConnection : EntityObject {
		/// <summary>
		/// Status is stored as a plain int, so these names apply only after a cast to or from this
		/// enum.
		/// </summary>
		public enum ConnectionStatus : int {
			Attached =0,
			Detached = 1,
			AttachedWO = 2,
			DetachedWO = 3,
			/// <summary>
			/// Public fiber link; raises no patch cord alarm.
			/// </summary>
			PublicFiber = 4,
			/// <summary>
			/// Span link; raises no patch cord alarm.
			/// </summary>
			Span = 5
		}

		/// <summary>
		/// Not marked as a DataMember, so a data-contract copy arrives without it and
		/// OnDeserialized fills it in.
		/// </summary>
		protected DateTime m_timestamp;

		/// <summary>
		/// Create a new PortConnection object.
		/// </summary>
		/// <param name="id">Initial value of the Id property.</param>
		/// <param name="port1Side">Initial value of the Port1Side property.</param>
		/// <param name="port2Side">Initial value of the Port2Side property.</param>
		/// <param name="status">Initial value of the Status property.</param>
		public static PortConnection CreatePortConnection(int id, int port1Side, int port2Side, int status) {
			// Values go through the public setters, so a new object already holds recorded
			// property changes.
			PortConnection portConnection = new PortConnection();
			portConnection.Id = id;
			portConnection.Port1Side = port1Side;
			portConnection.Port2Side = port2Side;
			portConnection.Status = status;
			return portConnection;
		}

		#region Primitive Properties
		[EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
		[DataMember]
		public int Id {
			get {
				return _Id;
			}
			set {
				// Only the key property skips unchanged values. The other setters report a change
				// even when the same value is assigned again.
				if (_Id != value) {
					OnIdChanging(value);
					ReportPropertyChanging("Id");
					_Id = StructuralObject.SetValidValue(value, "Id");
					ReportPropertyChanged("Id");
					OnIdChanged();
				}
			}
		}
		private int _Id;
		partial void OnIdChanging(int value);
		partial void OnIdChanged();
		
		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
		public int Port1Side {
			get {
				return _Port1Side;
			}
			set {
				// No equality check here, so assigning the current value still raises the changing
				// and changed notifications and calls the partial hooks.
				OnPort1SideChanging(value);
				ReportPropertyChanging("Port1Side");
				_Port1Side = StructuralObject.SetValidValue(value, "Port1Side");
				ReportPropertyChanged("Port1Side");
				OnPort1SideChanged();
			}
		}
		private int _Port1Side;
		partial void OnPort1SideChanging(int value);
		partial void OnPort1SideChanged();
		
		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
		public int Port2Side {
			get {
				return _Port2Side;
			}
			set {
				OnPort2SideChanging(value);
				ReportPropertyChanging("Port2Side");
				_Port2Side = StructuralObject.SetValidValue(value, "Port2Side");
				ReportPropertyChanged("Port2Side");
				OnPort2SideChanged();
			}
		}
		private int _Port2Side;
		partial void OnPort2SideChanging(int value);
		partial void OnPort2SideChanged();
		
		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
		[DataMember]
		public int Status
		{
			get
			{
				return _Status;
			}
			set
			{
				OnStatusChanging(value);
				ReportPropertyChanging("Status");
				_Status = StructuralObject.SetValidValue(value, "Status");
				ReportPropertyChanged("Status");
				OnStatusChanged();
			}
		}
		private int _Status;
		partial void OnStatusChanging(int value);
		partial void OnStatusChanged();

		/// <summary>
		/// Nullable in the model, like the other cable fields, so a connection can exist with no
		/// cable data.
		/// </summary>
		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
		public Nullable<int> CableType {
			get {
				return _CableType;
			}
			set {
				OnCableTypeChanging(value);
				ReportPropertyChanging("CableType");
				_CableType = StructuralObject.SetValidValue(value, "CableType");
				ReportPropertyChanged("CableType");
				OnCableTypeChanged();
			}
		}
		private Nullable<int> _CableType;
		partial void OnCableTypeChanging(Nullable<int> value);
		partial void OnCableTypeChanged();
		
		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
		public Nullable<int> CableColor {
			get {
				return _CableColor;
			}
			set {
				OnCableColorChanging(value);
				ReportPropertyChanging("CableColor");
				_CableColor = StructuralObject.SetValidValue(value, "CableColor");
				ReportPropertyChanged("CableColor");
				OnCableColorChanged();
			}
		}
		private Nullable<int> _CableColor;
		partial void OnCableColorChanging(Nullable<int> value);
		partial void OnCableColorChanged();
		
		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
		public Nullable<int> CableLength {
			get {
				return _CableLength;
			}
			set {
				OnCableLengthChanging(value);
				ReportPropertyChanging("CableLength");
				_CableLength = StructuralObject.SetValidValue(value, "CableLength");
				ReportPropertyChanged("CableLength");
				OnCableLengthChanged();
			}
		}
		private Nullable<int> _CableLength;
		partial void OnCableLengthChanging(Nullable<int> value);
		partial void OnCableLengthChanged();
		#endregion

		#region IsWoPastDue
		/// <summary>
		/// Gets or sets the IsWoPastDue
		/// </summary>
		[EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
		[DataMember]
		public Nullable<bool> IsWoPastDue {
			get {
				return this._IsWoPastDue;
			}
			set {
				this.OnIsWoPastDueChanging(value);
				this.ReportPropertyChanging("IsWoPastDue");
				this._IsWoPastDue = StructuralObject.SetValidValue(value, "IsWoPastDue");
				this.ReportPropertyChanged("IsWoPastDue");
				this.OnIsWoPastDueChanged();
			}
		}
		private Nullable<bool> _IsWoPastDue;
		partial void OnIsWoPastDueChanging(Nullable<bool> value);
		partial void OnIsWoPastDueChanged();
		#endregion
	
		#region Navigation Properties


		[XmlIgnore]
		[SoapIgnore]
		[DataMember]
		[EdmRelationshipNavigationProperty("ServerLogic", "FK_PortConnection1_Port", "Port")]
		public Port Port1 {
			get {
				// Returns whatever the reference holds at that moment, which can be null until the
				// reference has been loaded, so callers that need the port call LoadPorts first.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Port>("ServerLogic.FK_PortConnection1_Port", "Port").Value;
			}
			set {
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Port>("ServerLogic.FK_PortConnection1_Port", "Port").Value = value;
			}
		}

		[Browsable(false)]
		[DataMember]
		public EntityReference<Port> Port1Reference {
			get {
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Port>("ServerLogic.FK_PortConnection1_Port", "Port");
			}
			set {
				// A null assignment is ignored, which leaves the existing reference in place.
				if ((value != null)) {
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Port>("ServerLogic.FK_PortConnection1_Port", "Port", value);
				}
			}
		}

		[XmlIgnore]
		[SoapIgnore]
		[DataMember]
		[EdmRelationshipNavigationProperty("ServerLogic", "FK_PortConnection2_Port", "Port")]
		public Port Port2 {
			get {
				// Uses a separate relationship from Port1, so one Port can appear on either side
				// of different connections.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Port>("ServerLogic.FK_PortConnection2_Port", "Port").Value;
			}
			set {
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Port>("ServerLogic.FK_PortConnection2_Port", "Port").Value = value;
			}
		}

		[Browsable(false)]
		[DataMember]
		public EntityReference<Port> Port2Reference {
			get {
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Port>("ServerLogic.FK_PortConnection2_Port", "Port");
			}
			set {
				if ((value != null)) {
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Port>("ServerLogic.FK_PortConnection2_Port", "Port", value);
				}
			}
		}
		#region WorkOrders
		[XmlIgnore]
		[SoapIgnore]
		[DataMember]
		[EdmRelationshipNavigationProperty("ServerLogic", "FK_WorkOrder_PortConnection", "WorkOrder")]
		public EntityCollection<WorkOrder> WorkOrders {
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<WorkOrder>("ServerLogic.FK_WorkOrder_PortConnection", "WorkOrder");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<WorkOrder>("ServerLogic.FK_WorkOrder_PortConnection", "WorkOrder", value);
				}
			}
		}

		/// <summary>
		/// Follows the ShouldSerialize naming pattern, so serializers and designers that honour it
		/// never write the work order collection.
		/// </summary>
		public bool ShouldSerializeWorkOrders()
		{
			return false;
		}
		#endregion

		#region Alarms
		[XmlIgnore]
		[SoapIgnore]
		[DataMember]
		[EdmRelationshipNavigationProperty("ServerLogic", "FK_Alarm_PortConnection", "Alarm")]
		public EntityCollection<Alarm> Alarms
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Alarm>("ServerLogic.FK_Alarm_PortConnection", "Alarm");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Alarm>("ServerLogic.FK_Alarm_PortConnection", "Alarm", value);
				}
			}
		}
		
		/// <summary>
		/// Same pattern as for work orders: serializers that check ShouldSerialize leave the alarm
		/// collection out.
		/// </summary>
		public bool ShouldSerializeAlarms()
		{
			return false;
		}
		#endregion
		#endregion

		#region Additional Properities
		[DataMember]
		public int? Port1Id {
			get {
				// The key is available even when the Port itself isn't loaded. Its first key value
				// is turned into a string and parsed, so a key value of 42 becomes "42" and then
				// 42. If there is no key, a loaded Port1 supplies PortId; otherwise the result is
				// null.
				if (Port1Reference.EntityKey != null) {
					return int.Parse(Port1Reference.EntityKey.EntityKeyValues[0].Value.ToString());
				}
				
				if (Port1 != null) {
					return Port1.PortId;
				}

				return null;
			}
		}
		[DataMember]
		public int? Port2Id {
			get
			{
				// Same lookup order as Port1Id: reference key first, then the loaded Port2, then
				// null.
				if (Port2Reference.EntityKey != null)
				{
					return int.Parse(Port2Reference.EntityKey.EntityKeyValues[0].Value.ToString());
				}

				if (Port2 != null)
				{
					return Port2.PortId;
				}
				
				return null;
			}
		}

		public DateTime Timestamp {
			get {
				return this.m_timestamp;
			}
			set {
				this.m_timestamp = value;
			}
		}

		[OnDeserialized]
		void OnDeserialized(StreamingContext context) {
			// Replaces any incoming value with the current UTC time, so Timestamp records when
			// this copy was received, not when the connection was created.
			this.m_timestamp = DateTime.Now.ToUniversalTime();
		}
		#endregion
		#region Methods
		public void LoadPorts() {
			// Each reference is loaded only if it isn't loaded yet. Any exception is caught and
			// dropped, so afterwards Port1 or Port2 may still be null and the callers must allow
			// for that.
			try {
				if (!Port1Reference.IsLoaded) {
					Port1Reference.Load();
				}
				if (!Port2Reference.IsLoaded) {
					Port2Reference.Load();
				}
			} catch(Exception) {
			}
		}

		public virtual string GetPcTrapDetails() {
			// A zero on either side gives an empty string straight away, before any port is
			// loaded.
			if (Port1Side == 0 || Port2Side == 0) {
				return string.Empty;
			}

			LoadPorts();
			//If both of the ports are on panels
			if (Port1 is BasePanelPort && Port2 is BasePanelPort) {
				return GetPanelPcTrapDetails();
			}

			return GetIcPcTrapDetails();
		}

		private string GetPanelPcTrapDetails() {
			BasePanelPort ccPort;
			BasePanelPort ppPort;
			
			//Get CC and PP ports
			GetPanelPatchCordPorts(out ccPort, out ppPort);

			//Prepare strings for traps
			StringBuilder trapDetails = new StringBuilder();
			// Output appears only when one port is CC and the other is not. If both panels are CC,
			// then ccPort ends up as Port2 and ppPort stays null, so the result is an empty
			// string.
			if (ccPort != null && ppPort != null) {
				// The text reads as the patch cord category name, then the PP side, then ", ",
				// then the CC side. Each side is made of the scanner type, equipment type, quoted
				// equipment name, port type and port number.
				trapDetails.Append(Helper.GetEnumValueName(AlarmsCategory.PatchCord) + ": ");

				BasePanel ppPanel = ppPort.GetPanel();
				if (ppPanel != null) {
					trapDetails.AppendFormat("{0} {1} '{2}' {3} {4}",
						Helper.GetEnumValueName(ScannerPortType.PP),
						Helper.GetEnumValueName((EquipmentType)ppPanel.EquipType),
						ppPanel.EquipName,
						Helper.GetEnumValueName(EquipPortType.DefaultPort),
						ppPort.PortNum);
				} else {
					// Without a panel, the translated unknown-port template is filled with the
					// port number and the PP type name.
					trapDetails.AppendFormat(TranslationManager.GetTrap("Trap_PC_UknownPort"),ppPort.PortNum,
						Helper.GetEnumValueName(ScannerPortType.PP));
				}

				trapDetails.Append(", ");

				BasePanel ccPanel = ccPort.GetPanel();
				if (ccPanel != null) {
					trapDetails.AppendFormat("{0} {1} '{2}' {3} {4}",
						Helper.GetEnumValueName(ScannerPortType.CC),						
						Helper.GetEnumValueName((EquipmentType)ccPanel.EquipType),
						ccPanel.EquipName,
						Helper.GetEnumValueName(EquipPortType.DefaultPort),
						ccPort.PortNum);
				} else {
					trapDetails.AppendFormat(TranslationManager.GetTrap("Trap_PC_UknownPort"),ccPort.PortNum,
						Helper.GetEnumValueName(ScannerPortType.CC));
				}
			}

			return trapDetails.ToString();
		}

		private void GetPanelPatchCordPorts(out BasePanelPort ccPort, out BasePanelPort ppPort) {
			ccPort = null;
			ppPort = null;
			//Get ccPort 
			if (Port1 is BasePanelPort && !(Port1 is SmartPanelPort)) {
				Port1.LoadParent();
				//Check if port has CC type
				if ((Port1 as BasePanelPort).GetPanel().PanelType == (int)ScannerPortType.CC) {
					ccPort = Port1 as BasePanelPort;
				}
				else {
					ppPort = Port1 as BasePanelPort;
				}
			}

			//Get ppPort
			if (Port2 is BasePanelPort && !(Port2 is SmartPanelPort)) {
				// Port2 is classified after Port1, so if both have the same panel type, Port2
				// overwrites the value Port1 set.
				Port2.LoadParent();
				//Check if port has CC type
				if ((Port2 as BasePanelPort).GetPanel().PanelType == (int)ScannerPortType.CC) {
					ccPort = Port2 as BasePanelPort;
				}
				else {
					ppPort = Port2 as BasePanelPort;
				}
			}
		}

		private string GetIcPcTrapDetails() {
			RackEndDevicePort iePort;
			BasePanelPort panelPort;

			//Assign Ports
			if (Port1 is RackEndDevicePort)
			{
				iePort = Port1 as RackEndDevicePort;
				panelPort = Port2 as BasePanelPort;
			}
			else {
				iePort = Port2 as RackEndDevicePort;
				panelPort = Port1 as BasePanelPort;
			}

			//Prepare strings for traps
			StringBuilder trapDetails = new StringBuilder();
			if (iePort != null && panelPort != null) {
				trapDetails.Append(Helper.GetEnumValueName(AlarmsCategory.PatchCord) + ": ");

				//For panel port
				if (panelPort.GetPanel() != null) {
					// Unlike the panel-to-panel format, the label here comes from the panel's own
					// PanelType rather than a fixed PP or CC.
					trapDetails.AppendFormat("{0} {1} '{2}' {3} {4}", Helper.GetEnumValueName((ScannerPortType)panelPort.GetPanel().PanelType),
						Helper.GetEnumValueName((EquipmentType)panelPort.GetPanel().EquipType),
						panelPort.GetPanel().EquipName,
						Helper.GetEnumValueName(EquipPortType.DefaultPort), panelPort.PortNum);
				} else {
					// An unknown panel passes an empty string in the slot where the other format
					// passes the scanner type name.
					trapDetails.AppendFormat(TranslationManager.GetTrap("Trap_PC_UknownPort"), panelPort.PortNum,
						string.Empty);
				}

				trapDetails.Append(", ");
				
				//For switch port
				if (iePort.RackEquipment != null) {
					trapDetails.AppendFormat("{0} '{1}' {2} {3}", Helper.GetEnumValueName((EquipmentType)iePort.RackEquipment.EquipType),
						iePort.RackEquipment.EquipName, Helper.GetEnumValueName(EquipPortType.DefaultPort), iePort.PortNum);
				} else {
					trapDetails.AppendFormat(TranslationManager.GetTrap("Trap_UnknownSwitch"), iePort.PortNum);
				}
			}

			return trapDetails.ToString();
		}

		internal static PortConnection GetPortConnection(int id, WebEntities context) {
			// The lookup is done by id through PortConnectionManager only.
			return PortConnectionManager.GetPortConnection(id);
		}
		#endregion
	}
}
