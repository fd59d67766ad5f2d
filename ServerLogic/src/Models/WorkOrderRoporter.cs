/*
 * Report row for one work order, nearly all fields text. The start date is kept both as
 * StartDateGraphDT, a DateTime, and as the strings StartDate and StartDateGraph.
 */
using System;

namespace ServerLogic.Models
{
    public class WorkOrderRoporter
    {
        public int Id;
        public string Status;
        public int ScannerId;        
        public string IsConnected;
        public string Type;
        public string StartDate;
        public DateTime StartDateGraphDT;
        public string StartDateGraph;
        public string DueDate;
        public string CompletionDate;
        public string CreatedBy;
        public string AssignedTo;
        public string Detatils;

        public WorkOrderRoporter()
        {
        }
    }
}
