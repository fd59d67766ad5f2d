#region Using directives

using System;
using System.ComponentModel;
using CrystalDecisions.CrystalReports.Engine;

#endregion

namespace ServerLogic.Reports
{
	#region Base class declaration

	/// <summary>
	/// Class that represents the AlarmReport Crystal Report.
	/// </summary>
	public class AlarmReport : ReportClass
	{
        #region Report fields/properties

        /// <summary>
        /// Property that returns/sets the report object's ResourceName.
        /// </summary>
        public override string ResourceName
		{
			get
			{
				return "AlarmReport.rpt";
			}
			set
			{
				// Setting the ResourceName property is not supported in this report class.
			}
		}
		/// <summary>
		/// Returns or sets a flag indicating if the report object is a 
		/// new generator/factory of subreports.
		/// </summary>
        public override bool NewGenerator
		{
			get
			{
				return true;
			}
			set
			{
				// Setting the NewGenerator property is not supported in this report class.
			}
		}
		/// <summary>
		/// Returns or sets the fully qualified resource name of the report object.
		/// </summary>
        public override string FullResourceName
		{
			get
			{
				return "ServerLogic.Reports.AlarmReport.rpt";
			}
			set
			{
				// Setting the FullResourceName property is not supported in this report class.
			}
		}
		#endregion
        
        #region Report sections

        /// <summary>
        /// Returns the named section 'Header' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Header
        {
            get
            {
                return this.ReportDefinition.Sections[0];
            }
        }

        /// <summary>
        /// Returns the named section 'ReportHeaderStatisticsSection' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section ReportHeaderStatisticsSection
        {
            get
            {
                return this.ReportDefinition.Sections[1];
            }
        }

        /// <summary>
        /// Returns the named section 'SectionAlarmbyOpenDate' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionAlarmbyOpenDate
        {
            get
            {
                return this.ReportDefinition.Sections[2];
            }
        }

        /// <summary>
        /// Returns the named section 'SectionAlarmbyOpenDateDays' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionAlarmbyOpenDateDays
        {
            get
            {
                return this.ReportDefinition.Sections[3];
            }
        }

        /// <summary>
        /// Returns the named section 'SectionAlarmbyScannersPie' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionAlarmbyScannersPie
        {
            get
            {
                return this.ReportDefinition.Sections[4];
            }
        }

        /// <summary>
        /// Returns the named section 'SectionAlarmbyScannersBar' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionAlarmbyScannersBar
        {
            get
            {
                return this.ReportDefinition.Sections[5];
            }
        }

        /// <summary>
        /// Returns the named section 'SectionAlarmbyScannersBoth' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionAlarmbyScannersBoth
        {
            get
            {
                return this.ReportDefinition.Sections[6];
            }
        }

        /// <summary>
        /// Returns the named section 'SectionAlarmbyStatusPie' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionAlarmbyStatusPie
        {
            get
            {
                return this.ReportDefinition.Sections[7];
            }
        }

        /// <summary>
        /// Returns the named section 'SectionAlarmbyStatusBar' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionAlarmbyStatusBar
        {
            get
            {
                return this.ReportDefinition.Sections[8];
            }
        }

        /// <summary>
        /// Returns the named section 'SectionAlarmbyStatusBoth' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionAlarmbyStatusBoth
        {
            get
            {
                return this.ReportDefinition.Sections[9];
            }
        }

        /// <summary>
        /// Returns the named section 'SectionAlarmbyCategoryPie' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionAlarmbyCategoryPie
        {
            get
            {
                return this.ReportDefinition.Sections[10];
            }
        }

        /// <summary>
        /// Returns the named section 'SectionAlarmbyCategoryBar' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionAlarmbyCategoryBar
        {
            get
            {
                return this.ReportDefinition.Sections[11];
            }
        }

        /// <summary>
        /// Returns the named section 'SectionAlarmbyCategoryBoth' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionAlarmbyCategoryBoth
        {
            get
            {
                return this.ReportDefinition.Sections[12];
            }
        }

        /// <summary>
        /// Returns the named section 'SectionAlarmbyAssignedPie' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionAlarmbyAssignedPie
        {
            get
            {
                return this.ReportDefinition.Sections[13];
            }
        }

        /// <summary>
        /// Returns the named section 'SectionAlarmbyAssignedBar' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionAlarmbyAssignedBar
        {
            get
            {
                return this.ReportDefinition.Sections[14];
            }
        }

        /// <summary>
        /// Returns the named section 'SectionAlarmbyAssignedBoth' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionAlarmbyAssignedBoth
        {
            get
            {
                return this.ReportDefinition.Sections[15];
            }
        }

        /// <summary>
        /// Returns the named section 'ReportHeaderEntriesSection' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section ReportHeaderEntriesSection
        {
            get
            {
                return this.ReportDefinition.Sections[16];
            }
        }

        #endregion
	}
	#endregion
}
