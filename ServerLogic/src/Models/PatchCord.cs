/*
 * Models a patch cord as a PortConnection with two flags, IsConnected and IsDesigned, and a link
 * to a Scanner. Combined with Status, these flags yield the Attached, Missing, Patched and
 * Detected views. PortPP and PortCC load both ends and pick the one whose smart panel has the PP
 * or CC panel type. Design either sets IsDesigned directly or loads both ends, their panels, their
 * scanner ports and the scanner, then queues a DesignPatchCordCommand to the scanner.
 * GetPcTrapDetails uses PortPP and PortCC to build a translated description of both ends.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Text;
using CommonServersLib.Translations;
using CommonServersLib;

namespace ServerLogic.Models
{
	[DataContract(IsReference = true), Serializable()]
	[EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="PatchCord")]
	public partial class PatchCord : PortConnection
	{
		/// <summary>
		/// Create a new PatchCord object.
		/// </summary>
		/// <param name="id">Initial value of the Id property.</param>
		/// <param name="port1Side">Initial value of the Port1Side property.</param>
		/// <param name="port2Side">Initial value of the Port2Side property.</param>
		/// <param name="status">Initial value of the Status property.</param>
		/// <param name="isConnected">Initial value of the isConnected property.</param>
		/// <param name="isDesigned">Initial value of the isDesigned property.</param>
		public static PatchCord CreatePatchCord(global::System.Int32 id, global::System.Int32 port1Side, global::System.Int32 port2Side, global::System.Int32 status, global::System.Boolean isConnected, global::System.Boolean isDesigned)
		{
			// Sets the key, both sides, the status and the two flags; the Scanner link stays
			// unset.
			PatchCord patchCord = new PatchCord();
			patchCord.Id = id;
			patchCord.Port1Side = port1Side;
			patchCord.Port2Side = port2Side;
			patchCord.Status = status;
			patchCord.IsConnected = isConnected;
			patchCord.IsDesigned = isDesigned;
			return patchCord;
		}
		#region Primitive Properties
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public global::System.Boolean IsConnected
		{
			get
			{
				return this._IsConnected;
			}
			set
			{
				// Notifications surround the assignment so the change tracker sees the old and new
				// values in order.
				this.ReportPropertyChanging("IsConnected");
				this._IsConnected = StructuralObject.SetValidValue(value, "IsConnected");
				this.ReportPropertyChanged("IsConnected");
			}
		}
		/// <summary>
		/// Defaults to false, so a new cord is neither connected nor designed until set.
		/// </summary>
		private global::System.Boolean _IsConnected = false;
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public global::System.Boolean IsDesigned
		{
			get
			{
				return this._IsDesigned;
			}
			set
			{
				this.ReportPropertyChanging("IsDesigned");
				this._IsDesigned = StructuralObject.SetValidValue(value, "IsDesigned");
				this.ReportPropertyChanged("IsDesigned");
			}
		}
		private global::System.Boolean _IsDesigned = false;

		#endregion
		#region Navigation Properties
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnore]
		[SoapIgnore]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_PatchCord_Scanner", "Scanner")]
		public Scanner Scanner
		{
			get
			{
				// Value is null when the relationship has not been loaded, even if a scanner
				// exists in the database.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_PatchCord_Scanner", "Scanner").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_PatchCord_Scanner", "Scanner").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMemberAttribute()]
		public EntityReference<Scanner> ScannerReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_PatchCord_Scanner", "Scanner");
			}
			set
			{
				// A null assignment is ignored, so the existing reference object is kept.
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Scanner>("ServerLogic.FK_PatchCord_Scanner", "Scanner", value);
				}
			}
		}

        /// <summary>
        /// Follows the ShouldSerialize naming pattern and returns false, so Scanner is skipped by
        /// serializers that honor that pattern.
        /// </summary>
        public bool ShouldSerializeScanner()
        {
            return false;
        }
		
		/// <summary>
		/// Yields the scanner id without loading the scanner when the reference's EntityKey is
		/// known. For example, a key value of 17 is turned into a string and parsed back to 17.
		/// </summary>
		[DataMemberAttribute()]
		public int? ScannerID
		{
			get
			{
				if (this.ScannerReference.EntityKey != null)
					return int.Parse(this.ScannerReference.EntityKey.EntityKeyValues[0].Value.ToString());

				// Falls back to a loaded Scanner when no key is present, as for a scanner attached
				// in memory but not yet saved.
				if (this.Scanner != null)
					return this.Scanner.EquipID;
				
				return null;
			}
		}
		#endregion

		public PatchCord()
		{
			// Stamps the UTC creation time, which OnDeserialized below resets again.
			m_timestamp = DateTime.Now.ToUniversalTime();
		}

		/// <summary>
		/// applies to pp - cc pc
		/// </summary>
		public SmartPanelPort PortPP
		{
			// Port1 is checked before Port2, so if both panels are of type PP, Port1 is returned.
			// If neither is, the result is null.
			get
			{
				if (Port1 == null)
					WebEntities.LoadReference(Port1Reference);
				if (Port2 == null)
					WebEntities.LoadReference(Port2Reference);

				SmartPanelPort smPort = Port1 as SmartPanelPort;
				if (smPort.GetSmartPanel().PanelType == (int)ScannerPortType.PP)
					return smPort;

				smPort = Port2 as SmartPanelPort;
				if (smPort.GetSmartPanel().PanelType == (int)ScannerPortType.PP)
					return smPort;

				return null;
			}
		}
		/// <summary>
		/// applies to pp - cc pc
		/// </summary>
		public SmartPanelPort PortCC
		{
			// Same lookup as PortPP, matched against the CC panel type.
			get
			{
				if (Port1 == null)
					WebEntities.LoadReference(Port1Reference);
				if (Port2 == null)
					WebEntities.LoadReference(Port2Reference);

				SmartPanelPort smPort = Port1 as SmartPanelPort;
				if (smPort.GetSmartPanel().PanelType == (int)ScannerPortType.CC)
					return smPort;

				smPort = Port2 as SmartPanelPort;
				if (smPort.GetSmartPanel().PanelType == (int)ScannerPortType.CC)
					return smPort;

				return null;
			}
		}

		/// <summary>
		/// Both Attached and DetachedWO count as attached; AttachedWO does not.
		/// </summary>
		public bool Attached
		{
			get { return Status == (byte)ConnectionStatus.Attached || Status == (byte)ConnectionStatus.DetachedWO; }
		}
		/// <summary>
		/// With Status Attached, IsConnected false and IsDesigned true, the cord is Missing. Any
		/// other combination of the two flags makes Missing false.
		/// </summary>
		public bool Missing
		{
			get { return Attached && !IsConnected && IsDesigned; }
		}
		public bool Patched
		{
			// Connected and designed. When attached, exactly one of Missing, Patched and Detected
			// holds, except when both flags are false.
			get { return Attached && IsConnected && IsDesigned; }
		}
		public bool Detected
		{
			// Connected without being designed, meaning the cord was found but not planned.
			get { return Attached && IsConnected && !IsDesigned; }
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			m_timestamp = DateTime.Now.ToUniversalTime();
		}



		/// <summary>
		/// Looks the cord up by id through PortConnectionManager.
		/// </summary>
		public static PatchCord GetPatchCord(int pcId, WebEntities context)
		{
			return PortConnectionManager.GetPatchCord(pcId);
		}

		/// <summary>
		/// Both modes change nothing beyond one step: the scanner path only queues a command and
		/// leaves IsDesigned as it is, and the local path only sets the flag.
		/// </summary>
		public void Design(bool isDesign, bool isScannerCommand)
		{
			if (isScannerCommand)
			{
				// Each port reference must be loaded before its RackEquipmentReference, since that
				// reference is reached through Port1 and Port2.
				WebEntities.LoadReference(Port1Reference);
				WebEntities.LoadReference(Port2Reference);
				WebEntities.LoadReference(Port1.RackEquipmentReference);
				WebEntities.LoadReference(Port2.RackEquipmentReference);
				if ((Port1.RackEquipment != null) && (Port2.RackEquipment != null))
				{
					// Both ends are cast to SmartPanelPort, so the scanner path assumes both ports
					// sit on smart panels.
					WebEntities.LoadReference((Port1 as SmartPanelPort).GetSmartPanel().ScannerPortReference);
					WebEntities.LoadReference((Port2 as SmartPanelPort).GetSmartPanel().ScannerPortReference);
					WebEntities.LoadReference(ScannerReference);
					// Arguments are the PP scanner port number, the CC scanner port number, the PP
					// port number, the CC port number and the design flag.
					DesignPatchCordCommand cmd = new DesignPatchCordCommand(PortPP.GetSmartPanel().ScannerPort.PortNum, PortCC.GetSmartPanel().ScannerPort.PortNum,
                                                    PortPP.PortNum, PortCC.PortNum, isDesign);
					// Queued only when the scanner is loaded; otherwise the call silently does
					// nothing.
					if (this.Scanner != null)
						ScannerManager.Instance.AddCommand(cmd, this.Scanner.EquipID);
				}
			}
			else
				IsDesigned = isDesign;
		}

        /// <summary>
        /// Returns an empty string when either end is missing. Otherwise it gives the category
        /// label, then a PP description and a CC description separated by ", ".
        /// </summary>
        public override string GetPcTrapDetails()
        {
            
            // Loads each end's parent before the loop below reads RackEquipment.
            PortCC.LoadParent();
            PortPP.LoadParent();
            StringBuilder sb = new StringBuilder();

            if (this.Port1 != null && this.Port2 != null)
            {
                sb.Append(Helper.GetEnumValueName(AlarmsCategory.PatchCord) + ": ");

                // With known equipment, each end reads as its side label, the smart-panel label,
                // the quoted equipment name, the default-port label and the port number, for
                // example side 'name' port 5 in translated words.
                if (PortPP.RackEquipment != null)
                    sb.AppendFormat("{0} {1} '{2}' {3} {4}", Helper.GetEnumValueName(ScannerPortType.PP),
                        Helper.GetEnumValueName(EquipmentType.SmartPanel),
                        PortPP.RackEquipment.EquipName, Helper.GetEnumValueName(EquipPortType.DefaultPort), PortPP.PortNum);
                else
                    sb.AppendFormat(TranslationManager.GetTrap("Trap_PC_UknownPort"), PortPP.PortNum, Helper.GetEnumValueName(ScannerPortType.PP));

                sb.Append(", ");

                if (PortCC.RackEquipment != null)
                    sb.AppendFormat("{0} {1} '{2}' {3} {4}", Helper.GetEnumValueName(ScannerPortType.CC), Helper.GetEnumValueName(EquipmentType.SmartPanel),
                        PortCC.RackEquipment.EquipName, Helper.GetEnumValueName(EquipPortType.DefaultPort), PortCC.PortNum);
                else
                    sb.AppendFormat(TranslationManager.GetTrap("Trap_PC_UknownPort"), PortCC.PortNum, Helper.GetEnumValueName(ScannerPortType.CC));
            }
            return sb.ToString();
        }

	}
}
