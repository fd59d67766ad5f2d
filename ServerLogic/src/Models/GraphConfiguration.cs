/*
 * Stores one graph configuration row with an integer key ID and a set of optional settings. Title,
 * GraphType, ObjectType, States, Category1, Category2 and Interval are strings; Row, Col and
 * ObjectId are nullable integers. Each setter wraps its store in ReportPropertyChanging and
 * ReportPropertyChanged so the ObjectContext tracks edits, and only the key setter skips this when
 * the value is unchanged. The type defines no navigation properties or logic beyond storage, so
 * what the strings mean is left to the code that reads them.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    /// <summary>
    /// Metadata class
    /// </summary>
    [DataContract(IsReference=true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="GraphConfiguration")]
    public class GraphConfiguration : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new GraphConfiguration object.
        /// </summary>
        /// <param name="id">Initial value of the ID property.</param>
        public static GraphConfiguration CreateGraphConfiguration(int id)
        {
            // Only the key is required. Every other column is nullable, so a configuration made by
            // this factory has all settings null until they are assigned.
            return new GraphConfiguration
            {
                ID = id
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
                // Re-assigning the current ID is a no-op, with no change notifications.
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
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                ReportPropertyChanging("Title");
                // True declares the column nullable, so null is accepted and stored.
                _Title = StructuralObject.SetValidValue(value, true, "Title");
                ReportPropertyChanged("Title");
            }
        }
        private string _Title;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public string GraphType
        {
            get
            {
                return _GraphType;
            }
            set
            {
                ReportPropertyChanging("GraphType");
                // GraphType is free text; nothing here limits it to a fixed set of values.
                _GraphType = StructuralObject.SetValidValue(value, true, "GraphType");
                ReportPropertyChanged("GraphType");
            }
        }
        private string _GraphType;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public string ObjectType
        {
            get
            {
                return _ObjectType;
            }
            set
            {
                ReportPropertyChanging("ObjectType");
                // Like the other string settings, ObjectType raises notifications on every
                // assignment, including one that repeats the current value.
                _ObjectType = StructuralObject.SetValidValue(value, true, "ObjectType");
                ReportPropertyChanged("ObjectType");
            }
        }
        private string _ObjectType;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public string States
        {
            get
            {
                return _States;
            }
            set
            {
                ReportPropertyChanging("States");
                // States is held as one nullable string; this class neither parses nor validates
                // its contents.
                _States = StructuralObject.SetValidValue(value, true, "States");
                ReportPropertyChanged("States");
            }
        }
        private string _States;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public string Category1
        {
            get
            {
                return _Category1;
            }
            set
            {
                ReportPropertyChanging("Category1");
                // Category1 and Category2 are independent columns, so setting one leaves the other
                // unchanged.
                _Category1 = StructuralObject.SetValidValue(value, true, "Category1");
                ReportPropertyChanged("Category1");
            }
        }
        private string _Category1;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public string Category2
        {
            get
            {
                return _Category2;
            }
            set
            {
                ReportPropertyChanging("Category2");
                _Category2 = StructuralObject.SetValidValue(value, true, "Category2");
                ReportPropertyChanged("Category2");
            }
        }
        private string _Category2;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public string Interval
        {
            get
            {
                return _Interval;
            }
            set
            {
                ReportPropertyChanging("Interval");
                // Interval is stored as a string rather than a number, so no numeric range check
                // applies here.
                _Interval = StructuralObject.SetValidValue(value, true, "Interval");
                ReportPropertyChanged("Interval");
            }
        }
        private string _Interval;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<int> Row
        {
            get
            {
                return _Row;
            }
            set
            {
                ReportPropertyChanging("Row");
                // Row and Col are nullable, so null is distinct from 0: Row = null means no row is
                // stored, while Row = 0 is a stored zero.
                _Row = StructuralObject.SetValidValue(value, "Row");
                ReportPropertyChanged("Row");
            }
        }
        private Nullable<int> _Row;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<int> Col
        {
            get
            {
                return _Col;
            }
            set
            {
                ReportPropertyChanging("Col");
                _Col = StructuralObject.SetValidValue(value, "Col");
                ReportPropertyChanged("Col");
            }
        }
        private Nullable<int> _Col;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<int> ObjectId
        {
            get
            {
                return _ObjectId;
            }
            set
            {
                ReportPropertyChanging("ObjectId");
                // ObjectId has no association attribute, so no related entity is loaded or kept in
                // step with it. It is just a nullable number.
                _ObjectId = StructuralObject.SetValidValue(value, "ObjectId");
                ReportPropertyChanged("ObjectId");
            }
        }
        private Nullable<int> _ObjectId;

        #endregion

    }
}
