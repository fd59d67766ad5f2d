/*
 * Entity Framework entity pairing a numeric id with a required name and an IsCritical flag, with
 * change-tracked setters and a factory that fills all three.
 */
using System;

namespace ServerLogic.Models
{
	[Serializable]
	[global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "DashboardAlarmsDictionary")]
	[System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
	public class DashboardAlarmsDictionary : global::System.Data.Objects.DataClasses.EntityObject
	{
		private global::System.Int32 _Id;
		private global::System.String _Name;
		private global::System.Boolean _IsCritical;

		/// <summary>
		/// Sets every mapped property, so the result is complete before it is added to a context.
		/// </summary>
		public static DashboardAlarmsDictionary CreateDashboardAlarmsDictionary(global::System.Int32 id, global::System.String name, global::System.Boolean isCritical)
		{
			return new DashboardAlarmsDictionary
			{
				Id = id,
				Name = name,
                IsCritical = isCritical
			};
		}

		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
		[System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 Id
		{
			get { return _Id; }
			set
			{
				// The key setter notifies only on an actual change.
				if (_Id != value)
				{
					ReportPropertyChanging("Id");
					_Id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
					ReportPropertyChanged("Id");
				}
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
		[System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String Name
		{
			get { return _Name; }
			set
			{
				ReportPropertyChanging("Name");
				// The false argument rejects a null Name.
				_Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
				ReportPropertyChanged("Name");
			}
		}

		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
		[System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Boolean IsCritical
		{
			get { return _IsCritical; }
			set
			{
				// A plain non-nullable bool, so SetValidValue passes it through unchanged.
				ReportPropertyChanging("IsCritical");
				_IsCritical = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "IsCritical");
				ReportPropertyChanged("IsCritical");
			}
		}

		public DashboardAlarmsDictionary()
		{
		}
	}
}
