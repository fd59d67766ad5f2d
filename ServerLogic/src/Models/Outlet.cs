/*
 * Models a network outlet as a Location with optional cable details, a description, a marked
 * number and a security level. Each property setter wraps StructuralObject.SetValidValue between
 * ReportPropertyChanging and ReportPropertyChanged so the Entity Framework change tracker records
 * edits. After data-contract deserialization, an outlet not yet stored has its Type forced to the
 * outlet location type. Port exposes the first related port as an OutletPort, and
 * GetOutletTrapDetails builds its text only when that port exists.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Data.Objects.DataClasses;
using System.ComponentModel;
using CommonServersLib.Translations;
using CommonServersLib;

namespace ServerLogic.Models
{
	[DataContract(IsReference = true), Serializable()]
	[EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="Outlet")]
	public partial class Outlet : Location
	{
		/// <summary>
		/// Create a new Outlet object.
		/// </summary>
		/// <param name="locationID">Initial value of the LocationID property.</param>
		/// <param name="name">Initial value of the Name property.</param>
		/// <param name="type">Initial value of the Type property.</param>
		/// <param name="sequentialNum">Initial value of the SequentialNum property.</param>
		public static Outlet CreateOutlet(global::System.Int32 locationID, global::System.String name, global::System.Int32 type, global::System.Int32 sequentialNum)
		{
			// Sets only the four required values; every nullable property keeps its null default
			// until assigned.
			Outlet outlet = new Outlet();
			outlet.LocationID = locationID;
			outlet.Name = name;
			outlet.Type = type;
			outlet.SequentialNum = sequentialNum;
			return outlet;
		}
		#region Primitive Properties
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public global::System.Nullable<global::System.Int32> CableType
		{
			get
			{
				return this._CableType;
			}
			set
			{
				// Changing must come before the assignment and Changed after it, so the change
				// tracker can snapshot the old value and then mark the property modified.
				this.ReportPropertyChanging("CableType");
				this._CableType = StructuralObject.SetValidValue(value, "CableType");
				this.ReportPropertyChanged("CableType");
			}
		}
		/// <summary>
		/// Null means no cable type was recorded; the column is nullable per the IsNullable=true
		/// attribute.
		/// </summary>
		private global::System.Nullable<global::System.Int32> _CableType = default(global::System.Nullable<global::System.Int32>);
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public global::System.Nullable<global::System.Int32> CableColor
		{
			get
			{
				return this._CableColor;
			}
			set
			{
				this.ReportPropertyChanging("CableColor");
				// The nullable-int overload of SetValidValue passes the value through, null
				// included.
				this._CableColor = StructuralObject.SetValidValue(value, "CableColor");
				this.ReportPropertyChanged("CableColor");
			}
		}
		private global::System.Nullable<global::System.Int32> _CableColor = default(global::System.Nullable<global::System.Int32>);
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public global::System.Nullable<global::System.Double> CableLength
		{
			get
			{
				return this._CableLength;
			}
			set
			{
				this.ReportPropertyChanging("CableLength");
				this._CableLength = StructuralObject.SetValidValue(value, "CableLength");
				this.ReportPropertyChanged("CableLength");
			}
		}
		private global::System.Nullable<global::System.Double> _CableLength = default(global::System.Nullable<global::System.Double>);
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public global::System.String Description
		{
			get
			{
				return this._Description;
			}
			set
			{
				this.ReportPropertyChanging("Description");
				// The true argument is isNullable, so a null description is accepted rather than
				// raising a constraint error.
				this._Description = StructuralObject.SetValidValue(value, true, "Description");
				this.ReportPropertyChanged("Description");
			}
		}
		private global::System.String _Description = default(global::System.String);
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public global::System.Nullable<global::System.Int32> SecurityLevel
		{
			get
			{
				return this._SecurityLevel;
			}
			set
			{
				this.ReportPropertyChanging("SecurityLevel");
				this._SecurityLevel = StructuralObject.SetValidValue(value, "SecurityLevel");
				this.ReportPropertyChanged("SecurityLevel");
			}
		}
		private global::System.Nullable<global::System.Int32> _SecurityLevel = default(global::System.Nullable<global::System.Int32>);
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public global::System.String MarkedNum
		{
			get
			{
				return this._MarkedNum;
			}
			set
			{
				this.ReportPropertyChanging("MarkedNum");
				// Nullable like Description, so clearing the marked number with null is allowed.
				this._MarkedNum = StructuralObject.SetValidValue(value, true, "MarkedNum");
				this.ReportPropertyChanged("MarkedNum");
			}
		}
		private global::System.String _MarkedNum = default(global::System.String);

		#endregion

		/// <summary>
		/// Runs after the serializer has filled the object. A LocationID of 0 marks an outlet that
		/// has not been stored yet, so its Type is overwritten whatever the caller sent. Stored
		/// outlets keep their deserialized Type.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			// Force the desired type after Manual deserialization/new
			if (this.LocationID == 0)
				this.Type = (int)LocationType.Outlet;
		}

		/// <summary>
		/// Returns null when Ports is empty or when its first element is not an OutletPort. The
		/// order of Ports is not set here, so with several ports the first one enumerated wins.
		/// </summary>
		public OutletPort Port
		{
			get
			{
				return Ports.FirstOrDefault() as OutletPort;
			}
		}

		/// <summary>
		/// Get outlet details of the format X, Security level: low:
		/// </summary>
		public string GetOutletTrapDetails()
		{
			// With no port, the result is the empty string even when Name is set.
			if (this.Port != null)
			{
				// For Name "A1" with a security level, the result is "A1", a space, ", ", the
				// translated label, ": " and the lower-cased enum name. With no security level it
				// is "A1" plus a trailing space.
				return this.Name + " " + (this.SecurityLevel.HasValue ? ", " + Helper.GetStringName("SecurityLevel") + ": " +
					Helper.GetEnumValueName((SecurityLevel)this.SecurityLevel.Value).ToLower() : "");
			}

			return "";
		}
	}
}
