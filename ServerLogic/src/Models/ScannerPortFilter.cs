/*
 * Scanner-port trap filter that adds ScannerPortType names (PP or CC) to the patch-cord filter's
 * hardware and connect lists; PanelPortFilter builds on it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServerLogic.Backup;

namespace ServerLogic.Models
{
    [DataContract]
    [Serializable]
    public class ScannerPortFilter : PatchCordFilter
    {
        /// <summary>
        /// Filtered type of panel (PP or CC ).
        /// </summary>
        [DataMember]
        public List<string> PanelTypeValues { get; set; }

        /// <summary>
        /// Recreates the two lists the PatchCordFilter constructor already made and adds the
        /// panel-type list, so all three start empty.
        /// </summary>
        public ScannerPortFilter()
        {
            HwTypeValues = new List<string>();
            ConnectTypeValues = new List<string>();
            PanelTypeValues = new List<string>();
        }

        /// <summary>
        /// Sets the Panel Type of selected port.
        /// </summary>
        /// <param name="type"></param>
        public void SetPanelType(ScannerPortType type)
        {
            PanelTypeValues.Add(type.ToString());
        }

        /// <summary>
        /// An overload, not an override, chosen when both sides are typed ScannerPortFilter; it
        /// repeats the base checks and adds the panel-type list. Example: this PanelTypeValues {PP}
        /// with f {CC} gives false, and an f without panel types gives true.
        /// </summary>
        public bool IsSubFilter(ScannerPortFilter f)
        {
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
