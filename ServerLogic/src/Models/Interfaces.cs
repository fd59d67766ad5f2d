/*
 * Contracts for entity classes: a scanned channel with its MacIp entity collection and attached
 * terminal equipment, an executable item run against a WebEntities context, a port with nullable
 * flags, and equipment SNMP fields.
 */
using System.Data.Objects.DataClasses;

namespace ServerLogic.Models
{
    public interface IChannelScanned
    {
        EntityCollection<MacIp> MacIps { get; set; }

        bool IsMacIpExists(string ip, string mac);

        ITerminalEquip AttachedTermEquipment(bool isPreloaded = false, WebEntities context = null);
    }

    public interface IExecutableWo
    {
        void Execute(WebEntities context);

        void MakePastDue(WebEntities context);

        void AddToScanner();

        bool CanExecute();
    }

    public interface IScannedPort
    {
        /// <summary>
        /// Both flags are nullable, so callers must handle null as well as true and false.
        /// </summary>
        bool? IsConnected { get; set; }

        bool? EnablePortUse { get; set; }
    }

    public interface ITerminalEquip
    {
        bool IsCompatible { get; set; }

        string MAC { get; set; }

        string IP { get; set; }

        string SnmpContact { get; set; }

        string SnmpDesc { get; set; }

        string SnmpLocation { get; set; }

        string SnmpName { get; set; }
    }
}
