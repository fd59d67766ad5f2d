/*
 * Stores a scanner report temporarily as a database row. The row keeps the report as Base64 text
 * produced by DataContractSerializer and is linked to both the Scanner and the ScannerPort it came
 * from. SerializeReport and DeserializeReport convert between a ScannerReport and that text, and
 * DeleteReports removes every stored report for one scanner port in a single save.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;
using System.Data.Linq;
using System.Xml.Serialization;

namespace ServerLogic.Models
{
    [Serializable]
    [EdmEntityType(NamespaceName = "ServerLogic", Name = "TempReport")]
    [DataContract(IsReference = true)]
    public class TempReport : EntityObject
    {
        public static TempReport CreateTempReport(int reportID)
        {
            return new TempReport()
            {
                ReportID = reportID,
            };
        }

        /// <summary>
        /// Key column. The setter skips change reporting when the value is the same.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public int ReportID
        {
            get
            {
                return _ReportID;
            }
            set
            {
                if (_ReportID != value)
                {
                    ReportPropertyChanging("ReportID");
                    _ReportID = StructuralObject.SetValidValue(value, "ReportID");
                    ReportPropertyChanged("ReportID");
                }
            }
        }
        private int _ReportID;


        /// <summary>
        /// Nullable text holding the output of SerializeReport.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Report
        {
            get
            {
                return _Report;
            }
            set
            {
                ReportPropertyChanging("Report");
                _Report = StructuralObject.SetValidValue(value, true, "Report");
                ReportPropertyChanged("Report");
            }
        }
        private string _Report;


        /// <summary>
        /// Reads and writes the related Scanner through the FK_TempReport_Scanner relationship; the
        /// value is null until that reference is loaded or set.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        [SoapIgnore]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_TempReport_Scanner", "Scanner")]
        public Scanner Scanner
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_TempReport_Scanner", "Scanner").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_TempReport_Scanner", "Scanner").Value = value;
            }
        }

        /// <summary>
        /// Assigning null is ignored, so the existing reference object is kept.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public EntityReference<Scanner> ScannerReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_TempReport_Scanner", "Scanner");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Scanner>("ServerLogic.FK_TempReport_Scanner", "Scanner", value);
                }
            }
        }
        
        [DataMember]
        [XmlIgnore]
        [SoapIgnore]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_TempReport_ScannerPort", "ScannerPort")]
        public ScannerPort ScannerPort
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScannerPort>("ServerLogic.FK_TempReport_ScannerPort", "ScannerPort").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScannerPort>("ServerLogic.FK_TempReport_ScannerPort", "ScannerPort").Value = value;
            }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<ScannerPort> ScannerPortReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScannerPort>("ServerLogic.FK_TempReport_ScannerPort", "ScannerPort");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ScannerPort>("ServerLogic.FK_TempReport_ScannerPort", "ScannerPort", value);
                }
            }
        }

        /// <summary>
        /// Writes the report as DataContract XML into memory and returns those bytes Base64
        /// encoded, which keeps the result safe to store in a text column.
        /// </summary>
        public static string SerializeReport(ScannerReport report)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(ScannerReport));

            MemoryStream toc = new MemoryStream();

            serializer.WriteObject(toc, report);

            Binary tocData = new Binary(toc.ToArray());

            return Convert.ToBase64String(tocData.ToArray());
        }

        /// <summary>
        /// Reverses SerializeReport. Input that is not valid Base64 raises FormatException before
        /// any XML is read.
        /// </summary>
        public static ScannerReport DeserializeReport(string report)
        {
            MemoryStream ms = new MemoryStream(Convert.FromBase64String(report));
            ms.Position = 0;

            DataContractSerializer serializer = new DataContractSerializer(typeof(ScannerReport));

            return (ScannerReport)serializer.ReadObject(ms);
        }

        /// <summary>
        /// Matches through the ScannerPort navigation, so reports with no scanner port are never
        /// deleted here. All deletions are committed together.
        /// </summary>
        public static void DeleteReports(int portID)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;

                var reports = context.TempReports.Where(r => r.ScannerPort.ScannerPortID == portID);

                foreach (var report in reports)
                {
                    context.DeleteObject(report);
                }

                context.SaveChanges();
            }
        }
    }
}
