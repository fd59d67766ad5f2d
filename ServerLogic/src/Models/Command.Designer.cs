#pragma warning disable 1591

using System;

namespace ServerLogic.Models
{
    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="Command")]
    public partial class Command : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new Command object.
        /// </summary>
        /// <param name="id">Initial value of the ID property.</param>
        /// <param name="timeStamp">Initial value of the TimeStamp property.</param>
        public static Command CreateCommand(global::System.Int32 id, global::System.String timeStamp)
        {
            Command command = new Command();
            command.ID = id;
            command.TimeStamp = timeStamp;
            return command;
        }

        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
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
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String TimeStamp
        {
            get
            {
                return _TimeStamp;
            }
            set
            {
                OnTimeStampChanging(value);
                ReportPropertyChanging("TimeStamp");
                _TimeStamp = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "TimeStamp");
                ReportPropertyChanged("TimeStamp");
                OnTimeStampChanged();
            }
        }
        private global::System.String _TimeStamp;
        partial void OnTimeStampChanging(global::System.String value);
        partial void OnTimeStampChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Int32> Status
        {
            get
            {
                return _Status;
            }
            set
            {
                OnStatusChanging(value);
                ReportPropertyChanging("Status");
                _Status = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Status");
                ReportPropertyChanged("Status");
                OnStatusChanged();
            }
        }
        private Nullable<global::System.Int32> _Status;
        partial void OnStatusChanging(Nullable<global::System.Int32> value);
        partial void OnStatusChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String CommandXml
        {
            get
            {
                return _CommandXml;
            }
            set
            {
                OnCommandXmlChanging(value);
                ReportPropertyChanging("CommandXml");
                _CommandXml = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "CommandXml");
                ReportPropertyChanged("CommandXml");
                OnCommandXmlChanged();
            }
        }
        private global::System.String _CommandXml;
        partial void OnCommandXmlChanging(global::System.String value);
        partial void OnCommandXmlChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String CommandType
        {
            get
            {
                return _CommandType;
            }
            set
            {
                OnCommandTypeChanging(value);
                ReportPropertyChanging("CommandType");
                _CommandType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "CommandType");
                ReportPropertyChanged("CommandType");
                OnCommandTypeChanged();
            }
        }
        private global::System.String _CommandType;
        partial void OnCommandTypeChanging(global::System.String value);
        partial void OnCommandTypeChanged();

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_ScannerCommands_Scanner", "Scanner")]
        public Scanner Scanner
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_ScannerCommands_Scanner", "Scanner").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_ScannerCommands_Scanner", "Scanner").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        public global::System.Data.Objects.DataClasses.EntityReference<Scanner> ScannerReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_ScannerCommands_Scanner", "Scanner");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Scanner>("ServerLogic.FK_ScannerCommands_Scanner", "Scanner", value);
                }
            }
        }

        #endregion
    }

    #endregion

    public partial class Command
    {
        #region methods

        public static string SerializeCommand(ScannerCommand command)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            //Serialize it 
            System.IO.MemoryStream memdata = new System.IO.MemoryStream();
            formatter.Serialize(memdata, command);
            System.Data.Linq.Binary buffer = new System.Data.Linq.Binary(memdata.ToArray());
            var data = buffer.ToArray();
            var results = System.Convert.ToBase64String(data);
            return results;
        }

        public ScannerCommand DeserializeCommand(string command)
        {
            System.IO.MemoryStream mstream = new System.IO.MemoryStream(System.Convert.FromBase64String(command));
            mstream.Position = 0;
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter format =
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            ScannerCommand commandType = (ScannerCommand)format.Deserialize(mstream);
            commandType.m_commandID = this.CreateCommandId();
            return commandType;
        }

        public static int GetId(string commandId)
        {
            return int.Parse(commandId.Substring(0, commandId.IndexOf("_")));
        }

        public static string GetTimeStamp(string commandId)
        {
            return commandId.Substring(commandId.IndexOf("_") + 1,
                                       commandId.Length - 1 - commandId.IndexOf("_"));
        }

        public string CreateCommandId()
        {
            return this.ID + "_" + this.TimeStamp;
        }

        #endregion
    }

}

#pragma warning restore 1591
