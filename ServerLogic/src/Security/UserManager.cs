using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Security;
using System.Text;
using CommonServersLib;
using CommonServersLib.Translations;
using ServerLogic.Models;

namespace ServerLogic.Security
{
    /// <summary>
    /// Users, permission groups, domains and sign-in. Local users sign in with the password kept
    /// through the PasswordGet/PasswordSet functions; directory users (synchronized by
    /// UserSynchronizationManager, with no local password) sign in against their domain over LDAP.
    /// Changes made for a web client need a signed-in administrator, except a user's own profile
    /// and password.
    /// </summary>
    public class UserManager
    {
        /// <summary>
        /// Built-in groups looked up by name, as the directory sync and the import do.
        /// </summary>
        private const string READ_ONLY_GROUP = "ReadOnly";
        private const string ADMIN_LOGIN = "admin";

        #region Sign in

        /// <summary>
        /// Signs the user in for this session when the password is right. The login is "name" or
        /// "DOMAIN\name"; a name alone picks the local user of that name before a directory user.
        /// </summary>
        public static bool Login(string loginName, string password)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                User user = FindUser(context.Users.Include("Domain"), loginName);
                // Inactive users (disabled in the directory or by an administrator) may not sign in.
                if (user == null || user.Active == false)
                    return false;

                bool passwordIsRight;
                if (user.IsActiveDirectoryUser)
                {
                    passwordIsRight = user.Domain != null && AuthenticateInDomain(user.Domain.DomainName, user.Login, password);
                }
                else
                {
                    passwordIsRight = !String.IsNullOrEmpty(password) && GetPassword(context, user.UserID) == password;
                }

                if (passwordIsRight)
                    Authentication.SignIn(user.UserID);
                return passwordIsRight;
            }
        }

        /// <summary>
        /// The signed-in user for the client: with group and domain, without the stored password.
        /// Null when nobody is signed in.
        /// </summary>
        public static User GetCurrentUser()
        {
            int? userId = Authentication.CurrentUserId;
            if (userId == null)
                return null;

            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                return GetClientUser(wrapper.Context, userId.Value);
            }
        }

        /// <summary>
        /// The signed-in user as an entity of the given context (with PermGroup and Domain), so it
        /// can be linked to entities saved there. Null when nobody is signed in, e.g. on timer and
        /// scanner threads.
        /// </summary>
        public static User GetCurrentUser(WebEntities context)
        {
            int? userId = Authentication.CurrentUserId;
            if (userId == null)
                return null;

            int id = userId.Value;
            return context.Users.Include("PermGroup").Include("Domain").FirstOrDefault(u => u.UserID == id);
        }

        #endregion

        #region Users

        public static List<User> GetAllUsers()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var users = ClientUsers(wrapper.Context).OrderBy(u => u.Login).ToList();
                users.ForEach(u => u.Password = null);
                return users;
            }
        }

        /// <summary>
        /// The user of the login ("name" or "DOMAIN\name"), or null.
        /// </summary>
        public static User GetUser(string username)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                User user = FindUser(ClientUsers(wrapper.Context), username);
                if (user != null)
                    user.Password = null;
                return user;
            }
        }

        /// <summary>
        /// The user with his PermGroup and Domain; throws when there is no such user.
        /// </summary>
        public static User GetUserById(int userId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                User user = wrapper.Context.Users.Include("PermGroup").Include("Domain").FirstOrDefault(u => u.UserID == userId);
                if (user == null)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("User_NotExists"), userId));
                return user;
            }
        }

        /// <summary>
        /// The built-in local administrator "admin", who owns the work orders the system makes.
        /// </summary>
        public static User GetAdminUser()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                return wrapper.Context.Users.FirstOrDefault(u => u.Login.ToLower() == ADMIN_LOGIN && !u.IsActiveDirectoryUser);
            }
        }

        /// <summary>
        /// Adds a user sent by the client. Only the user's own values are taken; the group (the
        /// ReadOnly group when none is given) and the domain are the stored ones of the same ids.
        /// Unless forced, the signed-in user must be an administrator.
        /// </summary>
        public static User AddUser(User user, string password, TrapClientFilter filter, bool force)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                if (!force)
                    CheckAdministrator(context);

                Domain domain = null;
                if (user.Domain != null)
                {
                    int domainId = user.Domain.ID;
                    domain = context.Domains.FirstOrDefault(d => d.ID == domainId);
                }
                CheckLoginIsFree(context, user.Login, domain, 0);

                User newUser = new User();
                CopyUserValues(user, newUser);
                newUser.Login = user.Login;
                newUser.IsActiveDirectoryUser = user.IsActiveDirectoryUser;
                if (filter != null)
                    newUser.Filtering = filter.SerializeFilter();
                newUser.PermGroup = user.PermGroup != null ? PermGroup.GetPermGroupById(user.PermGroup.GrpID, context) : GetReadOnlyGroup(context);
                newUser.Domain = domain;

                newUser = AddUser(newUser, password, true);
                return GetClientUser(context, newUser.UserID);
            }
        }

        /// <summary>
        /// Adds the user as it is (its group and domain already set on this thread's context).
        /// An empty password leaves the user without a local one, as directory users are. Without
        /// saveChanges the user is only added to the context.
        /// </summary>
        public static User AddUser(User user, string password, bool saveChanges)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                if (user.EntityState == EntityState.Detached)
                    context.AddToUsers(user);
                if (!saveChanges)
                    return user;

                // Saved first, so the user has its id for the password and the change record.
                context.SaveChanges();
                if (!String.IsNullOrEmpty(password))
                    SetPassword(context, user.UserID, password);

                ChangeMonitor.Instance.SetChange(context, user, ChangeStatus.Insert);
                context.SaveChanges();

                LogManager.AddLog(Category.User, LogCategory.User, string.Format(TranslationManager.GetLog("Log_UserAdded"), user.Login), GetCurrentUser(context), TraceEventType.Information);
                return user;
            }
        }

        /// <summary>
        /// Updates the user's own values, and his alarm filter when one is given. Group changes go
        /// through AddUserToGroup/RemoveUserFromGroup. A user may update himself; anyone else
        /// needs an administrator. A directory user keeps his login, which the sync matches on.
        /// </summary>
        public static User UpdateUser(User user, TrapClientFilter filter)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                CheckSelfOrAdministrator(context, user.UserID);

                User dbUser = GetUserById(user.UserID);
                if (!dbUser.IsActiveDirectoryUser && dbUser.Login != user.Login)
                {
                    CheckLoginIsFree(context, user.Login, dbUser.Domain, dbUser.UserID);
                    dbUser.Login = user.Login;
                }
                CopyUserValues(user, dbUser);
                if (filter != null)
                    dbUser.Filtering = filter.SerializeFilter();
                context.SaveChanges();

                ChangeMonitor.Instance.SetChange(context, dbUser, ChangeStatus.Update);
                context.SaveChanges();

                LogManager.AddLog(Category.User, LogCategory.User, string.Format(TranslationManager.GetLog("Log_UserUpdated"), dbUser.Login), GetCurrentUser(context), TraceEventType.Information);
                return GetClientUser(context, dbUser.UserID);
            }
        }

        /// <summary>
        /// Deletes the user. His work orders pass to the admin user, his logs and alarms stay
        /// without a user. Unless forced (the directory sync), the signed-in user must be an
        /// administrator and may not delete himself; the admin user is never deleted.
        /// </summary>
        public static void DeleteUser(int userId, bool force)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                User admin = GetAdminUser();
                if (!force)
                {
                    User current = CheckAdministrator(context);
                    if (current.UserID == userId)
                        throw new InvalidOperationException(string.Format(TranslationManager.GetException("User_CannotDelete"), current.Login));
                }

                User user = User.GetUserById(userId, context);
                if (admin != null && admin.UserID == userId)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("User_CannotDelete"), user.Login));

                user.WorkOrders.Load();
                user.WorkOrders1.Load();
                user.Logs.Load();
                user.Alarms.Load();
                foreach (WorkOrder workOrder in user.WorkOrders.ToList())
                    workOrder.AssignedUser = admin;
                foreach (WorkOrder workOrder in user.WorkOrders1.ToList())
                    workOrder.CreatedUser = admin;
                foreach (var log in user.Logs.ToList())
                    log.User = null;
                foreach (Alarm alarm in user.Alarms.ToList())
                    alarm.User = null;

                string login = user.Login;
                context.DeleteObject(user);
                ChangeMonitor.Instance.SetChange(context, user, ChangeStatus.Delete);
                context.SaveChanges();

                LogManager.AddLog(Category.User, LogCategory.User, string.Format(TranslationManager.GetLog("Log_UserDeleted"), login), GetCurrentUser(context), TraceEventType.Information);
            }
        }

        #endregion

        #region Passwords

        /// <summary>
        /// The user's local password (null for a user without one).
        /// </summary>
        public static string GetPassword(WebEntities context, int userId)
        {
            return context.PasswordGet(userId).FirstOrDefault();
        }

        /// <summary>
        /// Stores the user's local password; it is written at once, not by SaveChanges.
        /// </summary>
        public static void SetPassword(WebEntities context, int userId, string password)
        {
            context.PasswordSet(userId, password);
        }

        /// <summary>
        /// Changes a local user's password when the old one is right. A user may change his own;
        /// anyone else's needs an administrator. False when the old password is wrong, the new
        /// one is empty or the user's password is kept in the directory.
        /// </summary>
        public static bool ChangePassword(string username, string oldPassword, string newPassword)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                User user = GetExistingUser(context, username);
                CheckSelfOrAdministrator(context, user.UserID);

                if (user.IsActiveDirectoryUser || String.IsNullOrEmpty(newPassword))
                    return false;
                if (GetPassword(context, user.UserID) != oldPassword)
                    return false;

                SetPassword(context, user.UserID, newPassword);
                return true;
            }
        }

        /// <summary>
        /// Sets a local user's password without the old one; needs an administrator.
        /// </summary>
        public static void ResetPassword(string username, string password)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                CheckAdministrator(context);
                User user = GetExistingUser(context, username);
                if (user.IsActiveDirectoryUser)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("User_PasswordInDomain"), username));

                SetPassword(context, user.UserID, password);
            }
        }

        #endregion

        #region Domains

        /// <summary>
        /// Domains in the order they were added, so the first synchronized one comes first.
        /// </summary>
        public static List<Domain> GetAllDomains()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                return wrapper.Context.Domains.OrderBy(d => d.ID).ToList();
            }
        }

        /// <summary>
        /// Adds the domain, or returns the stored one of that name. Without saveChanges it is only
        /// added to the context.
        /// </summary>
        public static Domain AddDomain(string domainName, bool saveChanges)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                Domain domain = context.Domains.FirstOrDefault(d => d.DomainName == domainName);
                if (domain != null)
                    return domain;

                domain = new Domain() { DomainName = domainName };
                context.AddToDomains(domain);
                if (saveChanges)
                    context.SaveChanges();
                return domain;
            }
        }

        #endregion

        #region Permission groups

        public static List<PermGroup> GetAllGroups()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                return wrapper.Context.PermGroup.OrderBy(g => g.Name).ToList();
            }
        }

        /// <summary>
        /// The group with its members (without their passwords) and permissions.
        /// </summary>
        public static PermGroup GetGroup(int groupId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var query = wrapper.Context.PermGroup.Include("Members").Include("Permissions");
                query.MergeOption = MergeOption.NoTracking;
                PermGroup group = query.FirstOrDefault(g => g.GrpID == groupId);
                if (group == null)
                    throw new InvalidOperationException(String.Format(TranslationManager.GetException("PermGroup_NotExists"), groupId));
                foreach (User member in group.Members)
                    member.Password = null;
                return group;
            }
        }

        /// <summary>
        /// The permission nodes given to the group.
        /// </summary>
        public static List<Permission> GetGroupPermissions(int groupId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                PermGroup group = wrapper.Context.PermGroup.Include("Permissions").FirstOrDefault(g => g.GrpID == groupId);
                if (group == null)
                    throw new InvalidOperationException(String.Format(TranslationManager.GetException("PermGroup_NotExists"), groupId));
                return group.Permissions.OrderBy(p => p.TreeID).ToList();
            }
        }

        /// <summary>
        /// Adds a group of the client's name and description. New groups are never built-in
        /// (type None); their permissions are given by AssignPermissionsToGroup.
        /// </summary>
        public static PermGroup AddPermissionGroup(PermGroup permGroup)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                CheckAdministrator(context);
                CheckGroupNameIsFree(context, permGroup.Name, 0);

                PermGroup group = new PermGroup()
                {
                    Name = permGroup.Name,
                    Description = permGroup.Description,
                    Type = (int)PermGroupType.None
                };
                context.AddToPermGroup(group);
                context.SaveChanges();

                ChangeMonitor.Instance.SetChange(context, group, ChangeStatus.Insert);
                context.SaveChanges();

                LogManager.AddLog(Category.User, LogCategory.User, string.Format(TranslationManager.GetLog("Log_PermGroupAdded"), group.Name), GetCurrentUser(context), TraceEventType.Information);
                return group;
            }
        }

        /// <summary>
        /// Updates the group's name and description. Built-in groups keep their names, by which the
        /// directory sync and the import find them.
        /// </summary>
        public static PermGroup UpdatePermissionGroup(PermGroup permGroup)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                CheckAdministrator(context);
                PermGroup group = PermGroup.GetPermGroupById(permGroup.GrpID, context);

                if (!IsBuiltIn(group) && group.Name != permGroup.Name)
                {
                    CheckGroupNameIsFree(context, permGroup.Name, group.GrpID);
                    group.Name = permGroup.Name;
                }
                group.Description = permGroup.Description;
                context.SaveChanges();

                ChangeMonitor.Instance.SetChange(context, group, ChangeStatus.Update);
                context.SaveChanges();

                LogManager.AddLog(Category.User, LogCategory.User, string.Format(TranslationManager.GetLog("Log_PermGroupUpdated"), group.Name), GetCurrentUser(context), TraceEventType.Information);
                return group;
            }
        }

        /// <summary>
        /// Deletes a group that is not built-in. Its members pass to the ReadOnly group; its
        /// alarm categories go with it.
        /// </summary>
        public static void DeletePermissionGroup(int groupId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                CheckAdministrator(context);
                PermGroup group = PermGroup.GetPermGroupById(groupId, context);
                if (IsBuiltIn(group))
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("PermGroup_CannotDelete"), group.Name));

                group.Members.Load();
                group.Permissions.Load();
                group.UserGroupAlarms.Load();
                PermGroup readOnlyGroup = GetReadOnlyGroup(context);
                foreach (User member in group.Members.ToList())
                    member.PermGroup = readOnlyGroup;
                group.Permissions.Clear();
                foreach (UserGroupAlarm groupAlarm in group.UserGroupAlarms.ToList())
                    context.DeleteObject(groupAlarm);

                string name = group.Name;
                context.DeleteObject(group);
                ChangeMonitor.Instance.SetChange(context, group, ChangeStatus.Delete);
                context.SaveChanges();

                LogManager.AddLog(Category.User, LogCategory.User, string.Format(TranslationManager.GetLog("Log_PermGroupDeleted"), name), GetCurrentUser(context), TraceEventType.Information);
            }
        }

        /// <summary>
        /// Puts the user in the group (a user is in one group at a time).
        /// </summary>
        public static void AddUserToGroup(int userId, int groupId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                CheckAdministrator(context);
                User user = User.GetUserById(userId, context);
                user.PermGroup = PermGroup.GetPermGroupById(groupId, context);
                context.SaveChanges();

                ChangeMonitor.Instance.SetChange(context, user, ChangeStatus.Update);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Takes the user out of the group; as every user has a group, he falls back to the
        /// ReadOnly group. Nothing changes when he is not in that group.
        /// </summary>
        public static void RemoveUserFromGroup(int userId, int groupId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                CheckAdministrator(context);
                User user = User.GetUserById(userId, context);
                user.PermGroupReference.Load();
                PermGroup readOnlyGroup = GetReadOnlyGroup(context);
                if (user.PermGroup == null || user.PermGroup.GrpID != groupId || readOnlyGroup == null || readOnlyGroup.GrpID == groupId)
                    return;

                user.PermGroup = readOnlyGroup;
                context.SaveChanges();

                ChangeMonitor.Instance.SetChange(context, user, ChangeStatus.Update);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Gives the group the permission nodes (by TreeID) it does not have yet.
        /// </summary>
        public static void AssignPermissionsToGroup(int groupId, List<Permission> permissions)
        {
            ChangeGroupPermissions(groupId, permissions, true);
        }

        /// <summary>
        /// Takes the permission nodes (by TreeID) from the group.
        /// </summary>
        public static void RemovePermissionsFromGroup(int groupId, List<Permission> permissions)
        {
            ChangeGroupPermissions(groupId, permissions, false);
        }

        #endregion

        #region Helpers

        private static void ChangeGroupPermissions(int groupId, List<Permission> permissions, bool assign)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                CheckAdministrator(context);
                PermGroup group = PermGroup.GetPermGroupById(groupId, context);
                group.Permissions.Load();

                foreach (Permission permission in permissions ?? new List<Permission>())
                {
                    int treeId = permission.TreeID;
                    Permission dbPermission = context.Permissions.FirstOrDefault(p => p.TreeID == treeId);
                    if (dbPermission == null)
                        throw new InvalidOperationException(string.Format(TranslationManager.GetException("Permission_NotExists"), treeId));

                    if (assign && !group.Permissions.Contains(dbPermission))
                        group.Permissions.Add(dbPermission);
                    else if (!assign)
                        group.Permissions.Remove(dbPermission);
                }
                context.SaveChanges();

                ChangeMonitor.Instance.SetChange(context, group, ChangeStatus.Update);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// The signed-in user; throws unless he is an administrator.
        /// </summary>
        private static User CheckAdministrator(WebEntities context)
        {
            User current = GetCurrentUser(context);
            if (current == null)
                throw new SecurityException(TranslationManager.GetException("User_IsNotLoggedIn"));
            if (!Permissions.IsAdministrator(current))
                throw new SecurityException(TranslationManager.GetException("User_NoPermission"));
            return current;
        }

        /// <summary>
        /// Throws unless the signed-in user is the given user or an administrator.
        /// </summary>
        private static void CheckSelfOrAdministrator(WebEntities context, int userId)
        {
            User current = GetCurrentUser(context);
            if (current == null)
                throw new SecurityException(TranslationManager.GetException("User_IsNotLoggedIn"));
            if (current.UserID != userId && !Permissions.IsAdministrator(current))
                throw new SecurityException(TranslationManager.GetException("User_NoPermission"));
        }

        /// <summary>
        /// A login is unique within its domain (local users have none).
        /// </summary>
        private static void CheckLoginIsFree(WebEntities context, string login, Domain domain, int userId)
        {
            int domainId = domain != null ? domain.ID : 0;
            bool taken = context.Users.Include("Domain").Where(u => u.Login == login && u.UserID != userId).ToList()
                .Any(u => (u.Domain != null ? u.Domain.ID : 0) == domainId);
            if (taken)
                throw new InvalidOperationException(string.Format(TranslationManager.GetException("User_LoginExists"), login));
        }

        private static void CheckGroupNameIsFree(WebEntities context, string name, int groupId)
        {
            if (context.PermGroup.Any(g => g.Name == name && g.GrpID != groupId))
                throw new InvalidOperationException(string.Format(TranslationManager.GetException("PermGroup_NameExists"), name));
        }

        /// <summary>
        /// Administrators and ReadOnly are built in; groups added by users have type None.
        /// </summary>
        private static bool IsBuiltIn(PermGroup group)
        {
            return (group.Type ?? (int)PermGroupType.None) != (int)PermGroupType.None;
        }

        private static PermGroup GetReadOnlyGroup(WebEntities context)
        {
            return context.PermGroup.FirstOrDefault(g => g.Name == READ_ONLY_GROUP);
        }

        /// <summary>
        /// The values a client may set on a user; login, directory flag, group and domain are
        /// handled apart.
        /// </summary>
        private static void CopyUserValues(User from, User to)
        {
            to.FirstName = from.FirstName;
            to.LastName = from.LastName;
            to.Description = from.Description;
            to.Picture = from.Picture;
            to.Email = from.Email;
            to.Phone = from.Phone;
            to.ShowAlarm = from.ShowAlarm;
            to.SendEmail = from.SendEmail;
            to.SendSMS = from.SendSMS;
            to.Active = from.Active;
        }

        /// <summary>
        /// Users with group and domain, read without tracking, so clearing the password before
        /// they go to the client never reaches the database.
        /// </summary>
        private static ObjectQuery<User> ClientUsers(WebEntities context)
        {
            var query = context.Users.Include("PermGroup").Include("Domain");
            query.MergeOption = MergeOption.NoTracking;
            return query;
        }

        private static User GetClientUser(WebEntities context, int userId)
        {
            User user = ClientUsers(context).FirstOrDefault(u => u.UserID == userId);
            if (user != null)
                user.Password = null;
            return user;
        }

        private static User GetExistingUser(WebEntities context, string username)
        {
            User user = FindUser(context.Users.Include("Domain"), username);
            if (user == null)
                throw new InvalidOperationException(string.Format(TranslationManager.GetException("User_NotExists"), username));
            return user;
        }

        /// <summary>
        /// The user of "name" or "DOMAIN\name" (domain compared without case). A name alone
        /// picks the local user, else the only directory user of that name. The query must
        /// include Domain.
        /// </summary>
        private static User FindUser(IQueryable<User> users, string loginName)
        {
            if (String.IsNullOrEmpty(loginName))
                return null;

            string domainName = null;
            string login = loginName.Trim();
            int separator = login.IndexOf('\\');
            if (separator >= 0)
            {
                domainName = login.Substring(0, separator);
                login = login.Substring(separator + 1);
            }

            List<User> candidates = users.Where(u => u.Login == login).ToList();
            if (domainName != null)
                return candidates.FirstOrDefault(u => u.Domain != null && String.Equals(u.Domain.DomainName, domainName, StringComparison.OrdinalIgnoreCase));

            User localUser = candidates.FirstOrDefault(u => u.Domain == null && !u.IsActiveDirectoryUser);
            if (localUser != null)
                return localUser;
            return candidates.Count == 1 ? candidates[0] : null;
        }

        /// <summary>
        /// Checks the password against the domain: the account is found by its samaccountname,
        /// as UserSynchronizationManager reads the directory, then bound to with the password.
        /// </summary>
        private static bool AuthenticateInDomain(string domainName, string login, string password)
        {
            // An empty password would make the directory accept an anonymous bind.
            if (String.IsNullOrEmpty(password))
                return false;

            try
            {
                string userPath;
                using (DirectoryEntry root = new DirectoryEntry("LDAP://" + domainName))
                {
                    using (DirectorySearcher searcher = new DirectorySearcher(root))
                    {
                        searcher.Filter = "(&(objectClass=user)(samaccountname=" + EscapeLdapValue(login) + "))";
                        SearchResult result = searcher.FindOne();
                        if (result == null)
                            return false;
                        userPath = result.Path;
                    }
                }

                using (DirectoryEntry entry = new DirectoryEntry(userPath, GetDistinguishedName(userPath), password, AuthenticationTypes.None))
                {
                    // The bind happens on first use; a wrong password throws here.
                    entry.RefreshCache();
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return false;
            }
        }

        /// <summary>
        /// "LDAP://server/CN=x,DC=y" gives "CN=x,DC=y".
        /// </summary>
        private static string GetDistinguishedName(string path)
        {
            string rest = path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? path.Substring(7) : path;
            int slash = rest.IndexOf('/');
            return slash >= 0 ? rest.Substring(slash + 1) : rest;
        }

        /// <summary>
        /// Escapes a value for an LDAP search filter (RFC 4515).
        /// </summary>
        private static string EscapeLdapValue(string value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                if (c == '\\' || c == '*' || c == '(' || c == ')' || c == '\0')
                    escaped.Append('\\').Append(((int)c).ToString("x2"));
                else
                    escaped.Append(c);
            }
            return escaped.ToString();
        }

        #endregion
    }
}
