using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ServerLogic.Models;

namespace ServerLogic
{
    /// <summary>
    /// Records Change rows for the entities the server adds, updates or deletes, so that web
    /// clients polling the change feed (POST api/changes) learn what to refresh. The rows go into
    /// the caller's context and are stored by the caller's next SaveChanges. CleanupManager
    /// deletes rows older than one hour.
    /// </summary>
    public class ChangeMonitor
    {
        private static ChangeMonitor m_Instanse = new ChangeMonitor();

        /// <summary>
        /// Type names recorded for the configuration wrappers; they are the labels
        /// WebEntities.GetObject loads them by.
        /// </summary>
        private static readonly Dictionary<Type, string> m_entityTypeNames = new Dictionary<Type, string>
        {
            { typeof(Configuration), "ServerConfig" },
            { typeof(AdInfo), "AdGroup" },
        };

        public static ChangeMonitor Instance
        {
            get { return m_Instanse; }
        }

        private ChangeMonitor()
        {
        }

        /// <summary>
        /// Records a change of one entity. The type recorded is the model's root entity type
        /// (Scanner and Switch are "RackEquipment", every port kind is "Port", PatchCord is
        /// "PortConnection"), the type names WebEntities.LoadChangedObjects loads by. A null
        /// entity (for example the first row of an already empty table) records nothing.
        /// </summary>
        public void SetChange(WebEntities context, object entity, ChangeStatus status = ChangeStatus.Update)
        {
            if (entity == null)
                return;
            SetChange(context, GetEntityTypeName(entity.GetType()), GetEntityId(entity), "", 0, null, status);
        }

        /// <summary>
        /// Records a change given by its columns, for example a switch that joins or leaves a
        /// cluster (entity "Switch", parent "Cluster"). The Change key is every column but
        /// TimeStamp, so a change already recorded (pending in the context or stored) only gets
        /// the new time stamp, and pollers see it again.
        /// </summary>
        public void SetChange(WebEntities context, string entityType, int entityId, string parentEntityType, int parentId, int? oldParentId, ChangeStatus status)
        {
            Change change = Change.CreateChange(entityType, entityId, parentEntityType ?? "", parentId, oldParentId ?? 0, (int)status, DateTime.Now);
            Change.Comparer comparer = new Change.Comparer();
            Change existing = GetAddedChanges(context).FirstOrDefault(c => comparer.Equals(c, change)) ?? FindStoredChange(context, change);
            if (existing != null)
                existing.TimeStamp = change.TimeStamp;
            else
                context.AddToChanges(change);
        }

        /// <summary>
        /// Called after a failed SaveChanges: drops from the context the added changes that
        /// repeat another added change or a row another context has stored meanwhile (the stored
        /// row gets the newer time stamp instead). Nothing is saved here; the caller's next
        /// SaveChanges stores the rest of its work.
        /// </summary>
        public void DeleteDuplicateChanges(WebEntities context)
        {
            HashSet<Change> kept = new HashSet<Change>(new Change.Comparer());
            foreach (Change change in GetAddedChanges(context).ToList())
            {
                Change stored = kept.Contains(change) ? null : FindStoredChange(context, change);
                if (stored == null && kept.Add(change))
                    continue;
                context.Detach(change);
                if (stored != null && stored.TimeStamp < change.TimeStamp)
                    stored.TimeStamp = change.TimeStamp;
            }
        }

        /// <summary>
        /// Changes recorded since requestTime that concern the monitored objects, oldest first.
        /// Each change of an existing entity carries the entity, loaded in RelatedObject.
        /// </summary>
        public IEnumerable<Change> GetChanges(DateTime requestTime, MonitoredObject[] objects)
        {
            // Time stamps are stored in server local time.
            if (requestTime.Kind == DateTimeKind.Utc)
                requestTime = requestTime.ToLocalTime();
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                List<Change> changes = context.Changes.Where(c => c.TimeStamp >= requestTime).OrderBy(c => c.TimeStamp).ToList()
                    .Where(c => objects.Any(o => IsMonitoring(o, c))).ToList();

                // Deleted entities are not loaded. Types LoadChangedObjects has no loader for are
                // loaded one by one through GetObject; those neither knows keep no object.
                foreach (var group in changes.Where(c => c.Status != (int)ChangeStatus.Delete && c.Status != (int)ChangeStatus.DeleteAll).GroupBy(c => c.EntityType))
                {
                    List<Change> typeChanges = group.ToList();
                    try
                    {
                        context.LoadChangedObjects(typeChanges);
                    }
                    catch (ApplicationException)
                    {
                        foreach (Change change in typeChanges)
                        {
                            try
                            {
                                change.RelatedObject = context.GetObject(change.EntityType, change.EntityID);
                            }
                            catch (ArgumentException) { }
                        }
                    }
                }
                return changes;
            }
        }

        /// <summary>
        /// A change concerns a monitored object when it is a change of that object or of one of
        /// its children (ParentEntityType/ParentID, or OldParentID for a child that left).
        /// EntityID 0 monitors every object of the type; DeleteAll concerns every object of its
        /// type.
        /// </summary>
        private static bool IsMonitoring(MonitoredObject o, Change change)
        {
            if (o.EntityType == change.EntityType)
                return o.EntityID == 0 || o.EntityID == change.EntityID || change.Status == (int)ChangeStatus.DeleteAll;
            return o.EntityType == change.ParentEntityType
                && (o.EntityID == 0 || o.EntityID == change.ParentID || o.EntityID == change.OldParentID);
        }

        private static IEnumerable<Change> GetAddedChanges(WebEntities context)
        {
            return context.ObjectStateManager.GetObjectStateEntries(EntityState.Added).Select(e => e.Entity).OfType<Change>();
        }

        /// <summary>
        /// The stored row with the same key (every column but TimeStamp), or null.
        /// </summary>
        private static Change FindStoredChange(WebEntities context, Change change)
        {
            string entityType = change.EntityType;
            int entityId = change.EntityID;
            string parentEntityType = change.ParentEntityType;
            int parentId = change.ParentID;
            int oldParentId = change.OldParentID;
            int status = change.Status;
            return context.Changes.FirstOrDefault(c => c.EntityType == entityType && c.EntityID == entityId
                && c.ParentEntityType == parentEntityType && c.ParentID == parentId
                && c.OldParentID == oldParentId && c.Status == status);
        }

        /// <summary>
        /// The name of the class right under EntityObject in the entity's hierarchy.
        /// </summary>
        private static string GetEntityTypeName(Type type)
        {
            string name;
            if (m_entityTypeNames.TryGetValue(type, out name))
                return name;
            while (type.BaseType != null && type.BaseType != typeof(EntityObject) && type.BaseType != typeof(object))
                type = type.BaseType;
            return type.Name;
        }

        /// <summary>
        /// The entity key value; for an entity not saved yet, or one with no key (the
        /// configuration wrappers), its key property or Id.
        /// </summary>
        private static int GetEntityId(object entity)
        {
            EntityObject entityObject = entity as EntityObject;
            if (entityObject != null && entityObject.EntityKey != null && !entityObject.EntityKey.IsTemporary)
                return Convert.ToInt32(entityObject.EntityKey.EntityKeyValues[0].Value);
            PropertyInfo keyProperty = entity.GetType().GetProperties()
                .FirstOrDefault(p => p.GetCustomAttributes(typeof(EdmScalarPropertyAttribute), true).Cast<EdmScalarPropertyAttribute>().Any(a => a.EntityKeyProperty))
                ?? entity.GetType().GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return keyProperty == null ? 0 : Convert.ToInt32(keyProperty.GetValue(entity, null));
        }
    }

    /// <summary>
    /// An object a web client shows and wants the changes of, posted to the change feed.
    /// </summary>
    [DataContract]
    public class MonitoredObject
    {
        /// <summary>
        /// Type name as recorded in Change.EntityType, for example "Location" or "Alarm".
        /// </summary>
        [DataMember]
        public string EntityType { get; set; }

        /// <summary>
        /// Id of the object; 0 for every object of the type.
        /// </summary>
        [DataMember]
        public int EntityID { get; set; }
    }
}
