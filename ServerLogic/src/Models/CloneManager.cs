/*
 * Makes a detached copy of an entity by building a new instance of its runtime type and copying
 * only properties marked as EDM scalar properties. Navigation properties such as relationships are
 * not copied. Key properties are skipped unless copyKeys is true, so by default the clone keeps
 * its key at the type's default.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Reflection;

namespace ServerLogic.Models
{
    public class CloneManager
    {
        public static T ShallowCopy<T>(WebEntities ctx, T entity, bool copyKeys = false) where T : EntityObject
        {
            // CreateInstance runs the parameterless constructor of the runtime type, so the clone
            // has the derived type even when T is a base class. For example, a cloned Subnet gets
            // a fresh Timestamp from its constructor.
            T clonedEntity = (T)entity.GetType().InvokeMember("", BindingFlags.CreateInstance, null, entity, null);

            PropertyInfo[] properties = entity.GetType().GetProperties();
            foreach (PropertyInfo property in properties)
            {
                Attribute[] attributes = (Attribute[])property.GetCustomAttributes(typeof(EdmScalarPropertyAttribute), false);
                for (int i = 0; i < attributes.Length; i++)
                {
                    if (copyKeys || !((EdmScalarPropertyAttribute)attributes[i]).EntityKeyProperty)
                        property.SetValue(clonedEntity, property.GetValue(entity, null), null);
                }
            }

            return clonedEntity;
        }
    }
}
