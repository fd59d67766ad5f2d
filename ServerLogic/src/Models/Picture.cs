/*
 * Maps a stored image that serves as a map, keyed by ID, with its bytes, file name, description
 * and optional pixel width and height. CalculatePixelToMeterRatio compares those pixel sizes with
 * a floor Location's X and Y to get a single scale factor. CheckDimentions fills in a missing
 * width or height by decoding the bytes and saving through the supplied context, and GetPicture
 * looks a picture up by id. The timestamp is set only when the object is deserialized, because no
 * constructor sets it.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ServerLogic.Models
{
    /// <summary>
    /// Contains a bitmap image that is to be used as a map for the IDC system.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "Picture")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public class Picture : EntityObject
    {
		#region Factory Method
		
        /// <summary>
        /// Create a new Picture object.
        /// </summary>
        /// <param name="id">Initial value of the ID property.</param>
        /// <param name="image">Initial value of the Image property.</param>
        public static Picture CreatePicture(Int32 id, Byte[] image)
        {
            // Image is passed through its setter, which rejects null, so the factory cannot create
            // a picture without bytes.
            return new Picture { ID = id, Image = image };
        }

		#endregion
		
        #region Simple Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
		[DataMemberAttribute()]
		public Int32 ID
        {
          get
          {
              return _ID;
          }
          set
          {
              if (_ID != value)
              {
                  ReportPropertyChanging("ID");
                  _ID = StructuralObject.SetValidValue(value, "ID");
                  ReportPropertyChanged("ID");
              }
          }
        }
        private Int32 _ID;
    
		
		[EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
		[DataMemberAttribute()]
		public Byte[] Image
        {
          get
          {
              return StructuralObject.GetValidValue(_Image);
          }
          set
          {
              ReportPropertyChanging("Image");
              // The false argument makes SetValidValue reject null, matching IsNullable = false on
              // the mapping.
              _Image = StructuralObject.SetValidValue(value, false, "Image");
              ReportPropertyChanged("Image");
          }
        }
        private Byte[] _Image;
    
		
		[EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
		[DataMemberAttribute()]
		public string FileName
        {
          get
          {
              return _FileName;
          }
          set
          {
              ReportPropertyChanging("FileName");
              _FileName = StructuralObject.SetValidValue(value, true, "FileName");
              ReportPropertyChanged("FileName");
          }
        }
        private string _FileName;
    
		
		[EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
		[DataMemberAttribute()]
		public string Description
        {
          get
          {
              return _Description;
          }
          set
          {
              ReportPropertyChanging("Description");
              _Description = StructuralObject.SetValidValue(value, true, "Description");
              ReportPropertyChanged("Description");
          }
        }
        private string _Description;
    
		
		[EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
		[DataMemberAttribute()]
		public Nullable<Int32> Width
        {
          get
          {
              return _Width;
          }
          set
          {
              ReportPropertyChanging("Width");
              _Width = StructuralObject.SetValidValue(value, "Width");
              ReportPropertyChanged("Width");
          }
        }
        private Nullable<Int32> _Width;
    
		
		[EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
		[DataMemberAttribute()]
		public Nullable<Int32> Height
        {
          get
          {
              return _Height;
          }
          set
          {
              ReportPropertyChanging("Height");
              _Height = StructuralObject.SetValidValue(value, "Height");
              ReportPropertyChanged("Height");
          }
        }
        private Nullable<Int32> _Height;

        /// <summary>
        /// IsUsed has no mapping attribute, so it is not stored with the entity, but DataMember
        /// still includes it in serialized data.
        /// </summary>
        [DataMemberAttribute]
        public bool IsUsed;

        #endregion

        #region Timestamp
        /// <summary>
        /// Stays at the DateTime default until deserialization or the Timestamp setter assigns it.
        /// </summary>
        private DateTime m_timestamp;

        #endregion

        #region Navigation Properties

        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Location_Picture", "Location")]
        public EntityCollection<Location> Locations
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Location>("ServerLogic.FK_Location_Picture", "Location");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Location>("ServerLogic.FK_Location_Picture", "Location", value);
                }
            }
        }
        #endregion

        #region Timestamp

        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        public double CalculatePixelToMeterRatio(Location floor)
        {
            // Each factor starts at 1, so when the floor has neither X nor Y the method returns 1.
            var ratio = 1d;
            var pictureWidth = 1d;
            var pictureHeight = 1d;
            
            // Example: Width 1000, Height 600, X 50, Y 20 gives 20 and 30 pixels per floor unit,
            // and the smaller value, 20, is returned. Without Y, the width factor is used for both
            // dimensions.
            if (floor.X != null)
            {
                pictureWidth = Width.GetValueOrDefault() / floor.X.Value;
                pictureHeight = floor.Y != null ? Height.GetValueOrDefault() / floor.Y.Value : pictureWidth;

            }
            else if (floor.Y != null)
            {
                // When only Y is known, the height factor stands in for both dimensions.
                pictureHeight = Height.GetValueOrDefault() / floor.Y.Value;
                pictureWidth = pictureHeight;
            }

            // The smaller factor is chosen so that the whole floor extent fits within the image in
            // both directions.
            ratio = Math.Min(pictureWidth, pictureHeight);
            // A missing Width or Height reads as 0 and yields a 0 factor; this falls back to 1 so
            // the result is never zero.
            if (ratio == 0)
                ratio = 1;

            return ratio;
        }

        /// <summary>
        /// Runs only when either dimension is missing or zero; Image must hold bytes that
        /// System.Drawing can decode, or FromStream throws.
        /// </summary>
        internal void CheckDimentions(WebEntities context)
        {
            if (Width.GetValueOrDefault() == 0 || Height.GetValueOrDefault() == 0)
            {
                // Decoding happens inside the using block because Image.FromStream reads from the
                // stream, which must still be open.
                using (var ms = new MemoryStream(Image))
                {
                    var image = System.Drawing.Image.FromStream(ms);
                    Width = image.Width;
                    Height = image.Height;
                    // SaveChanges persists every pending change tracked by the context, not only
                    // this picture's new dimensions.
                    context.SaveChanges();
                }
            }
        }
        
        /// <summary>
        /// Stamps the deserialization time in UTC, replacing any timestamp carried in the
        /// serialized data.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }
        #endregion

        #region public Methods

        public static Picture GetPicture(int id, WebEntities context)
        {
            // Unlike the permission group lookup, this returns null when no picture has the id,
            // and it always queries the Pictures set.
            return context.Pictures.FirstOrDefault(p => p.ID == id);
        }

        #endregion
    }
}
