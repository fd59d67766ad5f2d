#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;

namespace ServerLogic.Models
{
    #region Entities
    
    /// <summary>
    /// One MAC/IP pair found by discovery, linked to every port it was seen behind.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="MacIp")]
    public partial class MacIp : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Primitive Properties
        
        /// <summary>
        /// Key, given by the database.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 ID
        {
            get
            {
                return _ID;
            }
            set
            {
                if (_ID != value)
                {
                    OnIDChanging(value);
                    ReportPropertyChanging("ID");
                    _ID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ID");
                    ReportPropertyChanged("ID");
                    OnIDChanged();
                }
            }
        }
        private global::System.Int32 _ID;
        partial void OnIDChanging(global::System.Int32 value);
        partial void OnIDChanged();
    
        /// <summary>
        /// IP address; may be null when only the MAC is known.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String IP
        {
            get
            {
                return _IP;
            }
            set
            {
                OnIPChanging(value);
                ReportPropertyChanging("IP");
                _IP = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "IP");
                ReportPropertyChanged("IP");
                OnIPChanged();
            }
        }
        private global::System.String _IP;
        partial void OnIPChanging(global::System.String value);
        partial void OnIPChanged();
    
        /// <summary>
        /// MAC address, stored lower-case by discovery.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Mac
        {
            get
            {
                return _Mac;
            }
            set
            {
                OnMacChanging(value);
                ReportPropertyChanging("Mac");
                _Mac = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Mac");
                ReportPropertyChanged("Mac");
                OnMacChanged();
            }
        }
        private global::System.String _Mac;
        partial void OnMacChanging(global::System.String value);
        partial void OnMacChanged();

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// Ports the pair was seen behind: the switch port and the ports of its channel.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ServerLogic", "MacIpsToPorts", "Port")]
        public global::System.Data.Objects.DataClasses.EntityCollection<Port> Ports
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Port>("ServerLogic.MacIpsToPorts", "Port");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Port>("ServerLogic.MacIpsToPorts", "Port", value);
                }
            }
        }

        #endregion
    }

    #endregion

    public partial class MacIp
    {
        #region constructors

        public MacIp()
        {
        }

        /// <summary>
        /// A new pair, not yet linked to any port.
        /// </summary>
        public MacIp(string ip, string mac)
        {
            IP = ip;
            Mac = mac;
        }

        #endregion

        #region methods

        /// <summary>
        /// The pair with its ports; null when no row has this id.
        /// </summary>
        public static MacIp GetMacIp(int id, WebEntities context)
        {
            return context.MacIps.Include("Ports").FirstOrDefault(mi => mi.ID == id);
        }

        /// <summary>
        /// Every pair found by discovery, ordered by IP.
        /// </summary>
        public static List<MacIp> GetMacIps()
        {
            using (var wrapper = new WebEntityWrapper())
            {
                return wrapper.Context.MacIps.OrderBy(mi => mi.IP).ToList();
            }
        }

        /// <summary>
        /// Without ports, deletes the pair and its links to all ports; with ports, removes only its
        /// links to those ports and keeps the row (rows left with no port are deleted at the end
        /// of a discovery). Saves at once, in the thread's shared context.
        /// </summary>
        public void DeleteMacIp(List<Port> ports = null)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;

                // Loaded by key, so the tracked instance is used when this pair is already in the
                // thread's context; its ports are included so that the links are removed too.
                MacIp macIp = context.MacIps.Include("Ports").FirstOrDefault(mi => mi.ID == ID);
                if (macIp == null)
                    return;

                if (ports == null)
                {
                    context.DeleteObject(macIp);
                    ChangeMonitor.Instance.SetChange(context, macIp, ChangeStatus.Delete);
                }
                else
                {
                    foreach (Port port in macIp.Ports.Where(p => ports.Any(rp => rp.PortId == p.PortId)).ToList())
                    {
                        macIp.Ports.Remove(port);
                        ChangeMonitor.Instance.SetChange(context, port);
                    }
                    ChangeMonitor.Instance.SetChange(context, macIp);
                }

                context.SaveChanges();
            }
        }

        #endregion
    }
    
}

#pragma warning restore 1591
