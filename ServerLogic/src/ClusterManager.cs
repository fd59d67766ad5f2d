using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ServerLogic.Models;
using System.Xml.Serialization;
using CommonServersLib;
using ServerLogic.Security;
using CommonServersLib.Translations;

namespace ServerLogic
{
    public class ClusterManager
    {
        public static Cluster AddCluster(string clusterName, List<Switch> switches)
        {
            using (WebEntityWrapper ctx = new WebEntityWrapper())
            {
                WebEntities entities = ctx.Context;

                //Add the cluster
                Cluster cluster = new Cluster(clusterName);
                // Saved before any members are attached, so the cluster exists in the store before
                // switches reference it.
                entities.AddToClusters(cluster);
                entities.SaveChanges();

                // ToDictionary throws an ArgumentException on a duplicate EquipID, so each switch
                // may appear only once.
                int[] switchesIDs = switches.ToDictionary(s => s.EquipID).Keys.ToArray();

                IEnumerable<Switch> switchesFromDB = entities.RackEquipment.OfType<Switch>().Where(WebEntities.BuildContainsExpression<Switch, int>(s => s.EquipID, switchesIDs));
                foreach (Switch sw in switchesFromDB)
                {
                    //Set the changes on the Members and add them to the cluster
                    Switch member = switches.FirstOrDefault(s => s.EquipID == sw.EquipID);
                    // Never null, since the query returns only switches whose IDs came from this
                    // list. IDs missing from the database are skipped.
                    sw.MemberNum = member.MemberNum;
                    sw.IsMaster = member.IsMaster;
                    sw.SnmpNum = member.SnmpNum;
                    cluster.Switches.Add(sw);
                    //Set that the switch was updated
                    ChangeMonitor.Instance.SetChange(entities, sw, ChangeStatus.Update);
                }

                //Set that this cluster was added
                ChangeMonitor.Instance.SetChange(entities, cluster, ChangeStatus.Insert);
                entities.SaveChanges();

                return cluster;
            }

            
        }

        public static Cluster EditCluster(Cluster cluster, List<Switch> switches)
        {
            using (WebEntityWrapper ctx = new WebEntityWrapper())
            {
                WebEntities entities = ctx.Context;
                Cluster clusterFromDB = Cluster.GetCluster(cluster.Id, entities);
                // Callers must handle this exception for an unknown cluster ID.
                if (clusterFromDB == null)
                    throw new NullReferenceException("Cluster does not exists");

                //Set the Name of the Cluster
                clusterFromDB.Name = cluster.Name;
                entities.SaveChanges();

                int[] switchesIDs = switches.ToDictionary(s => s.EquipID).Keys.ToArray();

                //Get the switches of the array from the database
                IEnumerable<Switch> switchesFromDB = entities.RackEquipment.OfType<Switch>().Where(WebEntities.BuildContainsExpression<Switch, int>(s => s.EquipID, switchesIDs));
                // Removals are collected first because removing from Switches while iterating it
                // would break the enumeration.
                List<Switch> switchesToDelete = new List<Switch>();
                //Find the switches to delete from the cluster (save in the list)
                for (int i = 0; i < clusterFromDB.Switches.Count(); i++)
                {
                    if (!switchesIDs.Contains(clusterFromDB.Switches.ElementAt(i).EquipID))
                        switchesToDelete.Add(clusterFromDB.Switches.ElementAt(i));
                }
                //Delete the switches in the list (from the cluster)
                foreach (Switch sw in switchesToDelete)
                {
                    ChangeMonitor.Instance.SetChange(entities, sw, ChangeStatus.Update);
                    // Logs both the switch row change and the removed switch-to-cluster link.
                    ChangeMonitor.Instance.SetChange(entities, "Switch", sw.EquipID, "Cluster", clusterFromDB.Id, null, ChangeStatus.Delete);
                    clusterFromDB.Switches.Remove(sw);                    
                }

                //Add or update the new switches from the array
                foreach (Switch sw in switchesFromDB)
                {
                    Switch member = switches.FirstOrDefault(s => s.EquipID == sw.EquipID);
                    sw.MemberNum = member.MemberNum;
                    sw.IsMaster = member.IsMaster;
                    sw.SnmpNum = member.SnmpNum;
                    clusterFromDB.Switches.Add(sw);   
                    //Set that this switch was Updated - Update happens because it changes its Cluster FK - not insert
                    ChangeMonitor.Instance.SetChange(entities, "Switch", sw.EquipID, "Cluster", clusterFromDB.Id, null, ChangeStatus.Insert);
                    ChangeMonitor.Instance.SetChange(entities, sw, ChangeStatus.Update);
                }

                //Set that the cluster was updated
                ChangeMonitor.Instance.SetChange(entities, clusterFromDB, ChangeStatus.Update);
                entities.SaveChanges();

                return clusterFromDB;
            }
            
        }

        public static void DeleteCluster(int id)
        {
            using (WebEntityWrapper ctx = new WebEntityWrapper())
            {
                WebEntities entities = ctx.Context;

                Cluster cluster = Cluster.GetCluster(id, entities);
                if (cluster == null)
                    throw new NullReferenceException("Cluster does not exists");

                //Reset the members of the cluster
                foreach (Switch sw in cluster.Switches)
                {
                    // Clears membership data so the switch keeps no cluster role after the cluster
                    // is gone.
                    sw.MemberNum = 0;
                    sw.IsMaster = false;
                    sw.SnmpNum = 0;                    
                    ChangeMonitor.Instance.SetChange(entities, sw, ChangeStatus.Update);
                }

                //Set that the cluster is going to be deleted and delete it
                ChangeMonitor.Instance.SetChange(entities, cluster, ChangeStatus.Delete);
                entities.DeleteObject(cluster);
                entities.SaveChanges();
            }
        }     
    }
}
