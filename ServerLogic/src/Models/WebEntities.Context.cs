/*
 * Extends the Entity Framework ObjectContext with helpers for sharing entities between contexts
 * and for resolving change records into loaded entities. TransferObject, DetachObjectFromContext
 * and the in-context lookups guard the state manager with a ReaderWriterLock that the caller
 * passes in. They take a write scope when they detach or attach, and a read scope when they only
 * look up. GetObject maps an entity type name to a per-type lookup. LoadChangedObjects groups
 * Change records by entity type and id, then each FillChangesWith method runs one batched query,
 * using a predicate from BuildContainsExpression, and sets RelatedObject on every change whose id
 * was found. Several fill methods first pull related tables into the context, because the
 * constructors turn lazy loading off.
 */
using System;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Data.EntityClient;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Threading;
namespace ServerLogic.Models
{
    using System.Data;

    public partial class WebEntities : ObjectContext
    {
        /// <summary>
        /// Id of an entity not yet stored; channel dummy ports keep it.
        /// </summary>
        public const int DefaultEntityId = 0;

        /// <summary>
        /// Moves an entity from srcContext into dstContext. An object can be tracked by only one
        /// ObjectContext, and a context cannot attach a second object under a key it already
        /// tracks. So any existing copy in the target is cleared first, then the entity is detached
        /// from the source and attached to the target. The whole sequence runs under one write
        /// scope of the given lock. Other threads using that lock never see the entity missing from
        /// both contexts or present in both.
        /// </summary>
        public static void TransferObject(IEntityWithKey entity, ObjectContext srcContext, ObjectContext dstContext, ReaderWriterLock locker)
        {
            // Only the target's state manager is checked for a clash; the source is trusted to be
            // tracking the entity.
            ObjectStateManager state = dstContext.ObjectStateManager;
            // Write scope: both Detach and Attach change context state.
            using (Locker lock2 = new Locker(locker, LockerType.Write))
            {
                ObjectStateEntry aEntry;
                //Check if object exists in the target context
                if (state.TryGetObjectStateEntry(entity.EntityKey, out aEntry))
                {
                    // An Unchanged copy holds no pending edits, so dropping it loses nothing. An
                    // Added, Modified or Deleted copy would lose unsaved work, so the method
                    // throws instead. Leaving the using block through the throw still disposes the
                    // lock scope.
                    if (aEntry.State == EntityState.Unchanged)
                        dstContext.Detach(dstContext.GetObjectByKey(entity.EntityKey));
                    else
                        throw new ApplicationException(string.Format("Database context conflict for object type: {0}, ID: {1}",entity.GetType().ToString(), entity.EntityKey.ToString()));

                }
                //Detach object from original context
                srcContext.Detach(entity);
                // Attach puts the entity in the Unchanged state in dstContext, so none of its
                // current values are queued for saving there.
                dstContext.Attach(entity);
            }
        }

        /// <summary>
        /// Resolves an entity by the exact, case-sensitive type name and id, passing this context
        /// to each type's static lookup. The result is whatever that lookup returns. The accepted
        /// names are not the same set LoadChangedObjects handles. PatchCord, SmtpConfig, SnmpAgent,
        /// ScheduledBackup, AdGroup and ServerConfig are accepted only here, while FloorChildren,
        /// Port and MPO are accepted only there.
        /// </summary>
        public EntityObject GetObject(string entityTypeName,int id)
        {
            // Every case assigns o and the default case throws, so the value returned is always
            // the lookup's own result.
            EntityObject o = null;
            switch (entityTypeName)
            {
                case "Location":
                    o = ServerLogic.Models.Location.GetLocationById(id, this);
                    break;
                case "PermGroup":
                    o = ServerLogic.Models.PermGroup.GetPermGroupById(id, this);
                    break;
                case "User":
                    o = ServerLogic.Models.User.GetUserById(id, this);
                    break;
                case "ScannerPort":
                    o = ServerLogic.Models.ScannerPort.GetScannerPort(id, this);
                    break;
                case "WorkOrder":
                    o = ServerLogic.Models.WorkOrder.GetWorkOrder(id, this);
                    break;
                case "PortConnection":
                    o = ServerLogic.Models.PortConnection.GetPortConnection(id, this);
                    break;
                case "PatchCord":
                    o = ServerLogic.Models.PatchCord.GetPatchCord(id, this);
                    break;
                case "Alarm":
                    o = ServerLogic.Models.Alarm.GetAlarm(id, this);
                    break;
                case "RackEquipment":
                    o = ServerLogic.Models.RackEquipment.GetRackEquipment(id, this);
                    break;
                case "Log":
                    o = ServerLogic.Models.Log.GetLog(id, this);
                    break;
                case "StatusLog":
                    o = ServerLogic.Models.StatusLog.GetStatusLog(id, this);
                    break;
                case "Subnet":
                    o = ServerLogic.Models.Subnet.GetSubnet(id, this);
                    break;
                case "TrapClient":
                    o = ServerLogic.Models.TrapClient.GetTrapClient(id, this);
                    break;
                case "MacIp":
                    o = ServerLogic.Models.MacIp.GetMacIp(id, this);
                    break;
                case "Cluster":
                    o = ServerLogic.Models.Cluster.GetCluster(id, this);
                    break;
                case "General":
                    o = ServerLogic.Models.General.GetGeneral(id, this);
                    break;
                case "SmtpConfig":
                    o = ServerLogic.Models.SmtpConfig.GetSmtpConfig(id, this);
                    break;
                case "SnmpAgent":
                    o = ServerLogic.Models.SnmpAgent.GetSnmpAgent(id, this);
                    break;
                case "ScheduledBackup":
                    o = ServerLogic.Models.ScheduledBackup.GetScheduledBackup(id, this);
                    break;
                case "ReportTemplate":
                    o = ServerLogic.Models.ReportTemplate.GetReportTemplateById(id, this);
                    break;
                case "GeneratedReport":
                    o = ServerLogic.Models.GeneratedReport.GetGeneratedReportById(id, this);
                    break;
                case "ScannerLicense":
                    o = ServerLogic.Models.ScannerLicense.GetScannerLicense(id, this);
                    break;
                case "Dashboard":
                    o = ServerLogic.Models.Dashboard.GetDashboard(id, this);
                    break;
                case "Picture":
                    o = ServerLogic.Models.Picture.GetPicture(id, this);
                    break;
                // These two names go to lookups outside the Models namespace, yet the result is
                // still typed as EntityObject.
                case "AdGroup":
                    o = ServerLogic.AdInfo.GetAdGroupName(id, this);
                    break;
                case "ServerConfig":
                    o = ServerLogic.Configuration.GetConfiguration(id, this);
                    break;
                default:
                    // An unknown name fails fast with the parameter name set, before any query
                    // runs.
                    throw new ArgumentException(string.Format("Entity type '{0}' does not exist or not supported", entityTypeName), "entityTypeName"); 
            }
            return o;
        }

        /// <summary>
        /// Resolves a batch of Change records to entities, with one database query per entity type,
        /// or a few for rack equipment. A change whose id matches no row keeps the RelatedObject it
        /// already had. An empty list does nothing. An unknown type throws, but types already
        /// processed in this call keep their assignments. Dictionary key order is not guaranteed,
        /// so it is not fixed which types were processed before the throw.
        /// </summary>
        public void LoadChangedObjects(List<Change> changes)
        {

            // dicts maps entity type, then entity id, to every change for that id. The fill
            // methods use it to hand one loaded instance to all of those changes.
            Dictionary<string, Dictionary<int, List<Change>>> dicts = new Dictionary<string, Dictionary<int, List<Change>>>();
            // ids holds, for each entity type, the flat id list that becomes the query filter.
            Dictionary<string, List<int>> ids = new Dictionary<string, List<int>>();
            foreach (Change change in changes)
            {
                // A type key is added to dicts and ids at the same time, so testing one of them is
                // enough.
                if (!ids.ContainsKey(change.EntityType))
                {
                    Dictionary<int, List<Change>> dict = new Dictionary<int, List<Change>>();
                    dicts.Add(change.EntityType, dict);
                    List<int> idlist = new List<int>();
                    ids.Add(change.EntityType, idlist);
                }
                if (!dicts[change.EntityType].ContainsKey(change.EntityID))
                {
                    List<Change> idlist = new List<Change>();
                    dicts[change.EntityType].Add(change.EntityID, idlist);
                }
                dicts[change.EntityType][change.EntityID].Add(change);
                // One entry is added per change, not per distinct id. Three changes on Location 7
                // give [7, 7, 7]. That adds repeated equality terms to the query predicate, but
                // each row still comes back once.
                ids[change.EntityType].Add(change.EntityID);
            }
            foreach (string type in ids.Keys)
            {
                // The array keeps those duplicates; only FillChangesWithAlarms looks at its
                // length.
                int[] ar = ids[type].ToArray();
                switch (type)
                {
                    case "Location":
                        FillChangesWithLocations(dicts[type], ar);
                        break;
                    // FloorChildren changes are resolved as Locations, so their EntityID values
                    // are looked up as LocationID.
                    case "FloorChildren":
                        FillChangesWithLocations(dicts[type], ar);
                        break;
                    case "User":
			            FillChangesWithUsers(dicts[type], ar);
                        break;
                    case "PermGroup":
			            FillChangesWithPermGroups(dicts[type],ar);
                        break;
                    case "RackEquipment":
                        FillChangesWithRackEquipment(dicts[type], ar);
                        break;
                    case "Alarm":
                        FillChangesWithAlarms(dicts[type], ar);
                        break;
                    case "WorkOrder":
                        FillChangesWithWorkOrders(dicts[type], ar);
                        break;
                    case "ScannerPort":
                        FillChangesWithScannerPorts(dicts[type], ar);
                        break;
                    case "ScannerLicense":
                        FillChangesWithScannerLicenses(dicts[type], ar);
                        break;
                    case "Log":
                        FillChangesWithLogs(dicts[type], ar);
                        break;
                    case "StatusLog":
                        FillChangesWithStatusLogs(dicts[type], ar);
                        break;
                    case "Subnet":
                        FillChangesWithSubnets(dicts[type], ar);
                        break;
                    case "TrapClient":
                        FillChangesWithTrapClients(dicts[type], ar);
                        break;
                    case "MacIp":
                        FillChangesWithMacIps(dicts[type], ar);
                        break;
                    case "Cluster":
                        FillChangesWithClusters(dicts[type], ar);
                        break;
                    case "ReportTemplate":
                        FillChangesWithReportTemplates(dicts[type], ar);
                        break;
                    case "GeneratedReport":
                        FillChangesWithGeneratedReports(dicts[type], ar);
                        break;
                    case "Dashboard":
                        FillChangesWithDashboards(dicts[type], ar);
                        break;
                    case "Picture":
                        FillChangesWithPictures(dicts[type], ar);
                        break;
                    case "PortConnection":
                        FillChangesWithPortConnections(dicts[type], ar);
                        break;
                    case "Port":
                        FillChangesWithPorts(dicts[type], ar);
                        break;
                    case "MPO":
                        FillChangesWithMPOes(dicts[type], ar);
                        break;
                    case "General":
                        FillChangesWithGeneral(dicts[type], ar);
                        break;
                    default:
                        // Unlike GetObject, this throws ApplicationException, not
                        // ArgumentException.
                        throw new ApplicationException(string.Format("Entity type '{0}' does not exist or not supported", type)); 
                }
            }
            
        }

        /// <summary>
        /// Convenience overload: builds a single-column key, then does the same lookup as the
        /// EntityKey overload. entitySetName must be in the form BuildEntityKey expects.
        /// </summary>
        public bool DoesEntityExistsInDB(int enityId, string entitySetName, string columnIdName)
        {
            EntityKey key = BuildEntityKey(enityId, entitySetName, columnIdName);
            return DoesEntityExistsInDB(key);
        }

        /// <summary>
        /// TryGetObjectByKey first returns an object the context already tracks under that key, and
        /// queries the store only if none is tracked. An object added to this context under a
        /// permanent key therefore counts as existing. This method takes no lock.
        /// </summary>
        public bool DoesEntityExistsInDB(EntityKey entityKey)
        {
            object aEntity;
            return TryGetObjectByKey(entityKey, out aEntity);
        }

        /// <summary>
        /// Checks only the state manager and never queries the database. Any tracked entry counts,
        /// whatever its state, including Added and Deleted.
        /// </summary>
        public bool DoesEntityExistsInContext(EntityKey key,ReaderWriterLock locker)
        {
            ObjectStateEntry entity=null;
            // A using statement without braces covers just the return, so the read scope ends once
            // the lookup result is computed.
            using(Locker lock2 = new Locker(locker, LockerType.Read))
            return this.ObjectStateManager.TryGetObjectStateEntry(key, out entity);
        }

        /// <summary>
        /// Same check as the EntityKey overload, using the key carried by the entity itself.
        /// </summary>
        public bool DoesEntityExistsInContext(IEntityWithKey entityToCheck,ReaderWriterLock locker)
        {
            ObjectStateEntry entity = null;
            using (Locker lock2 = new Locker(locker, LockerType.Read))
            return this.ObjectStateManager.TryGetObjectStateEntry(entityToCheck.EntityKey, out entity);
        }

        /// <summary>
        /// GetObjectByKey returns the tracked instance if one exists. Otherwise it queries the
        /// database and attaches the result. If no row exists it throws ObjectNotFoundException
        /// instead of returning null. Both paths run inside the read scope.
        /// </summary>
        public object GetObjectFromContext(EntityKey key, ReaderWriterLock locker)
        {
            using (Locker lock2 = new Locker(locker, LockerType.Read))
                return this.GetObjectByKey(key);
        }

        /// <summary>
        /// Builds a key for a single-column primary key. EntityKey wants the container-qualified
        /// set name, for example "WebEntities.Locations", given the container name the constructors
        /// pass. The id is boxed as int, so it only matches key properties of CLR type int.
        /// </summary>
        public static EntityKey BuildEntityKey(int enityId, string entitySetName, string columnIdName)
        {
            var keyVal = new[] { new KeyValuePair<string, object>(columnIdName, enityId) };
            return new EntityKey(entitySetName, keyVal);
        }


        /// <summary>
        /// Stops this context from tracking the entity with the same key as the argument. The
        /// argument itself may be a different instance. Nothing happens if no entry is tracked. An
        /// Unchanged entry is detached. Any other state throws, so pending edits are never dropped.
        /// </summary>
        public void DetachObjectFromContext(IEntityWithKey entity, ReaderWriterLock locker)
        {
            using (Locker lock2 = new Locker(locker, LockerType.Write))
            {
                ObjectStateEntry aEntry;
                //Check if object exists in the target context
                if (ObjectStateManager.TryGetObjectStateEntry(entity.EntityKey, out aEntry))
                {
                    if (aEntry.State == EntityState.Unchanged)
                    {
                        // GetObjectByKey returns the instance the context actually tracks. That
                        // instance, not the argument, is what Detach needs.
                        Detach(GetObjectByKey(entity.EntityKey));
                        return;
                    }
                    else
                        throw new ApplicationException(string.Format("Database context conflict for object type: {0}, ID: {1}", entity.GetType().ToString(), entity.EntityKey.ToString()));

                }
            }
        }





        /// <summary>
        /// Builds a predicate that is true when the selected value equals any of the given values.
        /// It is composed from Equal nodes so a LINQ to Entities provider can translate it. For
        /// selector u =&gt; u.UserID and values {3, 8, 9}, the result behaves like u =&gt; u.UserID
        /// == 3 || u.UserID == 8 || u.UserID == 9. values is enumerated twice, once by Any and once
        /// by Select, so a lazy sequence is evaluated twice.
        /// </summary>
        public static Expression<Func<TElement, bool>> BuildContainsExpression<TElement, TValue>(Expression<Func<TElement, TValue>> valueSelector, IEnumerable<TValue> values)
        {
            if (valueSelector == null)
            {
                throw new ArgumentNullException("valueSelector");
            }

            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            // The new lambda reuses the selector's own parameter, because valueSelector.Body
            // refers to that exact ParameterExpression. A fresh parameter would leave the body
            // unbound.
            ParameterExpression p = valueSelector.Parameters.Single();

            // p => valueSelector(p) == values[0] || valueSelector(p) == ...

            if (!values.Any())
            {
                // With no values, the predicate is constantly false and queries using it return no
                // rows. This also keeps BuildExpressionTree from ever being called with an empty
                // range.
                return e => false;
            }

            // Each value becomes a constant typed as TValue, so the Equal node compares matching
            // types even for nullable or enum TValue.
            var equals = values.Select(value => (Expression)Expression.Equal(valueSelector.Body, Expression.Constant(value, typeof(TValue))));
            var body = equals.ToArray();
            return Expression.Lambda<Func<TElement, bool>>(BuildExpressionTree(body, 0, body.Length - 1), p);
        }

        /// <summary>
        /// Combines expressions[startIndex..endIndex] with Expression.Or as a balanced binary tree,
        /// not a left-leaning chain. Depth stays near log2(n), which keeps recursion shallow when
        /// the expression is visited or translated. For five items (0..4), middle is 2, giving
        /// Or(Or(Or(e0,e1),e2), Or(e3,e4)): depth 3 instead of 4. The range must be non-empty and
        /// inside the array. With end below start, the index goes out of range.
        /// </summary>
        public static Expression BuildExpressionTree(Expression[] expressions, int startIndex, int endIndex)
        {
            if (startIndex == endIndex)
            {
                return expressions[startIndex];
            }

            // Integer division rounds down for non-negative indices, so the left half gets the
            // extra item when the count is odd.
            int middle = (startIndex + endIndex) / 2;
            // Expression.Or on bool operands is a logical OR without short-circuiting. Inside a
            // query it is translated rather than run, so that difference does not matter here.
            return Expression.Or(BuildExpressionTree(expressions, startIndex, middle), BuildExpressionTree(expressions, middle + 1, endIndex));
        }

        /// <summary>
        /// Loads a navigation reference on demand. The constructors disable lazy loading, so an
        /// unloaded reference stays empty until Load is called. Checking IsLoaded first avoids a
        /// second round trip.
        /// </summary>
        public static void LoadReference(System.Data.Objects.DataClasses.EntityReference reference)
        {
            if (!reference.IsLoaded)
                reference.Load();
        }

        /// <summary>
        /// Loads the requested locations with their Address and Ports. It hands them, keyed by id,
        /// to LocationManager, then refreshes port state and attaches the locations to their
        /// changes.
        /// </summary>
        private void FillChangesWithLocations(Dictionary<int, List<Change>> locationsDict, int[] locationIds)
        {
            IQueryable<Location> locations = Locations.Include("Address").Include("Ports").Where(BuildContainsExpression<Location, int>(loc => loc.LocationID, locationIds));
            // ToDictionary runs the query once and materializes every match. The foreach below
            // runs it again. Under the default merge option the context returns the instances it
            // already tracks, so both passes see the same objects.
            Dictionary<int, Location> locationsById = locations.ToDictionary<Location, int>(l => l.LocationID);
            LocationManager.Instance.ReplaceLocationClasses(this, locationsById, true);
            foreach (Location loc in locations)
            {
                
                    if (locationsDict.ContainsKey(loc.LocationID))
                    {
                        // Only the first port in the location's Ports collection is refreshed. A
                        // location with no ports skips this step.
                        Port port = loc.Ports.FirstOrDefault();
                        if (port != null)
                        {
                            port.RefreshState(this, false);
                            // Outlet ports also refresh their channel state, after the port's own
                            // state.
                            if (port is OutletPort)
                                (port as OutletPort).RefreshChannelState();
                        }
                        // Every change on this id receives the same Location instance.
                        foreach (Change change in locationsDict[loc.LocationID])
                        {
                            change.RelatedObject = loc;
                        }
                    }
                
            }
        }

        /// <summary>
        /// Users are loaded with PermGroup and Domain, so the related group and domain are already
        /// populated when a change consumer reads them.
        /// </summary>
        private void FillChangesWithUsers(Dictionary<int, List<Change>> usersDict, int[] userIds)
        {
            foreach (User user in Users.Include("PermGroup").Include("Domain").Where(BuildContainsExpression<User, int>(u => u.UserID, userIds)))
            {
                if (usersDict.ContainsKey(user.UserID))
                {
                    foreach (Change change in usersDict[user.UserID])
                    {
                        change.RelatedObject = user;
                    }
                }
            }
        }

        /// <summary>
        /// The PermGroup set is keyed by GrpID and is loaded here with Members and Permissions.
        /// </summary>
        private void FillChangesWithPermGroups(Dictionary<int, List<Change>> permGroupsDict, int[] groupIds)
        {
            var pGroups = this.PermGroup.Include("Members").Include("Permissions").Where(BuildContainsExpression<PermGroup, int>(gr => gr.GrpID, groupIds));
            foreach (PermGroup group in pGroups)
            {
                if (permGroupsDict.ContainsKey(group.GrpID))
                {
                    foreach (Change change in permGroupsDict[group.GrpID])
                    {
                        change.RelatedObject = group;
                    }
                }
            }
        }

        /// <summary>
        /// Templates arrive with their generated reports and schedule already loaded.
        /// </summary>
        private void FillChangesWithReportTemplates(Dictionary<int, List<Change>> reportTemplatesDict, int[] reportTemplateIds)
        {
            foreach (ReportTemplate template in ReportTemplates.Include("GeneratedReports").Include("Schedule").Where(BuildContainsExpression<ReportTemplate, int>(rt => rt.ReportTemplateID, reportTemplateIds)))
            {
                if (reportTemplatesDict.ContainsKey(template.ReportTemplateID))
                {
                    foreach (Change change in reportTemplatesDict[template.ReportTemplateID])
                    {
                        change.RelatedObject = template;
                    }
                }
            }

        }
        /// <summary>
        /// Each generated report arrives with its template loaded.
        /// </summary>
        private void FillChangesWithGeneratedReports(Dictionary<int, List<Change>> reportsDict, int[] reportIds)
        {
            foreach (GeneratedReport report in GeneratedReports.Include("ReportTemplate").Where(BuildContainsExpression<GeneratedReport, int>(r => r.GeneratedReportID, reportIds)))
            {
                if (reportsDict.ContainsKey(report.GeneratedReportID))
                {
                    foreach (Change change in reportsDict[report.GeneratedReportID])
                    {
                        change.RelatedObject = report;
                    }
                }
            }

        }

        /// <summary>
        /// Licenses are keyed by ScannerHWID, not by a separate license id, and arrive with their
        /// Scanner.
        /// </summary>
        private void FillChangesWithScannerLicenses(Dictionary<int, List<Change>> scannerLicensesDict, int[] ids)
        {
            foreach (ScannerLicense license in ScannerLicenses.Include("Scanner").Where(BuildContainsExpression<ScannerLicense, int>(sc => sc.ScannerHWID, ids)))
            {
                if (scannerLicensesDict.ContainsKey(license.ScannerHWID))
                {
                    foreach (Change change in scannerLicensesDict[license.ScannerHWID])
                    {
                        // ReplaceFields runs inside the per-change loop, so a license with three
                        // changes updates its scanner three times. A license without a scanner is
                        // still attached to its changes.
                        if(license.Scanner!=null)
                          ScannerManager.Instance.ReplaceFields(license.Scanner);
                        change.RelatedObject = license;
                    }
                }
            }
        }
    
        /// <summary>
        /// Resolves rack equipment in two stages. First a base-type query finds each id's
        /// EquipType. Then one subtype query per type loads the includes that subtype needs. For
        /// ids 4 (SmartPanel) and 9 (Scanner), equipIdsByType becomes {SmartPanel: [4], Scanner:
        /// [9]}, giving two follow-up queries. The full equipDict goes to each branch; the branch
        /// looks up only the ids it loaded.
        /// </summary>
        private void FillChangesWithRackEquipment(Dictionary<int, List<Change>> equipDict, int[] equipIds)
        {
            DateTime start = DateTime.Now;
            Dictionary<int, RackEquipment> equipDicts = RackEquipment.Where(BuildContainsExpression<RackEquipment, int>(e=>e.EquipID, equipIds)).ToDictionary<RackEquipment, int>(e => e.EquipID);
            Dictionary<int, List<int>> equipIdsByType = new Dictionary<int, List<int>>();
            // Only ids found in the database are grouped, so ids with no row never reach a subtype
            // query.
            foreach (RackEquipment equip in equipDicts.Values)
            {
                if (!equipIdsByType.ContainsKey(equip.EquipType))
                {
                    List<int> equipList = new List<int>();
                    equipIdsByType.Add(equip.EquipType, equipList);
                }
                equipIdsByType[equip.EquipType].Add(equip.EquipID);

            }
            // These three calls load every cassette, MPO and port into the context. The lists are
            // not read again; the loading itself is what the later steps rely on, since lazy
            // loading is off.
            var cl = Cassettes.ToList<Cassette>();
            var m = MPOes.ToList<MPO>();
            var p = Ports.ToList<Port>();
            foreach (int type in equipIdsByType.Keys)
            {
                int[] ar = equipIdsByType[type].ToArray();
                // EquipType is stored as an int and cast to EquipmentType to pick the subtype
                // query.
                switch ((EquipmentType)type)
                {
                    case EquipmentType.SmartPanel:
                        FillChangesWithPanel(equipDict, ar);
                        break;
                    case EquipmentType.Scanner:
                        FillChangesWithScanner(equipDict, ar);
                        break;
                    case EquipmentType.Switch:
                        FillChangesWithSwitch(equipDict, ar);
                        break;
                    case EquipmentType.Server:
                        FillChangesWithServer(equipDict, ar);
                        break;
                    case EquipmentType.PassivePanel:
                        FillChangesWithPassivePanel(equipDict, ar);
                        break;
                    case EquipmentType.ContactPanel:
                        FillChangesWithContactPanel(equipDict, ar);
                        break;
                    default:
                        // Any type value not listed above, including values outside the enum, is
                        // loaded as plain RackEquipment with no includes.
                        FillChangesWithEquipment(equipDict, ar);
                        break;

                }
            }
        }

        private void FillChangesWithEquipment(Dictionary<int, List<Change>> equipDict, int[] equipIds)
        {
            foreach (RackEquipment equip in RackEquipment.Where(BuildContainsExpression<RackEquipment, int>(e => e.EquipID, equipIds)))
            {
                if (equipDict.ContainsKey(equip.EquipID))
                {
                    foreach (Change change in equipDict[equip.EquipID])
                    {
                        change.RelatedObject = equip;
                    }
                }
            }
        }

        private void FillChangesWithPanel(Dictionary<int, List<Change>> equipDict, int[] equipIds)
        {
            // The include path reaches two levels, the panel's ScannerPort and that port's
            // Scanner, in the same query.
            foreach (SmartPanel equip in RackEquipment.OfType<SmartPanel>().Include("ScannerPort.Scanner").Where(BuildContainsExpression<SmartPanel, int>(e => e.EquipID, equipIds)))
            {
                if (equipDict.ContainsKey(equip.EquipID))
                {
                    foreach (Change change in equipDict[equip.EquipID])
                    {
                        change.RelatedObject = equip;
                    }
                }
            }
        }

        private void FillChangesWithScanner(Dictionary<int, List<Change>> equipDict, int[] equipIds)
        {
            foreach (Scanner equip in RackEquipment.OfType<Scanner>().Include("ScannerLicense").Where(BuildContainsExpression<Scanner, int>(e => e.EquipID, equipIds)))
            {
                if (equipDict.ContainsKey(equip.EquipID))
                {
                    foreach (Change change in equipDict[equip.EquipID])
                    {
                        // ReplaceFields runs once per change, not once per scanner.
                        ScannerManager.Instance.ReplaceFields(equip as Scanner);
                        change.RelatedObject = equip;
                    }
                }
            }
        }

        private void FillChangesWithSwitch(Dictionary<int, List<Change>> equipDict, int[] equipIds)
        {            
            // Switches are loaded with their Subnets.
            foreach (Switch equip in RackEquipment.OfType<Switch>().Include("Subnets").Where(BuildContainsExpression<Switch, int>(e => e.EquipID, equipIds)))
            {
                if (equipDict.ContainsKey(equip.EquipID))
                {
                    foreach (Change change in equipDict[equip.EquipID])
                    {
                        change.RelatedObject = equip;
                    }
                }
            }
        }

        private void FillChangesWithServer(Dictionary<int, List<Change>> equipDict, int[] equipIds)
        {
            // Servers and passive panels need no related data, so their queries have no Include.
            foreach (Server equip in RackEquipment.OfType<Server>().Where(BuildContainsExpression<Server, int>(e => e.EquipID, equipIds)))
            {
                if (equipDict.ContainsKey(equip.EquipID))
                {
                    foreach (Change change in equipDict[equip.EquipID])
                    {
                        change.RelatedObject = equip;
                    }
                }
            }
        }

        private void FillChangesWithPassivePanel(Dictionary<int, List<Change>> equipDict, int[] equipIds)
        {
            foreach (PassivePanel equip in RackEquipment.OfType<PassivePanel>().Where(BuildContainsExpression<PassivePanel, int>(e => e.EquipID, equipIds)))
            {
                if (equipDict.ContainsKey(equip.EquipID))
                {
                    foreach (Change change in equipDict[equip.EquipID])
                    {
                        change.RelatedObject = equip;
                    }
                }
            }


        }

        private void FillChangesWithContactPanel(Dictionary<int, List<Change>> equipDict, int[] equipIds)
        {
            // Contact panels load the same ScannerPort.Scanner path as smart panels.
            foreach (ContactPanel equip in RackEquipment.OfType<ContactPanel>().Include("ScannerPort.Scanner").Where(BuildContainsExpression<ContactPanel, int>(e => e.EquipID, equipIds)))
            {
                if (equipDict.ContainsKey(equip.EquipID))
                {
                    foreach (Change change in equipDict[equip.EquipID])
                    {
                        change.RelatedObject = equip;
                    }
                }
            }
        }


        private void FillChangesWithScannerPorts(Dictionary<int, List<Change>> scannerPortsDict, int[] portsIds)
        {
            DateTime start = DateTime.Now;
            // Scanner ports arrive with their base panel and work orders.
            foreach (ScannerPort port in ScannerPorts.Include("BasePanel").Include("WorkOrders").Where(BuildContainsExpression<ScannerPort, int>(e => e.ScannerPortID, portsIds)))
            {
                if (scannerPortsDict.ContainsKey(port.ScannerPortID))
                {
                    foreach (Change change in scannerPortsDict[port.ScannerPortID])
                    {
                        change.RelatedObject = port;
                    }
                }
            }
        }

        /// <summary>
        /// Loads ports with their MacIps, preloads each port's terminal equipment, then refreshes
        /// each port's state before attaching it to its changes.
        /// </summary>
        private void FillChangesWithPorts(Dictionary<int, List<Change>> portsDict, int[] portsIds)
        {
            DateTime start = DateTime.Now;
            // This filter uses the array's Contains directly instead of BuildContainsExpression.
            // ToList materializes the ports so they can be read again below.
            var pl = Ports.Include("MacIps").Where(p => portsIds.Contains(p.PortId)).ToList<Port>();

            // Reads each port's terminal-equipment id from the reference's EntityKey without
            // loading the reference. A port with no key gives null, and OfType<int> drops the
            // nulls. Ports with keys 12, none and 15 give tIds = {12, 15}.
            var tIds = 
                pl.Select<Port, object>(p => (p.TerminalEquipmentDataReference.EntityKey != null) ? p.TerminalEquipmentDataReference.EntityKey.EntityKeyValues[0].Value : null)
                .OfType<int>().ToArray();
            // Loads those terminal-equipment rows into the context; the list itself is not read
            // again.
            var tel = TerminalEquipmentDatas.Where(pc => tIds.Contains(pc.Id)).ToList<TerminalEquipmentData>();
            
            foreach (Port port in pl)
            {
                if (portsDict.ContainsKey(port.PortId))
                {
                    // The state refresh runs before the changes are given the port, and only for
                    // ports that have changes.
                    port.RefreshState(this, false);
                    foreach (Change change in portsDict[port.PortId])
                    {
                        change.RelatedObject = port;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the requested work orders with their PortConnection. When the context tracks no
        /// Port at all, it first loads every port connection with both ports.
        /// </summary>
        private void FillChangesWithWorkOrders(Dictionary<int, List<Change>> workOrdersDict, int[] workOrdersIds)
        {
            DateTime start = DateTime.Now;
            
            // Only the context's tracked entries are checked here; the database is not queried.
            if (!this.ObjectStateManager.GetObjectStateEntries(EntityState.Added | EntityState.Modified | EntityState.Unchanged | EntityState.Deleted).Any(e => e.Entity is Port))
              this.PortConnections.Include("Port1").Include("Port2").ToList<PortConnection>();
            // The work orders are filtered with the array's Contains. Enumerating wos in the
            // foreach runs the query.
            var wos = this.WorkOrders.Include("PortConnection").Where(wo => workOrdersIds.Contains(wo.WoID));
            foreach (WorkOrder order in wos)
            {
                if (workOrdersDict.ContainsKey(order.WoID))
                {
                    foreach (Change change in workOrdersDict[order.WoID])
                    {
                        change.RelatedObject = order;
                    }
                }
            }
        }

        /// <summary>
        /// Before resolving alarms, loads every scanner with its license, every location, every
        /// patch cord with both ports, every work order and every user into the context. The alarm
        /// query itself does not include these.
        /// </summary>
        private void FillChangesWithAlarms(Dictionary<int, List<Change>> alarmsDict, int[] alarmsIds)
        {
            var scannerList = this.RackEquipment.OfType<Scanner>().Include("ScannerLicense").ToList<Scanner>();
            var locations = this.Locations.ToList<Location>();
            var patchCords = this.PortConnections.OfType<PatchCord>().Include("Port1").Include("Port2").ToList<PatchCord>();
            var workOrders = this.WorkOrders.ToList<WorkOrder>();
            var users = Users.ToList();
            // The count includes duplicate ids. Under 1000 entries, the filtered query is used. At
            // 1000 or more, the whole Alarms table is read and the dictionary check below picks
            // out the requested alarms. For example, 1000 changes on only 10 alarms still reads
            // every alarm.
            IEnumerable<Alarm> alarms = (alarmsIds.Count() < 1000)? this.Alarms.Where(BuildContainsExpression<Alarm, int>(a => a.AlarmID, alarmsIds)) : this.Alarms;
            foreach (Alarm alarm in alarms)
            {
                if (alarmsDict.ContainsKey(alarm.AlarmID))
                {
                    foreach (Change change in alarmsDict[alarm.AlarmID])
                    {
                        change.RelatedObject = alarm;
                    }
                }
            }
        }

        private void FillChangesWithLogs(Dictionary<int, List<Change>> logDict, int[] ids)
        {
            // Log entries arrive with their User.
            foreach (Log log in Logs.Include("User").Where(BuildContainsExpression<Log, int>(l=>l.LogID, ids)))
            {
                if (logDict.ContainsKey(log.LogID))
                {
                    foreach (Change change in logDict[log.LogID])
                    {
                        change.RelatedObject = log;
                    }
                }
            }
        }

        private void FillChangesWithStatusLogs(Dictionary<int, List<Change>> statusLogDict, int[] ids)
        {
            // Status logs are matched on StatusLogID and need no related data.
            foreach (StatusLog log in StatusLogs.Where(BuildContainsExpression<StatusLog, int>(l => l.StatusLogID, ids)))
            {
                if (statusLogDict.ContainsKey(log.StatusLogID))
                {
                    foreach (Change change in statusLogDict[log.StatusLogID])
                    {
                        change.RelatedObject = log;
                    }
                }
            }
        }

        private void FillChangesWithSubnets(Dictionary<int, List<Change>> subnetDict, int[] ids)
        {
            foreach (Subnet subnet in Subnets.Include("Switches").Where(BuildContainsExpression<Subnet, int>(s=>s.Id, ids)))
            {
                if (subnetDict.ContainsKey(subnet.Id))
                {
                    // FillSwitchIds runs once per subnet, after its Switches were loaded by the
                    // Include and before any change receives it.
                    subnet.FillSwitchIds();
                    foreach (Change change in subnetDict[subnet.Id])
                    {
                        change.RelatedObject = subnet;
                    }
                }
            }
        }

        private void FillChangesWithTrapClients(Dictionary<int, List<Change>> trapDict, int[] ids)
        {
            // Trap clients, dashboards, MAC/IP records and clusters all match on an Id-style key,
            // in the same way as the other fill methods.
            foreach (TrapClient trap in TrapClients.Where(BuildContainsExpression<TrapClient, int>(s => s.Id, ids)))
            {
                if (trapDict.ContainsKey(trap.Id))
                {
                    foreach (Change change in trapDict[trap.Id])
                    {
                        change.RelatedObject = trap;
                    }
                }
            }
        }
        private void FillChangesWithDashboards(Dictionary<int, List<Change>> dashboardDict, int[] ids)
        {
            foreach (Dashboard e in Dashboards.Where(BuildContainsExpression<Dashboard, int>(s => s.Id, ids)))
            {
                if (dashboardDict.ContainsKey(e.Id))
                {
                    foreach (Change change in dashboardDict[e.Id])
                    {
                        change.RelatedObject = e;
                    }
                }
            }
        }

        private void FillChangesWithMacIps(Dictionary<int, List<Change>> trapDict, int[] ids)
        {
            // MAC/IP records arrive with their Ports.
            foreach (MacIp mac in MacIps.Include("Ports").Where(BuildContainsExpression<MacIp, int>(s => s.ID, ids)))
            {
                if (trapDict.ContainsKey(mac.ID))
                {
                    foreach (Change change in trapDict[mac.ID])
                    {
                        change.RelatedObject = mac;
                    }
                }
            }
        }

        private void FillChangesWithClusters(Dictionary<int, List<Change>> trapDict, int[] ids)
        {
            // Clusters arrive with their Switches.
            foreach (Cluster cl in Clusters.Include("Switches").Where(BuildContainsExpression<Cluster, int>(s => s.Id, ids)))
            {
                if (trapDict.ContainsKey(cl.Id))
                {
                    foreach (Change change in trapDict[cl.Id])
                    {
                        change.RelatedObject = cl;
                    }
                }
            }
        }

        private void FillChangesWithGeneral(Dictionary<int, List<Change>> generalDict, int[] ids)
        {
            // The General set is matched on Id and loaded without related data.
            foreach (General config in this.General.Where(BuildContainsExpression<General, int>(g => g.Id, ids)))
            {
                if (generalDict.ContainsKey(config.Id))
                {
                    foreach (Change change in generalDict[config.Id])
                    {
                        change.RelatedObject = config;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves scheduled backups by BackupID, in the same way as the other fill methods.
        /// </summary>
        private void FillChangesWithScheduledBackup(Dictionary<int, List<Change>> backupDict, int[] ids)
        {
            foreach (ScheduledBackup backup in this.ScheduledBackup.Where(BuildContainsExpression<ScheduledBackup, int>(b => b.BackupID, ids)))
            {
                if (backupDict.ContainsKey(backup.BackupID))
                {
                    foreach (Change change in backupDict[backup.BackupID])
                    {
                        change.RelatedObject = backup;
                    }
                }
            }
        }

        private void FillChangesWithPictures(Dictionary<int, List<Change>> pictureDict, int[] ids)
        {
            // Pictures arrive with their Locations, so the count below runs on loaded data, not as
            // a query.
            foreach (Picture e in Pictures.Include("Locations").Where(BuildContainsExpression<Picture, int>(s => s.ID, ids)))
            {
                if (pictureDict.ContainsKey(e.ID))
                {
                    foreach (Change change in pictureDict[e.ID])
                    {
                        // IsUsed is true when at least one location refers to the picture. It is
                        // recomputed for every change, with the same result each time.
                        e.IsUsed = e.Locations.Count() > 0;
                        change.RelatedObject = e;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves port connections and also loads both end ports of each connection into the
        /// context. Because pcs is typed as IEnumerable, each Select and the foreach run the query
        /// again, and projection happens in memory on the loaded connections. Each connection must
        /// have both Port1 and Port2 keys set, since the ids are read from those keys.
        /// </summary>
        private void FillChangesWithPortConnections(Dictionary<int, List<Change>> portConnectionsDict, int[] ids)
        {
            DateTime start = DateTime.Now;
            IEnumerable<PortConnection> pcs = PortConnections.Where(BuildContainsExpression<PortConnection, int>(pc => pc.Id, ids));
            // Port1Reference is read from the loaded connections. Its EntityKey is available even
            // though the port itself was not loaded.
            var rps1 = pcs.Select(p => p.Port1Reference).ToList<System.Data.Objects.DataClasses.EntityReference<Port>>();
            var rps2 = pcs.Select(p => p.Port2Reference).ToList<System.Data.Objects.DataClasses.EntityReference<Port>>();
            // The boxed key value is turned into an int through its string form: a key value 42
            // becomes "42", then 42.
            var pIds1 = rps1.Select(p => Int32.Parse(p.EntityKey.EntityKeyValues[0].Value.ToString())).ToArray();
            var pIds2 = rps2.Select(p => Int32.Parse(p.EntityKey.EntityKeyValues[0].Value.ToString())).ToArray();
            // Loads the end ports into the context. The lists are not read again, but the
            // connections' Port1 and Port2 can now resolve to those tracked ports.
            var pl1 = Ports.Where(BuildContainsExpression<Port, int>(pc => pc.PortId, pIds1)).ToList<Port>();
            var pl2 = Ports.Where(BuildContainsExpression<Port, int>(pc => pc.PortId, pIds2)).ToList<Port>();
            foreach (PortConnection portConnection in pcs)
            {
                if (portConnectionsDict.ContainsKey(portConnection.Id))
                {
                    foreach (Change change in portConnectionsDict[portConnection.Id])
                    {
                        change.RelatedObject = portConnection;
                    }
                }
            }
        }
        private void FillChangesWithMPOes(Dictionary<int, List<Change>> mpoDict, int[] ids)
        {
            // MPOs arrive with their Cassette.
            foreach (MPO e in MPOes.Include("Cassette").Where(BuildContainsExpression<MPO, int>(s => s.Id, ids)))
            {
                if (mpoDict.ContainsKey(e.Id))
                {
                    foreach (Change change in mpoDict[e.Id])
                    {
                        change.RelatedObject = e;
                    }
                }
            }
        }
    }
}
