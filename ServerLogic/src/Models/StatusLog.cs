/*
 * Records one status message with an optional timestamp as an Entity Framework entity. Its setters
 * report each change to the tracker, and SetValidValue enforces each column's nullability.
 * CreateStatusLog sets the key and the required message, GetStatusLog finds a row by key, and the
 * timestamp gets a default both at construction and after deserialization.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ServerLogic.Models
{
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="StatusLog")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class StatusLog : EntityObject
    {
        /// <summary>
        /// Timestamp is not a parameter because the constructor has already set it to the current
        /// UTC time.
        /// </summary>
        public static StatusLog CreateStatusLog(int statusLogID, string message)
        {
            return new StatusLog
            {
                StatusLogID = statusLogID,
                Message = message
            };
        }
    
        private int _StatusLogID;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int StatusLogID
        {
            get
            {
                return _StatusLogID;
            }
            set
            {
                // Assigning the key its current value is skipped, so no change is reported.
                if (_StatusLogID != value)
                {
                    this.ReportPropertyChanging("StatusLogID");
                    _StatusLogID = StructuralObject.SetValidValue(value, "StatusLogID");
                    this.ReportPropertyChanged("StatusLogID");
                }
            }
        }
    
        private string _Message;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                this.ReportPropertyChanging("Message");
                // A null message throws here, because the column is declared non-nullable.
                _Message = StructuralObject.SetValidValue(value, false, "Message");
                this.ReportPropertyChanged("Message");
            }
        }
    
        private Nullable<System.DateTime> _Timestamp;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<System.DateTime> Timestamp
        {
            get
            {
                return _Timestamp;
            }
            set
            {
                this.ReportPropertyChanging("Timestamp");
                _Timestamp = StructuralObject.SetValidValue(value, "Timestamp");
                this.ReportPropertyChanged("Timestamp");
            }
        }

        /// <summary>
        /// Unlike SmtpConfig, Timestamp here is a mapped column. A timestamp missing from
        /// deserialized data is filled with the receiver's current UTC time.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (!this.Timestamp.HasValue)
                this.Timestamp = DateTime.Now.ToUniversalTime();
        }

        public StatusLog()
        {
            // This goes through the setter, so the default is reported as a change; any later
            // assignment, or the value read from a row (null included), replaces it.
            this.Timestamp = DateTime.Now.ToUniversalTime();
        }

        public static StatusLog GetStatusLog(int statusLogId, WebEntities context)
        {
            // Returns null when no row has the given key.
            return context.StatusLogs.FirstOrDefault(l => l.StatusLogID == statusLogId);
        }
    }
}
