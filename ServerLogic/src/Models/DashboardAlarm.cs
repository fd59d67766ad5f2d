/*
 * Entity Framework entity for a dashboard alarm record. It holds a key, a required message text, a
 * creation time, an integer send status and optional parameter text, with no behavior beyond
 * change-tracked setters and a factory. Each setter brackets its assignment with
 * ReportPropertyChanging and ReportPropertyChanged, and SetValidValue enforces the nullability
 * declared on the attribute.
 */
using System;

namespace ServerLogic.Models
{ 
    /// <summary>
    /// DataContract with IsReference keeps object identity if the same alarm appears more than once
    /// in a serialized graph.
    /// </summary>
    [Serializable]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "DashboardAlarm")]
    [System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    public class DashboardAlarm : global::System.Data.Objects.DataClasses.EntityObject
    {
        private global::System.Int32 _Id;
        private global::System.String _Message;
        private global::System.DateTime _CreateDate;
        private global::System.Int32 _SendStatus;
        private global::System.String _Parameters;

        /// <summary>
        /// Fills the four required values; Parameters is left null, which its nullable mapping
        /// allows.
        /// </summary>
        public static DashboardAlarm CreateDashboardAlarm(global::System.Int32 id, global::System.String message, global::System.DateTime createDate, global::System.Int32 sendStatus)
        {
            return new DashboardAlarm
            {
                Id = id,
                Message = message,
                CreateDate = createDate,
                SendStatus = sendStatus
            };
        }

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Id
        {
            get { return _Id; }
            set
            {
                // Notifications fire only when the key value actually differs.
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
        public global::System.String Message
        {
            get { return _Message; }
            set
            {
                ReportPropertyChanging("Message");
                // Passing false rejects a null Message, matching the non-nullable column.
                _Message = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Message");
                ReportPropertyChanged("Message");
            }
        }

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime CreateDate
        {
            get { return _CreateDate; }
            set
            {
                ReportPropertyChanging("CreateDate");
                _CreateDate = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "CreateDate");
                ReportPropertyChanged("CreateDate");
            }
        }

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 SendStatus
        {
            get { return _SendStatus; }
            set
            {
                // Any int is accepted; no set of allowed values is checked here.
                ReportPropertyChanging("SendStatus");
                _SendStatus = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SendStatus");
                ReportPropertyChanged("SendStatus");
            }
        }

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Parameters
        {
            get { return _Parameters; }
            set
            {
                ReportPropertyChanging("Parameters");
                // Passing true allows Parameters to be null.
                _Parameters = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Parameters");
                ReportPropertyChanged("Parameters");
            }
        }

        /// <summary>
        /// Parameterless constructor used by the factory's object initializer.
        /// </summary>
        public DashboardAlarm()
        {
        }
    }
}
