/*
 * Maps a Domain row for Entity Framework's ObjectContext: an integer key ID, a required
 * DomainName, and the User entities linked through the FK_User_Domain association. Scalar setters
 * wrap each store in ReportPropertyChanging and ReportPropertyChanged so the change tracker sees
 * the edit. The navigation property delegates entirely to the RelationshipManager, so the class
 * keeps no relationship state of its own.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ServerLogic.Models
{
    /// <summary>
    /// Metadata class
    /// </summary>
    [DataContract(IsReference=true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="Domain")]
    public class Domain : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Domain object.
        /// </summary>
        /// <param name="id">Initial value of the ID property.</param>
        /// <param name="domainName">Initial value of the DomainName property.</param>
        public static Domain CreateDomain(int id, string domainName)
        {
            // Goes through the property setters rather than the fields, so a null domainName is
            // rejected here just as on any later assignment.
            return new Domain
            {
                ID = id,
                DomainName = domainName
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
        public int ID
        {
            get
            {
                return _ID;
            }
            set
            {
                // Skips the notifications when the key is set to its current value, so
                // re-assigning the same ID leaves the tracked state untouched.
                if (_ID != value)
                {
                    ReportPropertyChanging("ID");
                    _ID = StructuralObject.SetValidValue(value, "ID");
                    ReportPropertyChanged("ID");
                }
            }
        }
        private int _ID;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public string DomainName
        {
            get
            {
                return _DomainName;
            }
            set
            {
                ReportPropertyChanging("DomainName");
                // Passing false marks the column as non-nullable, so a null name makes
                // SetValidValue throw. The notifications are raised even when the name is
                // unchanged.
                _DomainName = StructuralObject.SetValidValue(value, false, "DomainName");
                ReportPropertyChanged("DomainName");
            }
        }
        private string _DomainName;

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_User_Domain", "User")]
        public EntityCollection<User> Users
        {
            get
            {
                // Returns the collection the RelationshipManager holds for this end of
                // FK_User_Domain, which is created on first access.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<User>("ServerLogic.FK_User_Domain", "User");
            }
            set
            {
                // A null assignment is ignored and the existing collection is kept. A non-null one
                // is handed to InitializeRelatedCollection for this end of the association.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<User>("ServerLogic.FK_User_Domain", "User", value);
                }
            }
        }
            
        #endregion

    }
}
