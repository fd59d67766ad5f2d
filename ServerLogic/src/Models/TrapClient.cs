/*
 * Records a trap recipient: an IP, an enabled flag, and a filter stored as a byte array in
 * Filtering. Filter converts between that array and a TrapClientFilter on every access. Timestamp
 * is set to the current UTC time both on construction and after deserialization. GetTrapClient
 * looks a client up by Id in the caller's context.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    [Serializable]
    [EdmEntityType(NamespaceName = "ServerLogic", Name = "TrapClient")]
    [DataContract(IsReference = true)]
    public class TrapClient : EntityObject
    {
        /// <summary>
        /// Builds an unsaved client. Filtering stays null and Timestamp is set by the constructor.
        /// </summary>
        public static TrapClient CreateTrapClient(int id, String ip, bool isEnabled)
        {
            return new TrapClient
            {
                Id = id,
                Ip = ip,
                IsEnabled = isEnabled
            };
        }

        #region Primitive Properties
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public int Id
        {
            get { return _Id; }
            set
            {
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private int _Id;

        /// <summary>
        /// Non-nullable column: the setter passes false as the nullable flag, so assigning null
        /// makes SetValidValue throw.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Ip
        {
            get { return _Ip; }
            set
            {
                ReportPropertyChanging("Ip");
                _Ip = StructuralObject.SetValidValue(value, false, "Ip");
                ReportPropertyChanged("Ip");
            }
        }
        private string _Ip;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                ReportPropertyChanging("IsEnabled");
                _IsEnabled = StructuralObject.SetValidValue(value, "IsEnabled");
                ReportPropertyChanged("IsEnabled");
            }
        }
        private bool _IsEnabled;

        /// <summary>
        /// The property is internal, but its DataMember attribute still puts it in the data
        /// contract next to Filter. Null means that no filter is stored.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        internal byte[] Filtering
        {
            get
            {
                return StructuralObject.GetValidValue(_Filtering);
            }
            set
            {
                this.ReportPropertyChanging("Filtering");
                _Filtering = StructuralObject.SetValidValue(value, true, "Filtering");
                this.ReportPropertyChanged("Filtering");
            }
        }
        private byte[] _Filtering;

        /// <summary>
        /// in UTC
        /// </summary>
        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }
        DateTime m_timestamp;

        /// <summary>
        /// The getter always decodes Filtering again; the setter serializes the filter into
        /// Filtering, so what is assigned is what is read back and saved.
        /// </summary>
        [DataMember]
        public TrapClientFilter Filter
        {
            get
            {
                return TrapClientFilter.DeserializeFilter(this.Filtering);
            }
            set
            {
                this.Filtering = value != null ? value.SerializeFilter() : null;
            }
        }

        #endregion

        /// <summary>
        /// Stamps creation time in UTC; OnDeserialized replaces it, so a received client shows when
        /// it was rebuilt.
        /// </summary>
        public TrapClient()
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            this.m_timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Returns null when no client has the id; it uses the caller's context, so the result is
        /// tracked there.
        /// </summary>
        public static TrapClient GetTrapClient(int id, WebEntities context)
        {
            return context.TrapClients.FirstOrDefault(t => t.Id == id);
        }
    }
}
