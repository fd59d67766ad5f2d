/*
 * Holds trap types, scanner ids, channel and work-order statuses, and per-kind port filters, and
 * decides whether a given filter matches this one. IsShouldSend passes only when every value in
 * the given filter's lists is in this instance's lists and each of this instance's port filters
 * contains the given one's names; IsShouldSendOrLog turns any exception into false. Filters are
 * stored as DataContractSerializer bytes, and null or unreadable bytes yield an empty filter.
 */
using ServerLogic.Discovery;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    [DataContract]
    [Serializable]
    public class TrapClientFilter
    {
        /// <summary>
        /// Filtered trap types.
        /// </summary>
        [DataMember]
        public List<object> TrapTypes { get; set; }

        /// <summary>
        /// Filtered Scanners Ids.
        /// </summary>
        [DataMember]
        public List<object> ScannersIds { get; set; }

        /// <summary>
        /// Filtered Channels status.
        /// </summary>
        [DataMember]
        public List<object> ChannelStatuses { get; set; }

        /// <summary>
        /// Filtered WO statuses
        /// </summary>
        [DataMember]
        public List<object> WoStatuses { get; set; }

        [DataMember]
        public ScannerPortFilter ScannerPortFilter { get; set; }
        [DataMember]
        public PanelPortFilter PanelPortFilter { get; set; }
        [DataMember]
        public PatchCordFilter PatchCordFilter { get; set; }

        /// <summary>
        /// Starts every list and port filter empty, not null. A fresh instance passed as the filter
        /// argument therefore matches any instance whose lists are non-null, since it holds nothing
        /// to look up.
        /// </summary>
        public TrapClientFilter()
        {
            ScannersIds = new List<object>();
            TrapTypes = new List<object>();
            ChannelStatuses = new List<object>();
            WoStatuses = new List<object>();

            this.ScannerPortFilter = new ScannerPortFilter();
            this.PanelPortFilter = new PanelPortFilter();
            this.PatchCordFilter = new PatchCordFilter();
        }

        /// <summary>
        /// Adds additional trap type filter type to current filter
        /// </summary>
        /// <param name="type"></param>
        public void AddTrapType(TrapType type)
        {
            // The name is added once. Only on that first add is the matching port filter replaced
            // by a new empty one, so a repeat call keeps values already set; types without a port
            // filter only add the name.
            if (!TrapTypes.Contains(type.ToString()))
            {
                TrapTypes.Add(type.ToString());
                switch (type)
                {
                    case TrapType.ScannerPort:
                        ScannerPortFilter = new ScannerPortFilter();
                        break;
                    case TrapType.PanelPort:
                        PanelPortFilter = new PanelPortFilter();
                        break;
                    case TrapType.PatchCord:
                        PatchCordFilter = new PatchCordFilter();
                        break;
                }
            }
        }

        /// <summary>
        /// IsShouldSend for a recipient's stored filter: a filter that fails the check is logged
        /// and gets nothing, so the other recipients are still served.
        /// </summary>
        public bool IsShouldSendOrLog(TrapClientFilter filter)
        {
            try
            {
                return IsShouldSend(filter);
            }
            catch (Exception ex)
            {
                CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return false;
            }
        }

        /// <summary>
        /// Check current trap with given client filter
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public bool IsShouldSend(TrapClientFilter filter)
        {
            // Example: this TrapTypes {ScannerPort, PatchCord} against filter TrapTypes
            // {ScannerPort} passes this step, while against {PanelPort} it returns false at once.
            if (filter == null)
            {
                return false;
            }

            // A null list on this side skips its check and lets any values through. An empty list
            // fails any filter that has values in that list.
            if (this.TrapTypes != null)
            {
                foreach (var item in filter.TrapTypes)
                {
                    // Items are compared as strings here and in the three loops below. Contains on
                    // an object list finds a string only if the list holds that same string, as
                    // AddTrapType stores names.
                    if (!TrapTypes.Contains(item.ToString()))
                    {
                        return false;
                    }
                }
            }

            if (ScannersIds != null)
            {
                foreach (var item in filter.ScannersIds)
                {
                    if (!ScannersIds.Contains(item.ToString()))
                    {
                        return false;
                    }
                }
            }

            if (ChannelStatuses != null)
            {
                foreach (var item in filter.ChannelStatuses)
                {
                    if (!ChannelStatuses.Contains(item.ToString()))
                    {
                        return false;
                    }
                }
            }

            if (WoStatuses != null)
            {
                foreach (var item in filter.WoStatuses)
                {
                    if (!WoStatuses.Contains(item.ToString()))
                    {
                        return false;
                    }
                }
            }

            // Each port check defaults to passing, so a null port filter on this side accepts
            // anything. The ScannerPortFilter and PanelPortFilter calls bind to their typed
            // overloads, which also check the panel-type list and, for panels, the panel-port
            // list.
            var scannerPortIsSubFilter = true;
            var panelPortIsSubFilter = true;
            var patchCordIsSubFilter = true;

            if (this.ScannerPortFilter != null)
            {
                scannerPortIsSubFilter = this.ScannerPortFilter.IsSubFilter(filter.ScannerPortFilter);
            }
            if (this.PanelPortFilter != null)
            {
                panelPortIsSubFilter = this.PanelPortFilter.IsSubFilter(filter.PanelPortFilter);
            }
            if (this.PatchCordFilter != null)
            {
                patchCordIsSubFilter = this.PatchCordFilter.IsSubFilter(filter.PatchCordFilter);
            }
            
            return scannerPortIsSubFilter && panelPortIsSubFilter && patchCordIsSubFilter;
        }

        /// <summary>
        /// Serializes this filter object.
        /// </summary>
        /// <returns></returns>
        public byte[] SerializeFilter()
        {
            // The XML bytes pass through a Binary wrapper and come back with the same content.
            var serializer = new DataContractSerializer(typeof(TrapClientFilter));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, this);
            var filter = new System.Data.Linq.Binary(stream.ToArray());
            return filter.ToArray();
        }

        /// <summary>
        /// Deserializes the filter from its serialized bytes. 
        /// </summary>
        /// <param name="filter">The bytes of the serialized filter.</param>
        /// <returns>A <see cref="TrapClientFilter"/> object that was deserialized.</returns>
        public static TrapClientFilter DeserializeFilter(byte[] filter)
        {
            try
            {
                // Null input and any read failure both give a new empty filter, so the result is
                // never null.
                var trapFilter = new TrapClientFilter();
                if (filter == null)
                {
                    return new TrapClientFilter();
                }

                var memStream = new MemoryStream(filter) {Position = 0};
                var serializer = new DataContractSerializer(typeof(TrapClientFilter));
                // DataContractSerializer skips the constructor, so lists missing from the stored
                // XML come back null; IsShouldSend treats such lists on this side as no
                // constraint.
                trapFilter = (TrapClientFilter)serializer.ReadObject(memStream);
                return trapFilter;
            }
            catch (Exception)
            {
                return new TrapClientFilter();
            }
        }
    }


    /// <summary>
    /// Represents base TrapFilter for trap types
    /// </summary>
    [DataContract]
    [Serializable]
    public abstract class TrapFilter
    {

    }
}
