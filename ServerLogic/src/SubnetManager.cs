/*
 * Two parts work side by side. IPAddressExtensions finds the network part of an address by masking
 * it byte by byte, and it compares two addresses under one mask. SubnetManager gives static add,
 * update, delete and read operations for Subnet entities. Each operation opens its own
 * WebEntityWrapper context, and each write records its change through ChangeMonitor. Adding or
 * deleting a subnet also writes a user log entry in the Discovery category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Objects;
using System.Net;
using CommonServersLib.Translations;
using ServerLogic.Models;
using ServerLogic.Security;

namespace ServerLogic
{
    public static class IPAddressExtensions
    {
        public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] & (subnetMaskBytes[i]));
            }
            return new IPAddress(broadcastAddress);
        }

        public static bool IsInSameSubnet(this IPAddress address2, IPAddress address, IPAddress subnetMask)
        {
            IPAddress network1 = address.GetNetworkAddress(subnetMask);
            IPAddress network2 = address2.GetNetworkAddress(subnetMask);

            return network1.Equals(network2);
        }
    }


    public class SubnetManager
    {
        /// <summary>
        /// Retries and Timeout are always overwritten with 2 and 2000, whatever the caller passed
        /// in. The subnet is saved first, then the insert is recorded with the same context, and a
        /// second SaveChanges follows that call.
        /// </summary>
        public static Subnet AddDiscoverySubnet(Subnet subnet)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                subnet.Retries = 2;
                subnet.Timeout = 2000;

                context.AddToSubnets(subnet);
                context.SaveChanges();
                
                ChangeMonitor.Instance.SetChange(context, subnet, ChangeStatus.Insert);

                context.SaveChanges();

                const LogCategory category = LogCategory.Discovery;
                LogManager.AddLog(
                    Category.User,
                    category,
                    TranslationManager.GetLog("Log_SubnetAdded"),
                    UserManager.GetCurrentUser(context),
                    System.Diagnostics.TraceEventType.Information);

                return subnet;
            }
        }

        /// <summary>
        /// The stored subnet is loaded together with its switches. Its Retries and Timeout are
        /// copied into the incoming object, so ApplyCurrentValues cannot change them.
        /// ApplyCurrentValues copies the incoming scalar values onto the tracked entity that has
        /// the same key. The method returns that tracked entity. An unknown Id leaves subnet null,
        /// so the call then fails with a NullReferenceException.
        /// </summary>
        public static Subnet UpdateDiscoverySubnet(Subnet updatedSubnet)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;

                var subnet = context.Subnets.Include("Switches").FirstOrDefault(s => s.Id == updatedSubnet.Id);
                subnet.FillSwitchIds();

                updatedSubnet.Retries = subnet.Retries;
                updatedSubnet.Timeout = subnet.Timeout;

                context.ApplyCurrentValues("Subnets", updatedSubnet);
                ChangeMonitor.Instance.SetChange(context, subnet, ChangeStatus.Update);
                context.SaveChanges();

                return subnet;
            }
        }

        /// <summary>
        /// An unknown id does nothing: no delete takes place and no log entry is written.
        /// </summary>
        public static void DeleteDiscoverySubnet(int id)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var subnet = context.Subnets.FirstOrDefault(s => s.Id == id);
                if (subnet != null)
                {
                    context.DeleteObject(subnet);
                    ChangeMonitor.Instance.SetChange(context, subnet, ChangeStatus.Delete);
                    context.SaveChanges();

                    const LogCategory category = LogCategory.Discovery;
                    LogManager.AddLog(
                        Category.User,
                        category,
                        TranslationManager.GetLog("Log_SubnetRemoved"),
                        UserManager.GetCurrentUser(context),
                        System.Diagnostics.TraceEventType.Information);
                }
            }
        }

        /// <summary>
        /// Subnets come back ordered by StartIp, with their switches loaded, and the schedule from
        /// DiscoveryManager is attached beside them.
        /// </summary>
        public static DiscoveryInfo GetDiscovery()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var info = new DiscoveryInfo();

                var subnets = context.Subnets.Include("Switches").OrderBy(subnet => subnet.StartIp).ToList();

                foreach (var subnet in subnets)
                {
                    subnet.FillSwitchIds();
                    info.Subnets.Add(subnet);
                }

                info.SchedulingConfig = DiscoveryManager.Instance.GetScheduledBackup();

                return info;
            }
        }

        /// <summary>
        /// This makes the subnet's switch set equal to switchIds. For example, if the subnet has
        /// switches 3 and 5 and the ids are {3,7}, then 5 is removed, 7 is added and 3 is left
        /// untouched. Each switch whose membership changes is marked as updated, and so is the
        /// subnet. Ids that match no Switch are ignored.
        /// </summary>
        public static Subnet UpdateDiscoverySwitches(int subnetId, int[] switchIds)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var subnet = context.Subnets.Include("Switches").FirstOrDefault(s => s.Id == subnetId);

                // switchIds.Contains is translated into an IN condition, so only the switches
                // listed are loaded.
                var switches = context.RackEquipment.OfType<Switch>().Where(sw => switchIds.Contains(sw.EquipID)).ToList();

                // Switches to drop are collected first, because changing subnet.Switches while a
                // foreach enumerates it would throw.
                var subnetSwitches = new List<Switch>();
                foreach (var sw in subnet.Switches)
                {
                    if (!switchIds.Contains(sw.EquipID))
                        subnetSwitches.Add(sw);
                }

                foreach (var sw in subnetSwitches)
                {
                    if (subnet.Switches.Contains(sw))
                    {
                        subnet.Switches.Remove(sw);
                        ChangeMonitor.Instance.SetChange(context, sw, ChangeStatus.Update);
                    }
                }

                foreach (var sw in switches)
                {
                    if (!subnet.Switches.Contains(sw))
                    {
                        subnet.Switches.Add(sw);
                        ChangeMonitor.Instance.SetChange(context, sw, ChangeStatus.Update);
                    }
                }

                ChangeMonitor.Instance.SetChange(context, subnet, ChangeStatus.Update);
                context.SaveChanges();

                subnet.FillSwitchIds();

                return subnet;
            }
        }
    }
}
