/*
 * Holds the criteria an alarm report can be filtered by: From/To date bounds for opening,
 * completion and due dates, lists of ids, a few single numbers and free-text fields. It has no
 * logic; nullable types and reference fields let each criterion be left unset.
 */
using System;
using System.Collections.Generic;

namespace ServerLogic.Reports
{
    public class AlarmFilters
    {
        /// <summary>
        /// Each From/To pair bounds one date range, and either end can be null on its own.
        /// </summary>
        public DateTime? OpenDateFrom;
        public DateTime? OpenDateTo;
        public DateTime? CompDateFrom;
        public DateTime? CompDateTo;

        public List<int> ScannerIds;
        public List<int> StatusIds;
        public List<int> AssignedToAlarmsUserIds;
        public List<int> CategoryIds;
        public string OutletName;
        public string MarkedNumber;

        public List<int> CableTypeIds;
        public List<int> CableColorIds;
        public Double? CableLength;
        public int? PortNumber;
        public List<int> HardwareTypeIds;
        public List<int> ConnectTypeIds;
        public List<int> PanelTypeIds;
        public string ScannerName;
        public int? NumberOfPorts;

        public List<int> CreatorUserIds;
        public List<int> AssignedUserIds;

        public DateTime? DueDateFrom;
        public DateTime? DueDateTo;

        public string Details;

        //Components
        public List<int> PortTypeIds;
        public string PanelName;
        public string ModelNumber;
        public string SwitchName;
        public string IP;
        public string MAC;


    }

}
