/*
 * Holds a General row, keyed by Id, with a DB version string, an optional retry period and a
 * license byte array, and adds license status for serialized clients. SiteState and LocalState
 * carry no EdmScalarProperty attribute; GetGeneral loads the row and fills them from the license
 * that LicensingManager returns. IsDashboardEnabled, IsDataCenterEnabled and IsServerOnlineMode
 * are recomputed from LicensingManager on every read. Timestamp records, in UTC, when the instance
 * was constructed or deserialized.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using ServerLogic.SiteLicenseService;


namespace ServerLogic.Models
{
    /// <summary>
    /// Metadata class
    /// </summary>
    [DataContract(IsReference=true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="General")]
    public class General : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new General object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        public static General CreateGeneral(int id)
        {
            return new General
            {
                Id = id
            }
        ;
        }
    
        #endregion
        #region Primitive Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Key guard: re-assigning the current Id raises no notifications.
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
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public string DBVersion
        {
            get
            {
                return _DBVersion;
            }
            set
            {
                ReportPropertyChanging("DBVersion");
                _DBVersion = StructuralObject.SetValidValue(value, true, "DBVersion");
                ReportPropertyChanged("DBVersion");
            }
        }
        private string _DBVersion;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<int> RetryPeriod
        {
            get
            {
                return _RetryPeriod;
            }
            set
            {
                ReportPropertyChanging("RetryPeriod");
                _RetryPeriod = StructuralObject.SetValidValue(value, "RetryPeriod");
                ReportPropertyChanged("RetryPeriod");
            }
        }
        private Nullable<int> _RetryPeriod;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public byte[] License
        {
            get
            {
                return StructuralObject.GetValidValue(_License);
            }
            set
            {
                ReportPropertyChanging("License");
                // Passing true declares the column nullable, so a null license is accepted and
                // stored.
                _License = StructuralObject.SetValidValue(value, true, "License");
                ReportPropertyChanged("License");
            }
        }
        private byte[] _License;
        
        [DataMember()]
        public LicenseResponseResult SiteState
        {
            get { return m_siteState; }
            set { m_siteState = value; }
        }
        /// <summary>
        /// Starts as NAckNoLicense, so a General created in code reports no license until
        /// GetGeneral sets the state. On deserialization, the serialized value is used instead.
        /// </summary>
        private LicenseResponseResult m_siteState = LicenseResponseResult.NAckNoLicense;

        [DataMember()]
        public LicenseLocalResult LocalState
        {
            get { return m_localState; }
            set { m_localState = value; }
        }
        private LicenseLocalResult m_localState;

        [DataMember()]
        public bool IsDashboardEnabled
        {
            get
            {
                // The key is fetched twice per read. The result is true only when the key is
                // neither null nor empty, so either case gives false.
                return !(LicensingManager.Instance.GetDashboardKey() == null || LicensingManager.Instance.GetDashboardKey() == "");
            }
            // The empty setter lets the data-contract serializer handle this member on
            // deserialization. Any incoming value is discarded, and the getter keeps answering
            // from LicensingManager.
            set { }
        }

        [DataMember()]
        public bool IsDataCenterEnabled
        {
            get
            {
                return !(LicensingManager.Instance.GetDataCenterKey() == null || LicensingManager.Instance.GetDataCenterKey() == "");
            }
            set { }
        }

        /// <summary>
        /// Has no DataMember attribute, so it is not part of the data contract. A deserialized
        /// instance gets a fresh value from OnDeserialized.
        /// </summary>
        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        private DateTime m_timestamp;

        [DataMember()]
        public bool IsServerOnlineMode
        {
            get
            {
                return LicensingManager.Instance.IsServerOnlineMode();
            }
            set { }
        }

        #endregion
        public General()
            : base()
        {
            // Records the construction time in UTC.
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Data-contract deserialization does not run the constructor, so this callback sets
        /// Timestamp on received objects. It uses the moment of deserialization, not the sender's
        /// creation time.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            m_timestamp = System.DateTime.Now.ToUniversalTime();
        }

        public static General GetGeneral(int id, WebEntities context)
        {
            // Returns the General whose key equals id, or null when there is none. Because Id is
            // the key, at most one row matches.
            General g = context.General.FirstOrDefault(a => a.Id == id);
            // License status comes from LicensingManager, not from the stored row, so SiteState
            // and LocalState reflect the current license each time this runs.
            ServerLicense license = LicensingManager.Instance.GetOldLicense();
            if (license == null)
            {
                // Without a license, both states are set to their no-license values, matching
                // SiteState's field default.
                g.SiteState = LicenseResponseResult.NAckNoLicense;
                g.LocalState = LicenseLocalResult.NoLicense;
            }
            else
            {
                g.SiteState = license.Result;
                g.LocalState = license.LocalResult;
            }
        
            return g;
        }
    }
}
