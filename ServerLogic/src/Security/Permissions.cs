using System.Collections.Generic;
using System.Linq;
using ServerLogic.Models;

namespace ServerLogic.Security
{
    /// <summary>
    /// What the signed-in user may do. An action is the name of a node of the permission tree;
    /// a user may do the actions of the nodes given to his permission group, and an administrator
    /// may do them all.
    /// </summary>
    public class Permissions
    {
        /// <summary>
        /// Names of the actions the signed-in user may do, sorted; empty when nobody is signed in.
        /// </summary>
        public static List<string> GetAllowedActions()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                User user = UserManager.GetCurrentUser(context);
                if (user == null || user.PermGroup == null)
                    return new List<string>();

                IEnumerable<Permission> allowed;
                if (IsAdministrator(user))
                {
                    allowed = context.Permissions.ToList();
                }
                else
                {
                    int groupId = user.PermGroup.GrpID;
                    allowed = context.PermGroup.Include("Permissions").First(g => g.GrpID == groupId).Permissions;
                }
                return allowed.Where(p => p.Name != null).Select(p => p.Name).Distinct().OrderBy(n => n).ToList();
            }
        }

        /// <summary>
        /// True for a member of a group of type Administrators; the user's PermGroup must be loaded.
        /// </summary>
        internal static bool IsAdministrator(User user)
        {
            return user.PermGroup != null && user.PermGroup.Type == (int)PermGroupType.Admininstrators;
        }
    }
}
