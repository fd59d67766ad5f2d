/*
 * Patch-cord trap filter that holds hardware-type and connection-state names as string lists; the
 * scanner-port and panel-port filters build on it.
 */
using ServerLogic.Backup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    [DataContract]
    [Serializable]
    public class PatchCordFilter : TrapFilter
    {
        /// <summary>
        /// Filtered HwType of panel.
        /// </summary>
        [DataMember]
        public List<string> HwTypeValues { get; set; }

        /// <summary>
        /// Filtered connect type of PanelPort.
        /// </summary>
        [DataMember]
        public List<string> ConnectTypeValues { get; set; }

        public PatchCordFilter()
        {
            HwTypeValues = new List<string>();
            ConnectTypeValues = new List<string>();
        }

        /// <summary>
        /// Sets the Hardware Type of selected port.
        /// </summary>
        /// <param name="type"></param>
        public void SetHwType(PanelHWType type)
        {
            HwTypeValues.Add(type.ToString());
        }

        /// <summary>
        /// Appends the Connected name for true and the Disconnected name for false; repeated calls
        /// can leave both names in the list.
        /// </summary>
        public void SetConnectType(bool isConnected)
        {
            ConnectTypeValues.Add(isConnected
                    ? FilterConnectType.Connected.ToString()
                    : FilterConnectType.Disconnected.ToString());
        }

        /// <summary>
        /// True when every name in f's two lists is found in this filter's lists, in any order or
        /// count, so an f with empty lists always passes. Example: this ConnectTypeValues
        /// {Connected} gives false against f {Connected, Disconnected} and true against f
        /// {Connected}.
        /// </summary>
        public bool IsSubFilter(PatchCordFilter f)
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

            return true;
        }
    }
}
