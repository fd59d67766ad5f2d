/*
 * Models a scanner as an Entity Framework entity derived from RackEquipment, and adds in-memory
 * runtime state: connection state, last-communication time, estimated scan time, and lists of
 * waiting and sent commands. AddCommandToDb persists a command as Waiting and AddCommand queues
 * it. CommandAck moves a command to the sent list on Received. It removes the command on
 * Succeeded, executing it, or on Failed/Invalid, raising a failure notification, and then writes
 * the status to its Command row. ResendCommands rebuilds the queue after a reconnection.
 * CheckState and SetScannerParams drive state changes, which raise alarms and can wipe the
 * scanner's image through ClearScannerImage.
 */
namespace ServerLogic.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using System.Data.Objects.DataClasses;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    using CommonServersLib;
    using ServerLogic.Managers;
    using CommonServersLib.Translations;
    using System.Diagnostics;

    /// <summary>
    /// Entity for one scanner. Mapped columns and relationships come from the EDM attributes. The
    /// members under the in-memory region are plain fields that are not stored in the database.
    /// </summary>
    [Serializable]
    [EdmEntityType(NamespaceName = "ServerLogic", Name = "Scanner")]
    [DataContract(IsReference = true)]
    public class Scanner : RackEquipment
    {
        #region Primitive Properties

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int NumOfPorts
        {
            get
            {
                return _NumOfPorts;
            }
            set
            {
                // ReportPropertyChanging and ReportPropertyChanged bracket the assignment, so the
                // change tracker marks the column as modified when the object is attached to a
                // context. The other scalar setters follow the same pattern.
                this.ReportPropertyChanging("NumOfPorts");
                this._NumOfPorts = StructuralObject.SetValidValue(value, "NumOfPorts");
                this.ReportPropertyChanged("NumOfPorts");
            }
        }
        private int _NumOfPorts;
    
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string IP
        {
            get
            {
                return _IP;
            }
            set
            {
                this.ReportPropertyChanging("IP");
                // The true argument marks the column as nullable, so a null IP is accepted rather
                // than rejected; Mac is handled the same way.
                this._IP = StructuralObject.SetValidValue(value, true, "IP");
                this.ReportPropertyChanged("IP");
            }
        }
        private string _IP;
    
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Mac
        {
            get
            {
                return _Mac;
            }
            set
            {
                this.ReportPropertyChanging("Mac");
                this._Mac = StructuralObject.SetValidValue(value, true, "Mac");
                this.ReportPropertyChanged("Mac");
            }
        }
        private string _Mac;
    
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int HW
        {
            get
            {
                return _HW;
            }
            set
            {
                this.ReportPropertyChanging("HW");
                // HW and FW hold packed version numbers that DecoratedHW and DecoratedFW format
                // through GetDecorated2DigitsVersion.
                this._HW = StructuralObject.SetValidValue(value, "HW");
                this.ReportPropertyChanged("HW");
            }
        }
        private int _HW;
    
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int FW
        {
            get
            {
                return _FW;
            }
            set
            {
                this.ReportPropertyChanging("FW");
                this._FW = StructuralObject.SetValidValue(value, "FW");
                this.ReportPropertyChanged("FW");
            }
        }
        private int _FW;
    
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int SW
        {
            get
            {
                return _SW;
            }
            set
            {
                this.ReportPropertyChanging("SW");
                // SW is packed differently from HW and FW; DecoratedSW formats it with the
                // three-part decoder.
                this._SW = StructuralObject.SetValidValue(value, "SW");
                this.ReportPropertyChanged("SW");
            }
        }
        private int _SW;
    
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int Architecture
        {
            get
            {
                return _Architecture;
            }
            set
            {
                this.ReportPropertyChanging("Architecture");
                // Holds a ConnectType value as a number. SetConnectType writes it, and
                // GetScannerTrapDetails and ClearScannerImage cast it back to ConnectType.
                this._Architecture = StructuralObject.SetValidValue(value, "Architecture");
                this.ReportPropertyChanged("Architecture");
            }
        }
        private int _Architecture;
    
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<bool> IsAutoDetect
        {
            get
            {
                return _IsAutoDetect;
            }
            set
            {
                this.ReportPropertyChanging("IsAutoDetect");
                this._IsAutoDetect = StructuralObject.SetValidValue(value, "IsAutoDetect");
                this.ReportPropertyChanged("IsAutoDetect");
            }
        }
        private Nullable<bool> _IsAutoDetect;

        #endregion
        #region Navigation Properties
        
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_ScannerCommands_Scanner", "Command")]
        public EntityCollection<Command> ScannerCommands
        {
            get
            {
                // Reads the FK_ScannerCommands_Scanner collection from the relationship manager;
                // LoadCommands calls Load on it when IsLoaded is false, before enumerating it.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Command>("ServerLogic.FK_ScannerCommands_Scanner", "Command");
            }
            set
            {
                // A null assignment is ignored, so the relationship keeps its existing collection;
                // the other collection and reference setters behave the same way.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Command>("ServerLogic.FK_ScannerCommands_Scanner", "Command", value);
                }
            }
        }
    
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_Scanner_ScannerLicense", "ScannerLicense")]
        public ScannerLicense ScannerLicense
        {
            get
            {
                // Value is null until the license has been loaded or set, so LoadLicense and
                // AddCommandToDb load the reference before this is read.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScannerLicense>("ServerLogic.FK_Scanner_ScannerLicense", "ScannerLicense").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScannerLicense>("ServerLogic.FK_Scanner_ScannerLicense", "ScannerLicense").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<ScannerLicense> ScannerLicenseReference
        {
            get
            {
                // Exposes the reference object itself. Its EntityKey can be known without the
                // license row being loaded, and ScannerHWID relies on that.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScannerLicense>("ServerLogic.FK_Scanner_ScannerLicense", "ScannerLicense");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ScannerLicense>("ServerLogic.FK_Scanner_ScannerLicense", "ScannerLicense", value);
                }
            }
        }
    
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_ScannerPort_Scanner", "ScannerPort")]
        public EntityCollection<ScannerPort> ScannerPorts
        {
            get
            {
                // SetLedsToOff loads this collection on demand before searching it;
                // ClearScannerImage and GetPorts query ports through a fresh context instead.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ScannerPort>("ServerLogic.FK_ScannerPort_Scanner", "ScannerPort");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ScannerPort>("ServerLogic.FK_ScannerPort_Scanner", "ScannerPort", value);
                }
            }
        }
    
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_WorkOrder_Scanner", "WorkOrder")]
        public EntityCollection<WorkOrder> WorkOrders
        {
            get
            {
                // Work orders of this scanner are removed in bulk by WorkOrdersManager.DeleteAll
                // during ClearScannerImage.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<WorkOrder>("ServerLogic.FK_WorkOrder_Scanner", "WorkOrder");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<WorkOrder>("ServerLogic.FK_WorkOrder_Scanner", "WorkOrder", value);
                }
            }
        }
    
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_TempReport_Scanner", "TempReport")]
        public EntityCollection<TempReport> TempReports
        {
            get
            {
                // Temp reports are deleted through ClearTempReports, which finds them by their
                // scanner port's scanner rather than through this collection.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<TempReport>("ServerLogic.FK_TempReport_Scanner", "TempReport");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<TempReport>("ServerLogic.FK_TempReport_Scanner", "TempReport", value);
                }
            }
        }
    
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_PatchCord_Scanner", "PatchCord")]
        public EntityCollection<PatchCord> PatchCords
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PatchCord>("ServerLogic.FK_PatchCord_Scanner", "PatchCord");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PatchCord>("ServerLogic.FK_PatchCord_Scanner", "PatchCord", value);
                }
            }
        }
    
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_Alarm_Scanner", "Alarm")]
        public EntityCollection<Alarm> Alarms_1
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Alarm>("ServerLogic.FK_Alarm_Scanner", "Alarm");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Alarm>("ServerLogic.FK_Alarm_Scanner", "Alarm", value);
                }
            }
        }
        //to break circular serelization
        public bool ShouldSerializeWorkOrders()
        {
            // Under the ShouldSerializeX naming convention, XmlSerializer calls this and omits
            // WorkOrders when it returns false; each method below does the same for the member it
            // names.
            return false;
        }
        public bool ShouldSerializeAlarms_1()
        {
            return false;
        }
        public bool ShouldSerializeTempReports()
        {
            return false;
        }
        public bool ShouldSerializeScannerCommands()
        {
            return false;
        }

        public bool ShouldSerializeScannerPatchCords()
        {
            return false;
        }

        public bool ShouldSerializeScannerLicense()
        {
            return false;
        }

        [DataMember]
        public int? ScannerHWID 
        {
            get {
                // When the foreign key is known, the HWID is read from the reference's entity key,
                // so the license row need not be loaded; the first key value is parsed as an int.
                if (ScannerLicenseReference.EntityKey != null)
                {
                    return int.Parse(ScannerLicenseReference.EntityKey.EntityKeyValues[0].Value.ToString());
                }
                else if(ScannerLicense != null) {
                    // Used when the reference has no EntityKey but a license object is set on it.
                    return ScannerLicense.ScannerHWID;
                }
                // Null when neither a key nor a license object is present.
                return null;
            }
        }

        [DataMember]
        public string DecoratedSW
        {
            get
            {
                // SW is decoded as three fields; for example, 0x00010203 gives 1.2.3, and zero
                // gives a dash.
                return GetDecorated3DigitsVersion(SW);
            }
        }
        
        [DataMember]
        public string DecoratedFW
        {
            get
            {
                // For example, an FW of 0x23 gives 2.3.
                return GetDecorated2DigitsVersion(FW);
            }
        }
        [DataMember]
        public string DecoratedHW
        {
            get
            {
                return GetDecorated2DigitsVersion(HW);
            }
        }

        #endregion

        #region Data stored in memory

        /// <summary>
        /// Seconds of silence after which CheckState turns an active scanner Off.
        /// COMM_FAIL_NEW_INSTALL applies only in the NewInstallation state; QuickNewInstallation
        /// uses the shorter limit.
        /// </summary>
        private const int COMM_FAIL = 30;
        private const int COMM_FAIL_NEW_INSTALL = 50;
        /// <summary>
        /// Set by SetLastComm and Init, and CheckState measures silence from it. It carries no
        /// DataMember, so it is not sent with a serialized scanner.
        /// </summary>
        public DateTime LastComm
        {
            get
            {
                return m_lastComm;
            }
            set
            {
                m_lastComm = value;
            }
        }

        /// <summary>
        /// A plain field, not a mapped column. Assigning through this setter skips the alarms and
        /// the new-install handling that SetScannerState performs.
        /// </summary>
        [DataMember]
        public ScannerState State
        {
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;
            }
        }

        /// <summary>
        /// Remembers that the scanner went Off while in a new-installation mode, so SetScannerState
        /// does not wipe the image again when it returns in that mode.
        /// </summary>
        [DataMember]
        public bool PreviousNewInstall
        {
            get
            {
                return m_isPreviousNewInstall;
            }
            set
            {
                m_isPreviousNewInstall = value;
            }
        }

        /// <summary>
        /// Not a mapped column; SetScannerParams compares it with the reported estimate to decide
        /// whether anything changed.
        /// </summary>
        [DataMember]
        public int EstScanTime
        {
            get { return m_estScanTime; }
            set { m_estScanTime = value; }
        }

        /// <summary>
        /// Starts Off, so the first non-Off state passed to SetScannerState counts as communication
        /// restored and can raise the restored alarm.
        /// </summary>
        private ScannerState m_state = ScannerState.Off;
        /// <summary>
        /// Starts at -1, so the first SetScannerParams call with any other estimate counts as a
        /// change.
        /// </summary>
        private int m_estScanTime = -1;
        private DateTime m_lastComm;
        private bool m_isPreviousNewInstall; 
        
        /// <summary>
        /// Commands not yet acknowledged as received. ResendCommands and the Remove methods edit
        /// this list, and GetWaitingCommands returns this same list rather than a copy.
        /// </summary>
        private List<ScannerCommand> m_waitingCommands = new List<ScannerCommand>();
        /// <summary>
        /// Commands acknowledged as Received but not yet reported Succeeded, Failed or Invalid.
        /// </summary>
        private List<ScannerCommand> m_sentCommands = new List<ScannerCommand>();
        /// <summary>
        /// Taken for writing around each attach, save and detach of this instance in the Set
        /// methods.
        /// </summary>
        private ReaderWriterLock m_locker = new ReaderWriterLock();

        private string m_key;
        public string Key
        {
            get { return m_key; }
            set { m_key = value; }
        }

        #endregion

        // Default Constructor for required EF
        public Scanner()
        {
        }

        /// <summary>
        /// Replaces the queues and the lock with fresh empty ones, discarding any queued commands,
        /// and starts the communication clock now. Without this call, LastComm stays at
        /// DateTime.MinValue and the next CheckState would turn an active scanner Off at once.
        /// </summary>
        public void Init()
        {
            m_waitingCommands = new List<ScannerCommand>();
            m_sentCommands = new List<ScannerCommand>();
            m_locker = new ReaderWriterLock();        

            m_lastComm = DateTime.Now;            
        }

        #region EF Required, Do not delete!

        /// <summary>
        /// Create a new Scanner object.
        /// </summary>
        public static Scanner CreateScanner(int equipID, int equipType, int numOfPorts, int hW, int fW, int sW, int architecture)
        {
            // Sets every non-nullable scalar column plus the inherited EquipID and EquipType; the
            // in-memory state keeps its field defaults.
            Scanner scanner = new Scanner();
            scanner.EquipID = equipID;
            scanner.EquipType = equipType;
            scanner.NumOfPorts = numOfPorts;
            scanner.HW = hW;
            scanner.FW = fW;
            scanner.SW = sW;
            scanner.Architecture = architecture;
            return scanner;
        }
        #endregion
        
        /// <summary>
        /// Loads from DB and sets references
        /// </summary>
        public void LoadLicense(WebEntities context)
        {
            // Loads the license reference so that ScannerLicense returns the row instead of null.
            WebEntities.LoadReference(ScannerLicenseReference);
        }

        public void LoadCommands()
        {
            // The Command rows are loaded once per instance; later calls reuse the loaded
            // collection.
            if (!ScannerCommands.IsLoaded)
                ScannerCommands.Load();

            foreach (Command c in ScannerCommands)
            {
                // Rows without XML are skipped, since there is nothing to rebuild the command
                // from.
                if (c.CommandXml != null)
                {
                    ScannerCommand command = c.DeserializeCommand(c.CommandXml);

                    // Only Waiting and Sent rows are restored into memory; Received rows stay in
                    // the database until ResendCommands enqueues them. Items are appended, so
                    // existing list contents remain until Init replaces the lists.
                    if (c.Status == (int)Status.Waiting)
                        m_waitingCommands.Add(command);

                    if (c.Status == (int)Status.Sent)
                        m_sentCommands.Add(command);
                }
            }
        }

        #region PatchCord
        public string AddCommandToDb(ScannerCommand command, WebEntities context)
        {
            // The license supplies the HWID that seeds the generated command ID; the cast to short
            // keeps only the low 16 bits of that value.
            WebEntities.LoadReference(ScannerLicenseReference);
            command.GenerateID((short)ScannerLicense.ScannerHWID);
            Command commandInDB = new Command();
            // The generated ID is stored as the row's TimeStamp column; after saving, it is
            // prefixed with the row ID.
            commandInDB.TimeStamp = command.m_commandID;
            commandInDB.Status = (int)Status.Waiting;
            commandInDB.Scanner = this;
            
            // CommandType holds the concrete class name, which RemoveSetScannerStateCommand later
            // matches as a string.
            commandInDB.CommandType = command.GetType().Name;
            commandInDB.CommandXml  = Command.SerializeCommand(command);
            context.AddToCommands(commandInDB);
            // Saving first is required because the database assigns commandInDB.ID only on insert.
            context.SaveChanges();
            // For example, row ID 42 and generated ID T become 42_T. The other methods pass this
            // value to Command.GetId and Command.GetTimeStamp to match it against the row's ID and
            // TimeStamp. The in-memory queue is not touched here; AddCommand does that.
            command.m_commandID =  commandInDB.ID + "_" + command.m_commandID;
            
            return command.m_commandID;

        }

        /// <summary>
        /// Appends to the waiting list only; nothing is written to the database.
        /// </summary>
        public void AddCommand(ScannerCommand command)
        {
            m_waitingCommands.Add(command);
        }
        public List<ScannerCommand> GetWaitingCommands()
        {
            return m_waitingCommands;
        }
        /// <summary>
        /// Returns the count rather than a flag, so zero means nothing is waiting.
        /// </summary>
        public int AreCommandsWaiting()
        {
            return m_waitingCommands.Count();
        }

        // This function is called after scanner reconnection, in order to resend all unacknowledged commands
        public int ResendCommands()
        {
            using (WebEntityWrapper entityWrapper = new WebEntityWrapper())
            {
                WebEntities context = entityWrapper.Context;
                int recieved = (int)Status.Received;

                // Enqueue all "received" commands in the DB to the queue
                var waitingCommandsInDB = context.Commands.Where(s => s.Scanner.EquipID == EquipID && s.Status == recieved).ToList();
                foreach (Command cmdInDB in waitingCommandsInDB)
                {
                    // A Received row that matches a command already in the sent list, by the ID
                    // and timestamp taken from its command ID, is skipped. The sent list is put
                    // back at the front below and would otherwise queue that command twice. Other
                    // rows are rebuilt from their XML and appended.
                    if (!m_sentCommands.Any(c => Command.GetId(c.m_commandID) == cmdInDB.ID && Command.GetTimeStamp(c.m_commandID) == cmdInDB.TimeStamp))
                        m_waitingCommands.Add(cmdInDB.DeserializeCommand(cmdInDB.CommandXml));
                }

                // Add all "sent" commands at the begining of the queue
                m_waitingCommands.InsertRange(0, m_sentCommands);

                m_sentCommands.Clear(); // Clear sent commands of old links


                // Set status of "sent and received" commands to "waiting" while raising link reset alarm
                int sent = (int)Status.Sent;
                // Every Sent or Received row of this scanner goes back to Waiting, to match the
                // rebuilt queue. The query is enumerated lazily in the loop and saved once
                // afterwards.
                var resentCommandsInDB = context.Commands.Where(s => s.Scanner.EquipID == EquipID && (s.Status == sent || s.Status == recieved));

                foreach (Command cmdInDB in resentCommandsInDB)
                {
                    cmdInDB.Status = (int)Status.Waiting;
                }

                context.SaveChanges();

                // Resulting order, for example: sent [A], waiting [B] and a Received-only row C
                // end up queued as A, B, C.
                return AreCommandsWaiting();
            }
        }
        public void CommandAck(string commandID, Status status)
        {
            // The command found for the ack is kept here; when it stays null, no row is updated
            // and only a log line is written.
            ScannerCommand commandForAckCalc = null;
            //record in DB the received ACK 
            using (WebEntityWrapper entityWrapper = new WebEntityWrapper())
            {
                WebEntities context = entityWrapper.Context;
                switch (status)
                {
                    case Status.Received:

                        // On Received, the command leaves the waiting list and joins the sent
                        // list, unless a command with that ID is already there; an ack for an ID
                        // that is not waiting changes nothing.
                        commandForAckCalc = m_waitingCommands.Find((cmd) => cmd.m_commandID == commandID);
                        if (commandForAckCalc != null)
                        {
                            m_waitingCommands.Remove(commandForAckCalc);
                            if (m_sentCommands.Find((cmd) => cmd.m_commandID == commandID) == null)
                            {
                                m_sentCommands.Add(commandForAckCalc);
                            }
                        }
                        break;
                    case Status.Invalid:
                    case Status.Failed:
                        // May be received min θ ACK after N ACK - scenario not expected, but dont check ACK for this case.
                        commandForAckCalc = m_sentCommands.Find((cmd) => cmd.m_commandID == commandID);
                        // Failed and Invalid are looked up only in the sent list, so for an ID
                        // that is still waiting, only the null log line is written and its row
                        // keeps its status.
                        if (commandForAckCalc != null)
                        {
                            m_sentCommands.Remove(commandForAckCalc); // remove the command from the queue even if the ACK did not arrive 

                            // A failed detach, where m_isAttached is false, is still completed
                            // locally through CompleteDetach before the failure is reported.
                            if (commandForAckCalc is ScannerPortAttachCommand && (commandForAckCalc as ScannerPortAttachCommand).m_isAttached == false)
                                (commandForAckCalc as ScannerPortAttachCommand).CompleteDetach(EquipID);

                            string operation = GetOperationvalue(commandForAckCalc);

                            // For example, a failed detach of PP port 3 reports "Scanner <name>:
                            // disattach port PP3 failed".
                            NotifyManager.Instance.RaiseScannerOperationFailed(EquipID, operation);
                        }
                        break;
                    case Status.Succeeded:
                        commandForAckCalc = m_sentCommands.Find((cmd) => cmd.m_commandID == commandID);
                        if (commandForAckCalc != null)
                        {
                            // May be received min θ ACK after N ACK - need to cancel command if already sent to panel
                            m_sentCommands.Remove(commandForAckCalc);
                            // The command's own Execute runs only on Succeeded, after the command
                            // has left the sent list.
                            commandForAckCalc.Execute(EquipID);
                        }
                        break;
                    default:
                        break;
                }

                // The row's status becomes the ack status. A Received ack therefore leaves the row
                // Received, and ResendCommands picks up such rows after a reconnection.
                if (commandForAckCalc != null)
                {
                    Command commandInDB = null;
                    int id = Command.GetId(commandID);
                    string timeStamp = Command.GetTimeStamp(commandID);

                    // The row is found by the numeric ID and the timestamp taken from commandID;
                    // if none matches, only the log line is written.
                    commandInDB = context.Commands.FirstOrDefault(cmd => (cmd.ID == id) && (cmd.TimeStamp == timeStamp));
                    if (commandInDB != null)
                    {
                        commandInDB.Status = (int)status;
                        context.SaveChanges();
                    }
                    LogManager.AddLog(Category.General, LogCategory.Scanner, string.Format("Command {0}: {1}", commandForAckCalc.m_commandID, status), null, TraceEventType.Warning);
                }
                else
                {
                    // IDs not found in the list searched for their status end here and are logged
                    // at Warning level.
                    LogManager.AddLog(Category.General, LogCategory.Scanner, string.Format("Command {0} is null (status {1})", commandID, status), null, TraceEventType.Warning);
                }
            }

        }
        /// <summary>
        /// Builds the English failure text for RaiseScannerOperationFailed from the command's type
        /// and fields; a type not listed yields an empty string. The port type and number are
        /// joined directly, so CC and 5 give CC5.
        /// </summary>
        private string GetOperationvalue(ScannerCommand command)
        {
            string operation = "";
            if (command is ScannerPortAttachCommand)
            {
                ScannerPortAttachCommand com = command as ScannerPortAttachCommand;
                operation = "Scanner " + EquipName + (com.m_isAttached ? ": attach port " : ": disattach port ") + com.m_scannerPortType + com.m_number + " failed";
            }
            else if (command is ScannerPortActivateCommand)
            {
                ScannerPortActivateCommand com = command as ScannerPortActivateCommand;
                operation = "Scanner " + EquipName + (com.m_isActive ? ": activate port " : ": deactivate port ") + com.m_scannerPortType + com.m_number + " failed";
            }
            else if (command is ScannerPortScanCommand)
            {
                ScannerPortScanCommand com = command as ScannerPortScanCommand;
                operation = "Scanner " + EquipName + ":" + (!com.m_isEnabled ? " remove" : "") + " scanner port work order " + com.m_scannerPortType + com.m_number + " failed";

            }
            else if (command is SetPortLedCommand)
            {
                SetPortLedCommand com = command as SetPortLedCommand;
                operation = "Scanner " + EquipName + ": set panel port led " + com.m_scannerPortType + com.m_panelPortNum + " to " + (com.m_ledState ? " On " : " Off ") + " failed";

            }
            else if (command is PortPoeModeCommand)
            {
                PortPoeModeCommand com = command as PortPoeModeCommand;
                operation = "Scanner " + EquipName + ": set port PoE mode " + com.m_scannerPortType + com.m_panelPortNum + " to " + com.m_mode + " failed";

            }
            else if (command is MovePanelCommand)
            {
                MovePanelCommand com = command as MovePanelCommand;
                operation = "Scanner " + EquipName + ": move panel from " + com.m_scannerPortType + com.m_oldPort + " to " + com.m_scannerPortType + com.m_newPort + " failed";
            }
            else if (command is PanelScanCommand)
            {
                // String is not translatable to avoid synchronization issues
                operation = "Scanner " + EquipName + ": panel scan failed ";
            }
            else if (command is PatchCordScanCommand)
            {
                // String is not translatable to avoid synchronization issues
                operation = "Scanner " + EquipName + ": patch cord scan failed ";
            }
            else if (command is RescanScannerPatchCordsCommand)
            {
                // String is not translatable to avoid synchronization issues
                operation = "Scanner " + EquipName + ": rescan scanner patch cords failed ";
            }
            else if (command is DesignPatchCordCommand)
            {
                DesignPatchCordCommand com = command as DesignPatchCordCommand;
                // Design and work-order texts name the panel PP and CC ports rather than a scanner
                // port type.
                operation = "Scanner " + EquipName + (com.m_isDesigned ? ": add patch cord to design " : ": remove patch cord from design ") + " PP panel port " + com.m_panelPpPort + " : CC panel port " + com.m_panelCcPort + " failed";
            }
            else if (command is PatchCordWorkOrderCommand)
            {
                PatchCordWorkOrderCommand com = command as PatchCordWorkOrderCommand;
                operation = "Scanner " + EquipName + ": add " + (com.m_isConnect ? " connect " : " disconnect ") + " work order " + com.m_id + " PP panel port " + com.m_panelPpPort + " : CC panel port " + com.m_panelCcPort + " failed";
            }
            else if (command is RemovePatchCordWorkOrderCommand)
            {
                RemovePatchCordWorkOrderCommand com = command as RemovePatchCordWorkOrderCommand;
                operation = "Scanner " + EquipName + ": remove work order " + com.m_id + " failed";

            }
            else if (command is EnableOutletCommand)
            {
                EnableOutletCommand com = command as EnableOutletCommand;
                operation = "Scanner " + EquipName + (com.m_isEnabled ? ": enable " : ": disable ") + "outlet panel port " + com.m_scannerPortType + com.m_panelPortNum + " failed";

            }
            else if (command is RescanOutletCommand)
            {
                RescanOutletCommand com = command as RescanOutletCommand;
                operation = "Scanner " + EquipName + ":  rescan outlet panel port " + com.m_scannerPortType + com.m_panelPortNum + " failed";

            }
            else if (command is EnablePortCommand)
            {
                EnablePortCommand com = command as EnablePortCommand;
                operation = "Scanner " + EquipName + (com.m_isEnabled ? ": enable " : ": disable ") + " panel port " + com.m_scannerPortType + com.m_panelPortNum + " failed";

            }
            else if (command is RescanPanelPatchCordsCommand)
            {
                RescanPanelPatchCordsCommand com = command as RescanPanelPatchCordsCommand;
                operation = "Scanner " + EquipName + "rescan panel patch cords " + com.m_scannerPortType + com.m_number + " failed";

            }
            return operation;
        }


        public void MoveScannerPortCommands(int oldNum, int newNum, ScannerPortType type)
        {
            using (WebEntityWrapper entityWrapper = new WebEntityWrapper())
            {
                // Renumbers scanner port oldNum of the given type to newNum in every waiting
                // command and rewrites each command's XML in its Command row; sent commands are
                // left unchanged.
                WebEntities context = entityWrapper.Context;

                // change scanner port number in commands
                foreach (var cmd in m_waitingCommands)
                {

                    // Dispatch uses the name of the command's direct base class, so only classes
                    // that derive immediately from one of these three bases are renumbered.
                    switch (cmd.GetType().BaseType.Name)
                    {
                        case "ScannerPortCommand":
                            ScannerPortCommand spCommand = cmd as ScannerPortCommand;
                            // For example, oldNum 3, newNum 5 and type PP turn a PP port 3 command
                            // into port 5; the byte cast keeps only the low 8 bits of newNum.
                            if (spCommand.m_number == oldNum && spCommand.m_scannerPortType == type)
                                spCommand.m_number = (byte)newNum;
                            break;
                        case "PatchCordCommand":
                            PatchCordCommand pcCommand = cmd as PatchCordCommand;
                            // Patch-cord commands carry both a PP and a CC scanner port, so the
                            // type picks which field is compared.
                            if (type == ScannerPortType.PP)
                            {
                                if (pcCommand.m_scannerPpPort == oldNum)
                                    pcCommand.m_scannerPpPort = (byte)newNum;
                            }
                            else
                            {
                                if (pcCommand.m_scannerCcPort == oldNum)
                                    pcCommand.m_scannerCcPort = (byte)newNum;
                            }
                            break;
                        case "PanelPortCommand":
                            PanelPortCommand ppCommand = cmd as PanelPortCommand;
                            if (ppCommand.m_scannerPortNum == oldNum && ppCommand.m_scannerPortType == type)
                                ppCommand.m_scannerPortNum = (byte)newNum;
                            break;
                    }
                    // Each waiting command is re-serialized and saved whether it changed or not,
                    // with one SaveChanges per command.
                    int id = Command.GetId(cmd.m_commandID);
                    string timeStamp = Command.GetTimeStamp(cmd.m_commandID);

                    context.Commands.FirstOrDefault(c => (c.ID == id) && (c.TimeStamp == timeStamp)).CommandXml = Command.SerializeCommand(cmd);
                    context.SaveChanges();
                }
            }
        }

        public bool RemoveScannerPortScanCommand(int portNum, ScannerPortType portType)
        {
            using (WebEntityWrapper entityWrapper = new WebEntityWrapper())
            {
                WebEntities context = entityWrapper.Context;

                // Find command to remove
                lock (m_waitingCommands)
                {
                    // Removes the first waiting scan command for portNum and portType and deletes
                    // its row if one exists, returning true; it returns false when none matches.
                    // The list is locked during the search.
                    foreach (var cmd in m_waitingCommands)
                    {
                        ScannerPortScanCommand spCommand = cmd as ScannerPortScanCommand;
                        if (spCommand != null)
                        {
                            if (spCommand.m_number == portNum && spCommand.m_scannerPortType == portType)
                            {
                                int id = Command.GetId(cmd.m_commandID);
                                string timeStamp = Command.GetTimeStamp(cmd.m_commandID);

                                // remove command from scanner
                                m_waitingCommands.Remove(cmd);

                                Command commandInDB = context.Commands.FirstOrDefault(c => (c.ID == id) && (c.TimeStamp == timeStamp));
                                if (commandInDB != null)
                                {
                                    context.DeleteObject(commandInDB);
                                    context.SaveChanges();
                                }

                                // Returning straight after Remove stops the foreach from advancing
                                // over the modified list, which would throw.
                                return true;

                            }
                        }
                    }
                }

                return false;

            }
        }

        public bool RemovePatchCordWorkOrderCommand(int scannerPpPort, int scannerCcPort, int panelPpPort, int panelCcPort)
        {
            using (WebEntityWrapper entityWrapper = new WebEntityWrapper())
            {
                WebEntities context = entityWrapper.Context;


                // All four port numbers must match. Only the first match is removed, and its row
                // is deleted if found.
                foreach (var cmd in m_waitingCommands)
                {
                    PatchCordWorkOrderCommand workOrderCommand = cmd as PatchCordWorkOrderCommand;
                    if (workOrderCommand != null && workOrderCommand.m_scannerPpPort == scannerPpPort && workOrderCommand.m_scannerCcPort == scannerCcPort &&
                            workOrderCommand.m_panelPpPort == panelPpPort && workOrderCommand.m_panelCcPort == panelCcPort)
                    {
                        int id = Command.GetId(cmd.m_commandID);
                        string timeStamp = Command.GetTimeStamp(cmd.m_commandID);

                        // remove command from scanner
                        Command commandInDB = context.Commands.FirstOrDefault(c => (c.ID == id) && (c.TimeStamp == timeStamp));
                        if (commandInDB != null)
                        {
                            context.DeleteObject(commandInDB);
                            context.SaveChanges();
                        }

                        m_waitingCommands.Remove(cmd);

                        return true;
                    }

                }
            }
                // Also reached when the waiting list is empty.
                return false;

        }

        // Remove previous SetScannerStateCommand command if exists
        public void RemoveSetScannerStateCommand()
        {
            // ToList takes a snapshot of the matches, so they can be removed from the list being
            // filtered.
            foreach (SetScannerStateCommand cmd in m_waitingCommands.OfType<SetScannerStateCommand>().ToList())
            {
                m_waitingCommands.Remove(cmd);
            }
            foreach (SetScannerStateCommand cmd in m_sentCommands.OfType<SetScannerStateCommand>().ToList())
            {
                m_sentCommands.Remove(cmd);
            }

            using (WebEntityWrapper entityWrapper = new WebEntityWrapper())
            {
                WebEntities context = entityWrapper.Context;

                // Rows are matched by CommandType, the class name stored by AddCommandToDb, so
                // rows of every status are deleted.
                var commands = context.Commands.Where(c => c.Scanner.EquipID == EquipID && c.CommandType == "SetScannerStateCommand");
                foreach (var cmd in commands)
                {
                    context.DeleteObject(cmd);
                }
                context.SaveChanges();
            }
        }
        #endregion

        #region Quick Installation

        public void CheckState()
        {
            // Elapsed time since the last communication; CheckState compares its TotalSeconds with
            // the limit for the current state.
            TimeSpan timer = DateTime.Now - LastComm;
            int commTime = -1;
            if(State != ScannerState.Off)
            {

                // For example, a scanner in a non-Off state other than NewInstallation that was
                // last heard 35 seconds ago exceeds 30 and goes Off, while NewInstallation at 35
                // seconds stays under 50.
                commTime = COMM_FAIL;
                if (State == ScannerState.NewInstallation)
                {
                    commTime = COMM_FAIL_NEW_INSTALL;
                }
                if (timer.TotalSeconds > commTime)
                {
                    // The Off transition passes the current HW, FW, SW and estimate, so only the
                    // state differs, and it is saved and alarmed through SetScannerState.
                    SetScannerParams(ScannerState.Off, HW, FW, SW, EstScanTime);                    
                }
            }
        }

        #endregion

        public void SetScannerState(ScannerState state)
        {
            // Sets the current thread's culture through ConfigurationManager before any alarm is
            // raised.
            ConfigurationManager.Instance.SetCulture(Thread.CurrentThread); 

            // Off to non-Off logs and raises an alarm only when ConfigurationManager.AllowAlarms
            // is set; non-Off to Off always raises an alarm; other transitions raise none.
            if(m_state == ScannerState.Off && state != ScannerState.Off && ConfigurationManager.AllowAlarms)
            {
                // This is Scanner Comm Restored
                LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, DateTime.Now.ToString() + " Scanner " + EquipID + " communication restored");
                NotifyManager.Instance.RaiseScannerAlarm(EquipID, state);
            }
            else if(m_state != ScannerState.Off && state == ScannerState.Off)
            {
                // This is Scanner Comm Failure
                NotifyManager.Instance.RaiseScannerAlarm(EquipID, state);               
            }

            // For example, NewInstallation to Off sets the flag, so a later Off to NewInstallation
            // keeps the image; any state outside Off and the two new-install modes clears it, so a
            // later switch into new installation wipes the image.
            if((m_state == ScannerState.NewInstallation || m_state == ScannerState.QuickNewInstallation) && state == ScannerState.Off)
            {
                // for quick NI record was still in new install mode
                PreviousNewInstall = true;
            }
            else if(state != ScannerState.Off)
            {
                // nex state scanner is not in NI
                if(state != ScannerState.NewInstallation && state != ScannerState.QuickNewInstallation)
                {
                    PreviousNewInstall = false;
                }
            }

            // The new state is stored before ClearScannerImage runs.
            m_state = state;

            // for switching to NI
            if (!PreviousNewInstall && (state == ScannerState.NewInstallation || state == ScannerState.QuickNewInstallation))
            {
                ClearScannerImage(true);
            }
        }

        /// <summary>
        /// Updates only the in-memory field, without persisting anything or raising alarms;
        /// CheckState measures from this value.
        /// </summary>
        public void SetLastComm(DateTime commTime)
        {
            m_lastComm = commTime;
        }

        /// <summary>
        /// Like SetLastComm, this only updates the in-memory field and saves nothing.
        /// </summary>
        public void SetEstTime(int estTime)
        {
            m_estScanTime = estTime;
        }

        public void SetConnectType(ConnectType connectType)
        {
            using (WebEntityWrapper entityWrapper = new WebEntityWrapper())
            {
                WebEntities context = entityWrapper.Context;
                using (new Locker(m_locker, LockerType.Write))
                {
                    // Attaching before the assignment lets the change tracker mark Architecture as
                    // modified, so SaveChanges writes it. Detaching afterwards frees this instance
                    // from the context, which is disposed at the end of the using block.
                    context.Attach(this);
                    // The byte cast keeps only the low 8 bits of the enum value before it is
                    // stored in the int column.
                    this.Architecture = (byte)connectType;
                    // ChangeMonitor is told of the update in the same context, before the save.
                    ChangeMonitor.Instance.SetChange(context, this, ChangeStatus.Update);
                    context.SaveChanges();
                    context.Detach(this);
                }
            }
        }

        public void SetMac(string mac)
        {
            using (WebEntityWrapper entityWrapper = new WebEntityWrapper())
            {
                WebEntities context = entityWrapper.Context;

                using (new Locker(m_locker, LockerType.Write))
                {
                    context.Attach(this);
                    // Saved even when the MAC is unchanged, unlike SetIP.
                    Mac = mac;
                    ChangeMonitor.Instance.SetChange(context, this, ChangeStatus.Update);
                    context.SaveChanges();
                    context.Detach(this);
                }
            }
        }

        public void SetIP(string ip)
        {
            using (WebEntityWrapper entityWrapper = new WebEntityWrapper())
            {
                WebEntities context = entityWrapper.Context;

                // Skips the lock and the database write when the IP is unchanged; the comparison
                // is ordinal and case-sensitive.
                if(IP != ip)
                {
                    using (new Locker(m_locker, LockerType.Write))
                    {
                        context.Attach(this);
                        IP = ip;
                        ChangeMonitor.Instance.SetChange(context, this, ChangeStatus.Update);
                        context.SaveChanges();
                        context.Detach(this);
                    }
                }
                
            }
        }

        public void SetScannerParams(ScannerState state, int scannerHW, int scannerFW, int scannerSW, int estTime)
        {
            using (WebEntityWrapper entityWrapper = new WebEntityWrapper())
            {
                WebEntities context = entityWrapper.Context;
                try
                {
                    // For example, with the same versions and state but an estimate of 40 instead
                    // of -1, only the estimate is updated, and SaveChanges still runs.
                    using (new Locker(m_locker, LockerType.Write))
                    {
                        context.Attach(this);

                        bool isChanged = false; // To avoid unnecesary DB update
                                                // update scanner info
                        if (HW != scannerHW || FW != scannerFW || SW != scannerSW)
                        {
                            HW = scannerHW;
                            FW = scannerFW;
                            SW = scannerSW;
                            isChanged = true;
                        }

                        // update scanner state
                        if (m_state != state)
                        {
                            // Going through SetScannerState raises the transition alarms and may
                            // run ClearScannerImage, which uses its own context, while this
                            // instance is attached here.
                            SetScannerState(state);
                            isChanged = true;
                        }

                        // update estimated scan time
                        if (m_estScanTime != estTime)
                        {
                            SetEstTime(estTime);
                            isChanged = true;
                        }

                        if (isChanged == true)
                        {
                            // State and estimate are not mapped columns, so a change to them alone
                            // modifies no column of this entity; SaveChanges still runs after
                            // ChangeMonitor.SetChange.
                            ChangeMonitor.Instance.SetChange(context, this, ChangeStatus.Update);
                            context.SaveChanges();
                        }

                        context.Detach(this);
                    }

                }
                catch (InvalidOperationException ex)
                {
                    // An InvalidOperationException anywhere in the block is written to the debug
                    // log and not rethrown.
                    LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                }
            }
        }
        public string GetScannerTrapDetails()
        {
            // Gives the scanner equipment type name, the quoted EquipName and the connect type
            // name, separated by commas.
            return String.Format("{0} '{1}', {2}", Helper.GetEnumValueName(EquipmentType.Scanner) , EquipName , Helper.GetEnumValueName((ConnectType)Architecture));
        }

        public void ClearScannerImage(bool isNewInstall)
        {
            using (WebEntityWrapper entityWrapper = new WebEntityWrapper())
            {
                WebEntities context = entityWrapper.Context;

                // Collects the IDs of the smart and contact panels found on this scanner's ports,
                // for the bulk clears after the loop.
                List<int> panelIDs = new List<int>();

                // Ports are read together with their panels before the related data below is
                // deleted.
                var list = context.ScannerPorts.Include("BasePanel").Where(sp => sp.Scanner.EquipID == EquipID).ToList();

                // Removes auto-detected ports, temp reports, work orders and patch cords of this
                // scanner before the ports themselves are reset.
                AutoDetectionManager.Instance.RemovePorts(EquipID);
                ClearTempReports();
                WorkOrdersManager.Instance.DeleteAll(EquipID);
                PortConnectionManager.DeleteAllPatchCords(EquipID);
                

                foreach (ScannerPort sp in list)
                {
                    // For each port, the LED flag is cleared and the panel's LEDs are turned off.
                    // Outside new installation, the panel is detached from the port here; in new
                    // installation, it is only flagged to ChangeMonitor, and the detachment
                    // follows after the save.
                    sp.LedStatus = false;
                    WebEntities.LoadReference(sp.BasePanelReference);
                    if (sp.BasePanel != null)
                    {
                        SmartPanel panel = sp.BasePanel as SmartPanel;
                        if(panel != null)
                        {
                            panel.ClearPanelLeds();
                            panelIDs.Add(sp.BasePanel.EquipID);
                            if(isNewInstall == false)
                            {
                                sp.DisattachPanel(false, context);   
                            }
                            else 
                            {
                                ChangeMonitor.Instance.SetChange(context, panel, ChangeStatus.Update);
                            }
                        }

                        ContactPanel cpanel = sp.BasePanel as ContactPanel;
                        if(cpanel != null)
                        {
                            cpanel.ClearContactPanelLeds();
                            panelIDs.Add(sp.BasePanel.EquipID);
                            if (isNewInstall == false)
                            {
                                sp.DisattachContactPanel(false, context);
                            }
                            else
                            {
                                // In new installation, each contact-panel port with a front-side
                                // attached port is flagged, together with that attached port.
                                cpanel.Ports.Load();
                                foreach(ContactPanelPort cpp in cpanel.Ports)
                                {
                                    Port attachedPort = cpp.GetAttachedPort(Port.Side.Front, false);
                                    if(attachedPort != null)
                                    {
                                        ChangeMonitor.Instance.SetChange(context, cpp, ChangeStatus.Update);
                                        ChangeMonitor.Instance.SetChange(context, attachedPort, ChangeStatus.Update);
                                    }
                                }
                                ChangeMonitor.Instance.SetChange(context, cpanel, ChangeStatus.Update);
                            }
                        }
                        
                    }

                    //send panel leds off
                    if (sp.PanelHWID > 0 && isNewInstall == false)
                    {
                        // Detach commands are sent only outside new installation and only for
                        // ports that report a non-zero panel HWID.
                        sp.SendDisattachCommand();
                    }
                }
                SmartPanel.ClearAttachedSwPorts(panelIDs);
                BasePanel.ClearScannedConnections(panelIDs);
                SmartPanel.ClearChannelStates(panelIDs);
                // Empties both queues and deletes this scanner's Command rows. It runs before the
                // new-install loop below, so anything that loop queues is not removed by it.
                ClearCommands();

                context.SaveChanges();

                // In new installation, each port is reset to its unattached defaults. For each
                // port that had a panel, a detach ScannerPortAttachCommand is built with that
                // panel's port count and passed to AddToLicenseSite with the panel's equipment
                // type.
                if (isNewInstall == true)
                {
                    foreach (ScannerPort sp in list)
                    {
                        // The panel is read before the reference is cleared, because the change
                        // record and the port count still need it.
                        BasePanel panel = sp.BasePanel;
                        sp.BasePanel = null; // disattach panel
                        sp.IsActive = false;
                        sp.IsAttached = false;
                        sp.IsConnected = false;
                        sp.PanelFW = 0;
                        sp.PanelHW = 0;
                        sp.PanelHWID = 0;
                        sp.PanelHWType = 0;
                        sp.PanelVersion = (byte)PanelVersion.Undefined;
                        sp.PanelNumOfPort = 0;
                        sp.BoxType = (byte)BoxType.Undefined;
                        ChangeMonitor.Instance.SetChange(context, sp, ChangeStatus.Update);
                        int panelNumOfPorts = 0;
                        if (panel != null)
                        {
                            ChangeMonitor.Instance.SetChange(context, panel, ChangeStatus.Update);
                            panelNumOfPorts = panel.NumOfPorts;
                        }
                        if (panel != null)
                        {
                            ScannerPortAttachCommand scannerPortAttachCommand = new ScannerPortAttachCommand(sp.PortNum, (ScannerPortType)(byte)sp.Type, false, (ConnectType)(byte)Architecture, this, panelNumOfPorts);
                            scannerPortAttachCommand.AddToLicenseSite((EquipmentType)panel.EquipType);
                        }
                    }
                }

                // Alarms of this scanner are deleted last, and then the port changes are saved.
                NotifyManager.DeleteAlarms(EquipID);
                context.SaveChanges();
            }

        }

        public void ClearCommands()
        {
            using (WebEntityWrapper entityWrapper = new WebEntityWrapper())
            {
                WebEntities context = entityWrapper.Context;
                // Both in-memory queues are emptied before every Command row of this scanner,
                // whatever its status, is deleted.
                m_waitingCommands.Clear();
                m_sentCommands.Clear();

                var list = context.Commands.Where(c => c.Scanner.EquipID == EquipID);
                foreach (var c in list)
                {
                    context.DeleteObject(c);
                }
                context.SaveChanges();
            }
        }

        public void ClearTempReports()
        {
            using (WebEntityWrapper entityWrapper = new WebEntityWrapper())
            {
                WebEntities context = entityWrapper.Context;
                // Temp reports are found through their scanner port's scanner.
                var list = context.TempReports.Where(tp => tp.ScannerPort.Scanner.EquipID == EquipID);
                foreach (var c in list)
                {
                    context.DeleteObject(c);
                }
                context.SaveChanges();
            }
        }

        public override void AddPorts(WebEntities context)
        {
            // Creates NumOfPorts/2 PP ports numbered from 1, then as many CC ports numbered from
            // 1, then one LanPort numbered 1. For example, NumOfPorts 16 gives PP 1 to 8 and CC 1
            // to 8, while 15 gives 7 of each because of the integer division.
            ScannerPortType curType = ScannerPortType.PP;
            
            //create ports
            for (int i = 0; i <= 1; i++)
            {
                for (int j = 1; j <= NumOfPorts / 2; j++)
                {
                    ScannerPort scannerPort = new ScannerPort();
                    scannerPort.PortNum = j;
                    scannerPort.Type = (byte)curType;
                    scannerPort.Scanner = this;

                    // Closed Link
                    scannerPort.PanelFW = 0;
                    scannerPort.PanelHW = 0;
                    scannerPort.PanelHWID = 0;
                    scannerPort.PanelVersion = (byte)PanelVersion.Undefined;
                    scannerPort.PanelHWType = 0;
                    scannerPort.BoxType = (byte)BoxType.Undefined;
                    context.AddToScannerPorts(scannerPort);
                    // Each port is saved as soon as it is added.
                    context.SaveChanges();
                }
                // The outer loop runs twice and switches to CC after the first pass.
                curType = ScannerPortType.CC;
            }
            //create LC-LC port
            LanPort lanPort = new LanPort();
            lanPort.PortNum = 1;
            lanPort.RackEquipment = this;
            lanPort.IsCompatible = true;

            context.AddToPorts(lanPort);
            context.SaveChanges();

        }
        /// <summary>
        /// Checks whether other scanner port with specisfied paramethers exists
        /// and sends command to switch panel for both ports
        /// </summary>
        public bool CheckPanelMove(int portNum, int portType, int paneHwlId, int fw, int hw)
        {
            using (WebEntityWrapper entityWrapper = new WebEntityWrapper())
            {
                // Looks for another disconnected port of the same type that holds a panel with the
                // same hardware ID, hardware version and firmware version. Such a match means the
                // panel was moved, and a move from the old port to portNum is queued.
                ScannerPort port = entityWrapper.Context.ScannerPorts.FirstOrDefault(sp =>
                    sp.PortNum != portNum && sp.Type == portType && 
                    sp.PanelHWID == paneHwlId && sp.IsConnected == false && sp.BasePanel != null
                    && sp.PanelHW == hw && sp.PanelFW == fw && sp.Scanner.EquipID == EquipID);
                if (port != null)
                {
                    // The move is queued through ScannerManager under this EquipID rather than
                    // through AddCommand on this instance. The method returns true only when a
                    // matching port exists.
                    MovePanelCommand movePanelCommand = new MovePanelCommand(portNum, port.PortNum, (ScannerPortType)(byte)portType);
                    ScannerManager.Instance.AddCommand(movePanelCommand, EquipID);
                    return true;
                }
            }
            return false;
        }

        public List<ScannerPort> GetPorts()
        {
            using (WebEntityWrapper entityWrapper = new WebEntityWrapper())
            {
                // ToList runs the query before the context is disposed at the end of the using
                // block.
                return entityWrapper.Context.ScannerPorts.Where(sp => sp.Scanner.EquipID == EquipID).ToList();
            }
        }
        public void SetLedsToOff()
        {
            if(!ScannerPorts.IsLoaded)
            {
            	ScannerPorts.Load();
            }
            // Only the first port with LedStatus true is sent an off command; nothing is sent when
            // no port is lit.
            ScannerPort port = ScannerPorts.FirstOrDefault(p => p.LedStatus == true);
            if(port != null)
            {
                port.SendLedCommand(false);
            }
        }
        #region Static Methods
        public static string GetDecorated3DigitsVersion(int version)
        {
            // Uses bits 16 to 19 and bits 8 to 11 plus the full low byte. For example, 0x00020A05
            // gives 2.10.5, and zero in all three fields gives a dash.
            byte hw = (byte) (((byte)(version >> 16)) & 0xF);
            byte fw = (byte) (((byte)(version >> 8)) & 0xF);
            byte sw = ((byte) version);

            if (hw == 0 && fw == 0 && sw == 0)
                return "-";
            else
                return string.Format("{0}.{1}.{2}", hw, fw, sw);
        }

        public static string GetDecorated2DigitsVersion(int version)
        {
            // Uses bits 4 to 7 and bits 0 to 3. For example, 0x23 gives 2.3; higher bits are
            // ignored, so 0x123 also gives 2.3, and zero gives a dash.
            byte hw = (byte)(((byte)(version >> 4)) & 0xF);
            byte fw = (byte)(((byte)version) & 0xF);

            if (hw == 0 && fw == 0)
                return "-";
            else
                return string.Format("{0}.{1}", hw, fw);
        }
        #endregion
    }
}
