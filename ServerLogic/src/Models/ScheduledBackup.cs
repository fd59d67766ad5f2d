/*
 * Stores a scheduled job (type, frequency, hour, and optional day-of-week, day-in-month and month)
 * as an entity whose setters report each change to the change tracking of its object context.
 * UpdateSceduler writes every schedule field in one call. CalculateScheduledDate turns the stored
 * fields and the current local time into the next run time, using different rules per scheduling
 * type. Timestamp is an unmapped field set when the object is constructed.
 */
using System;
using System.Linq;
using CommonServersLib;

namespace ServerLogic.Models
{
    [Serializable()]
    [System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "ScheduledBackup")]
    public partial class ScheduledBackup : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new ScheduledBackup object.
        /// </summary>
        /// <param name="backupID">Initial value of the BackupID property.</param>
        /// <param name="type">Initial value of the Type property.</param>
        /// <param name="frequency">Initial value of the Frequency property.</param>
        /// <param name="hour">Initial value of the Hour property.</param>
        /// <param name="jobName">Initial value of the JobName property.</param>
        public static ScheduledBackup CreateScheduledBackup(global::System.Int32 backupID, global::System.Int32 type, global::System.Int32 frequency, global::System.Int32 hour, global::System.String jobName)
        {
            ScheduledBackup scheduledBackup = new ScheduledBackup();
            scheduledBackup.BackupID = backupID;
            scheduledBackup.Type = type;
            scheduledBackup.Frequency = frequency;
            scheduledBackup.Hour = hour;
            scheduledBackup.JobName = jobName;
            return scheduledBackup;
        }

        #endregion

        #region Primitive Properties

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 BackupID
        {
            get
            {
                return _BackupID;
            }
            set
            {
                // Only this key setter skips the change notifications when the value is unchanged.
                // The other setters report a change on every assignment.
                if (_BackupID != value)
                {
                    this.ReportPropertyChanging("BackupID");
                    _BackupID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "BackupID");
                    this.ReportPropertyChanged("BackupID");
                }
            }
        }
        private global::System.Int32 _BackupID;

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Type
        {
            get
            {
                return _Type;
            }
            set
            {
                this.ReportPropertyChanging("Type");
                _Type = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Type");
                this.ReportPropertyChanged("Type");
            }
        }
        private global::System.Int32 _Type;

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Frequency
        {
            get
            {
                return _Frequency;
            }
            set
            {
                this.ReportPropertyChanging("Frequency");
                _Frequency = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Frequency");
                this.ReportPropertyChanged("Frequency");
            }
        }
        private global::System.Int32 _Frequency;

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Int32> MonthInYear
        {
            get
            {
                return _MonthInYear;
            }
            set
            {
                this.ReportPropertyChanging("MonthInYear");
                _MonthInYear = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "MonthInYear");
                this.ReportPropertyChanged("MonthInYear");
            }
        }
        private Nullable<global::System.Int32> _MonthInYear;

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Int32> DayOfWeek
        {
            get
            {
                return _DayOfWeek;
            }
            set
            {
                this.ReportPropertyChanging("DayOfWeek");
                _DayOfWeek = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DayOfWeek");
                this.ReportPropertyChanged("DayOfWeek");
            }
        }
        private Nullable<global::System.Int32> _DayOfWeek;

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Int32> DayInMonth
        {
            get
            {
                return _DayInMonth;
            }
            set
            {
                this.ReportPropertyChanging("DayInMonth");
                _DayInMonth = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DayInMonth");
                this.ReportPropertyChanged("DayInMonth");
            }
        }
        private Nullable<global::System.Int32> _DayInMonth;

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Hour
        {
            get
            {
                return _Hour;
            }
            set
            {
                this.ReportPropertyChanging("Hour");
                _Hour = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Hour");
                this.ReportPropertyChanged("Hour");
            }
        }
        private global::System.Int32 _Hour;

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String JobName
        {
            get
            {
                return _JobName;
            }
            set
            {
                this.ReportPropertyChanging("JobName");
                // Passing false marks JobName as non-nullable, so SetValidValue rejects a null
                // name.
                _JobName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "JobName");
                this.ReportPropertyChanged("JobName");
            }
        }
        private global::System.String _JobName;
        #endregion

        #region Navigation Properties

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        [System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_ReportTemplate_ScheduledBackup", "ReportTemplate")]
        public global::System.Data.Objects.DataClasses.EntityCollection<ReportTemplate> ReportTemplates
        {
            get
            {
                // Report templates linked to this backup through the
                // FK_ReportTemplate_ScheduledBackup relationship.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ReportTemplate>("ServerLogic.FK_ReportTemplate_ScheduledBackup", "ReportTemplate");
            }
            set
            {
                // A null assignment is ignored and leaves the existing collection in place.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ReportTemplate>("ServerLogic.FK_ReportTemplate_ScheduledBackup", "ReportTemplate", value);
                }
            }
        }

        #endregion




        #region Additional Data Members

        /// <summary>
        /// Has no EDM or data-member attribute, so it lives only on the object and is not stored
        /// with the entity.
        /// </summary>
        private DateTime m_timestamp;

        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        #endregion
    }
    public partial class ScheduledBackup
    {
        #region Constructors
        public ScheduledBackup()
        {
            m_timestamp = System.DateTime.Now.ToUniversalTime();
        }

        #endregion
        /// <summary>
        /// Writes all fields whatever the type, so unused ones (for example MonthInYear on a daily
        /// job) are stored too. The enum arguments are stored as their integer values.
        /// </summary>
        public void UpdateSceduler(
               SchedulingType type, int frequency, int monthInYear,
                                        DayOfWeek dayOfWeek, int dayInMonth, int hour)
        {
            Type = (int)type;
            Frequency = frequency;
            DayOfWeek = (int)dayOfWeek;
            DayInMonth = dayInMonth;
            MonthInYear = monthInYear;
            Hour = hour;
        }

        public DateTime CalculateScheduledDate()
        {
            // An unrecognised Type falls through the switch and returns DateTime.MaxValue.
            DateTime scheduledDate = DateTime.MaxValue;

            DateTime now = DateTime.Now;
            switch (Type)
            {
                case (int)SchedulingType.Secondly:
                    // Drops the milliseconds before adding Frequency seconds. For example,
                    // 10:15:30.7 with Frequency 20 gives 10:15:50.
                    scheduledDate = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, 0);
                    scheduledDate = scheduledDate.AddSeconds(Frequency);
                    break;

                case (int)SchedulingType.Minutely:
                    // Truncates to the whole minute, then adds Frequency. For example, 10:15:30
                    // with Frequency 5 gives 10:20:00.
                    scheduledDate = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
                    scheduledDate = scheduledDate.AddMinutes(Frequency);
                    break;

                case (int)SchedulingType.Hourly:
                    // Rounds the hour down to a multiple of Frequency, then adds one step. For
                    // example, hour 10 with Frequency 4 gives 08:00 plus 4 hours, which is 12:00.
                    // A Frequency of 0 throws DivideByZeroException.
                    scheduledDate = new DateTime(now.Year, now.Month, now.Day, (now.Hour / Frequency) * Frequency, 0, 0);
                    scheduledDate = scheduledDate.AddHours(Frequency);
                    break;

                case (int)SchedulingType.Daily:
                    // Uses today at Hour if that time has not passed yet, otherwise moves forward
                    // Frequency days. For example, Hour 2 at 10:00 with Frequency 1 gives tomorrow
                    // at 02:00.
                    scheduledDate = new DateTime(now.Year, now.Month, now.Day, Hour, 0, 0);
                    if (now > scheduledDate)
                    {
                        scheduledDate = scheduledDate.AddDays(Frequency);
                    }
                    break;

                case (int)SchedulingType.Weekly:
                    // DayOfWeek holds a System.DayOfWeek value, where Sunday is 0. For example,
                    // target Wednesday (3) on a Friday (5) gives -2, which with Frequency 1
                    // becomes 5 days later.
                    int remainDays = DayOfWeek.Value - (int)(now.DayOfWeek);
                    if (remainDays < 0 ||
                        (remainDays == 0 && now > new DateTime(now.Year, now.Month, now.Day, Hour, 0, 0)))
                    {
                        // The same day after Hour also moves forward a whole Frequency of weeks.
                        remainDays += Frequency * 7;
                    }
                    scheduledDate = now.AddDays(remainDays);
                    scheduledDate = new DateTime(scheduledDate.Year, scheduledDate.Month, scheduledDate.Day, Hour, 0, 0);
                    break;

                case (int)SchedulingType.Monthly:

                    // DayInMonth must exist in the current month; for example, 31 in April throws
                    // ArgumentOutOfRangeException. AddMonths clamps to the month's last day, so 31
                    // January plus 1 month gives the last day of February.
                    scheduledDate = new DateTime(now.Year, now.Month, DayInMonth.Value, Hour, 0, 0);
                    if (now > scheduledDate)
                        scheduledDate = scheduledDate.AddMonths(Frequency);
                    break;

                case (int)SchedulingType.Yearly:
                    // The year comes from a second DateTime.Now read. A 29 February date throws in
                    // a non-leap year.
                    scheduledDate = new DateTime(System.DateTime.Now.Year, MonthInYear.Value, DayInMonth.Value, Hour, 0, 0);
                    if (now > scheduledDate)
                        scheduledDate = scheduledDate.AddYears(Frequency);
                    break;

                case (int)SchedulingType.OnceWhenStart:
                    // A run-once job is pushed ten years ahead.
                    scheduledDate = DateTime.Now.AddYears(10);
                    break;
            }

            return scheduledDate;
        }

        /// <summary>
        /// Get ScheduledBackup object that has requested id
        /// </summary>
        /// <param name="id">ScheduledBackup id</param>
        /// <param name="context">ObjectContext to use for query</param>
        /// <returns>ScheduledBackup object</returns>
        public static ScheduledBackup GetScheduledBackup(int id, WebEntities context)
        {
            // Returns null when no backup has the ID.
            return context.ScheduledBackup.FirstOrDefault( sb => sb.BackupID == id);
        }

    }

}
