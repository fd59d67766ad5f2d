/*
 * Defines an Entity Framework entity for a postal address, with map and coordinate data, that can
 * be sent over a data contract. Each scalar property wraps a private field, and its setter
 * brackets the assignment with ReportPropertyChanging and ReportPropertyChanged so the context's
 * change tracker sees the edit. The Location navigation property and its reference are both
 * resolved through the entity's RelationshipManager, using the relationship name
 * FK_Address_Location. Static helpers build the entity key for an ID and use it to fetch an
 * address from a caller-supplied ObjectContext, which throws when no such row exists.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Web;
using System.Xml.Serialization;
using CommonServersLib.Translations;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Data.Objects.DataClasses;
using System.Data.Objects;

namespace ServerLogic.Models
{
    /// <summary>
    /// With IsReference = true, the data contract serializer keeps object identity, so an address
    /// reached twice in one graph, or through a cycle with Location, is written once and then
    /// referenced.
    /// </summary>
    [Serializable]
    [EdmEntityType(NamespaceName = "ServerLogic", Name = "Address")]
    [DataContract(IsReference = true)]
    public class Address : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Only the key is set here; all string, coordinate and navigation values start as null
        /// until assigned.
        /// </summary>
        public static Address CreateAddress(Int32 addressID)
        {
            return new Address
                   {
                       AddressID = addressID
                   };
        }

        private Int32 _AddressID;

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public Int32 AddressID
        {
            get
            {
                return _AddressID;
            }
            set
            {
                // Only the key setter skips notification when the value is unchanged; every other
                // setter below reports a change even when the same value is assigned again.
                if (_AddressID != value)
                {
                    ReportPropertyChanging("AddressID");
                    // Assigning a new key to an entity the context already tracks makes Entity
                    // Framework reject the change, so keys are normally set only before attaching
                    // or adding.
                    _AddressID = StructuralObject.SetValidValue(value, "AddressID");
                    ReportPropertyChanged("AddressID");
                }
            }
        }

        private String _Country;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public String Country
        {
            get
            {
                return _Country;
            }
            set
            {
                // The Changing call must come before the field write and the Changed call after
                // it, because the tracker reads the original value between the two.
                ReportPropertyChanging("Country");
                // The true argument allows null, matching IsNullable = true on the attribute;
                // passing false would make a null assignment throw instead of storing it.
                _Country = StructuralObject.SetValidValue(value, true, "Country");
                ReportPropertyChanged("Country");
            }
        }

        private String _City;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public String City
        {
            get
            {
                return _City;
            }
            set
            {
                ReportPropertyChanging("City");
                _City = StructuralObject.SetValidValue(value, true, "City");
                ReportPropertyChanged("City");
            }
        }

        private String _State;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public String State
        {
            get
            {
                return _State;
            }
            set
            {
                ReportPropertyChanging("State");
                _State = StructuralObject.SetValidValue(value, true, "State");
                ReportPropertyChanged("State");
            }
        }

        private String _Street;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public String Street
        {
            get
            {
                return _Street;
            }
            set
            {
                ReportPropertyChanging("Street");
                _Street = StructuralObject.SetValidValue(value, true, "Street");
                ReportPropertyChanged("Street");
            }
        }

        private String _Number;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public String Number
        {
            get
            {
                return _Number;
            }
            set
            {
                ReportPropertyChanging("Number");
                _Number = StructuralObject.SetValidValue(value, true, "Number");
                ReportPropertyChanged("Number");
            }
        }

        private String _PoBox;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public String PoBox
        {
            get
            {
                return _PoBox;
            }
            set
            {
                ReportPropertyChanging("PoBox");
                _PoBox = StructuralObject.SetValidValue(value, true, "PoBox");
                ReportPropertyChanged("PoBox");
            }
        }

        private String _ZipCode;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public String ZipCode
        {
            get
            {
                return _ZipCode;
            }
            set
            {
                ReportPropertyChanging("ZipCode");
                _ZipCode = StructuralObject.SetValidValue(value, true, "ZipCode");
                ReportPropertyChanged("ZipCode");
            }
        }

        private String _MapUrl;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public String MapUrl
        {
            get
            {
                return _MapUrl;
            }
            set
            {
                ReportPropertyChanging("MapUrl");
                _MapUrl = StructuralObject.SetValidValue(value, true, "MapUrl");
                ReportPropertyChanged("MapUrl");
            }
        }

        private Nullable<Double> _Latitude;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<Double> Latitude
        {
            get
            {
                return _Latitude;
            }
            set
            {
                // Coordinates are nullable doubles, so an address with no geocoding keeps null
                // here rather than 0, and 0 remains a real latitude.
                ReportPropertyChanging("Latitude");
                _Latitude = StructuralObject.SetValidValue(value, "Latitude");
                ReportPropertyChanged("Latitude");
            }
        }

        private Nullable<Double> _Longitude;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<Double> Longitude
        {
            get
            {
                return _Longitude;
            }
            set
            {
                ReportPropertyChanging("Longitude");
                _Longitude = StructuralObject.SetValidValue(value, "Longitude");
                ReportPropertyChanged("Longitude");
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Address_Location", "Location")]
        public Location Location
        {
            get
            {
                // Returns null when no Location is related or when the reference has not been
                // loaded yet; reading it does not load it.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Location>("ServerLogic.FK_Address_Location", "Location").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Location>("ServerLogic.FK_Address_Location", "Location").Value = value;
            }
        }

        /// <summary>
        /// Exposes the EntityReference itself so callers can call Load, check IsLoaded or read its
        /// EntityKey without fetching the Location.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public global::System.Data.Objects.DataClasses.EntityReference<Location> LocationReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Location>("ServerLogic.FK_Address_Location", "Location");
            }
            set
            {
                // A null value is ignored and leaves the existing reference in place; a non-null
                // value is attached through InitializeRelatedReference, which lets a deserialized
                // reference be restored.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Location>("ServerLogic.FK_Address_Location", "Location", value);
                }
            }
        }

        /// <summary>
        /// XmlSerializer reads ShouldSerializeX methods by name, so returning false keeps Location
        /// out of XML output, along with the XmlIgnore attribute; the data contract serializer is
        /// not affected and still writes the DataMember.
        /// </summary>
        public bool ShouldSerializeLocation()
        {
            return false;
        }

        public static System.Data.EntityKey BuildEntityKey(int addressId)
        {
            // The entity set name and key property name must match the model, or the key will not
            // find any Address.
            return WebEntities.BuildEntityKey(addressId, "WebEntities.Addresses", "AddressID");
        }

        public static Address GetAddressById(int addressId, System.Data.Objects.ObjectContext context)
        {
            object o;
            var key = BuildEntityKey(addressId);

            // TryGetObjectByKey returns an entity already in the context if there is one, and
            // otherwise queries the store; it returns false rather than throwing when neither
            // holds the key.
            if (!context.TryGetObjectByKey(key, out o))
                throw new InvalidOperationException(string.Format(TranslationManager.GetException("Address_NotExists"), addressId));

            return (Address)o;
        }
    }
}
