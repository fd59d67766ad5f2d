/*
 * Panel-port trap filter that adds panel-port type names to the scanner-port filter's hardware,
 * connect and panel-type lists, each value held as its enum name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServerLogic.Backup;

namespace ServerLogic.Models
{

    [DataContract]
    [Serializable]
    public class PanelPortFilter : ScannerPortFilter
    {
        /// <summary>
        /// Filtered type of PanelPort logical group.
        /// </summary>
        [DataMember]
        public List<string> PanelPortValues { get; set; }

        /// <summary>
        /// Reassigns the three lists the base constructors already created, so all four lists start
        /// empty.
        /// </summary>
        public PanelPortFilter()
        {
            PanelPortValues = new List<string>();
            HwTypeValues = new List<string>();
            ConnectTypeValues = new List<string>();
            PanelTypeValues = new List<string>();
        }

        /// <summary>
        /// Appends the name even if it is already present; duplicates do not change the IsSubFilter
        /// result.
        /// </summary>
        public void SetPanelPortType(FilterPanelPort type)
        {
            PanelPortValues.Add(type.ToString());
        }

        /// <summary>
        /// True when each name in f's four lists also appears in this filter's matching list, and
        /// empty lists in f always pass. Example: with this PanelPortValues {X, Y}, f {X} gives
        /// true and f {Z} gives false.
        /// </summary>
        public bool IsSubFilter(PanelPortFilter f)
        {
            foreach (var type in f.PanelPortValues)
            {
                if (!this.PanelPortValues.Contains(type))
                {
                    return false;
                }
            }
            foreach (var type in f.HwTypeValues)
            {
                if (!this.HwTypeValues.Contains(type))
                {
                    return false;
                }
            }

            foreach (var type in f.ConnectTypeValues)
            {
                if (!this.ConnectTypeValues.Contains(type))
                {
                    return false;
                }
            }

            foreach (var type in f.PanelTypeValues)
            {
                if (!this.PanelTypeValues.Contains(type))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
