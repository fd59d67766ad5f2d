using CommonServersLib.Translations;
using ServerLogic.Models;
using ServerLogic.Security;
using ServerLogic.Utility;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;


namespace ServerLogic
{
    public class UserSynchronizationManager : TimedJob
    {
        /// <summary>
        /// Job name assigned to the TimedJob base in the constructor.
        /// </summary>
        private const string USER_SYNCHRONIZATION_JOB_NAME = "UserSynchronization";
        #region Constructor

        private List<User> _list = new List<User>();
        private string _path = "";
        private List<string> _groups = new List<string>();
        private string _rootGroup;
        private string _errorMessage;

        /// <summary>
        /// Single shared instance; the constructor is private.
        /// </summary>
        private static UserSynchronizationManager _instanse = new UserSynchronizationManager();
        public static UserSynchronizationManager Instance
        {
            get
            {
                return _instanse;
            }
        }

        private UserSynchronizationManager()
        {
            JobName = USER_SYNCHRONIZATION_JOB_NAME;
        }
        #endregion

        /// <summary>
        /// try to sync user with AD
        /// </summary>
        /// <returns>error message</returns>
        public string ADSyncNow()
        {
            // Cleared so the returned message reflects only this run. It stays null when the run
            // succeeds or returns early.
            _errorMessage = null;
            Execute();
            return _errorMessage;
        }

        /// <summary>
        /// scan current AD and make changes in DB
        /// scan group and check objects type in group.
        /// if object is an user -> save to temp list
        /// else call recursively this method to check users in group
        /// after the scan finish - correlate data from AD with current users in db
        /// </summary>
        protected override void Execute()
        {
            try
            {
                string currentDomainName = "";
                //the domain named by the ADDomain setting (host[:port] of a directory server), else the domain that the host is connected to
                currentDomainName = ConfigWrapper.Instance.Read("ADDomain");
                if (currentDomainName == "")
                    currentDomainName = System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain().Name.Replace(".com", string.Empty);

                //if the server works alone - return do not connect to AD at all
                if (string.Equals(Environment.MachineName, currentDomainName, StringComparison.OrdinalIgnoreCase))
                {
                    // A host whose machine name equals its domain name is treated as standalone.
                    // Nothing is synchronized and no error is reported.
                    return;
                }

                //get all domains - current domain is added automatically
                var domains = UserManager.GetAllDomains();
                //add the current domain only if it is not exsist yet
                //the condition is DomainName does not exist - otherwise return 0
                if (domains.Count(dom => dom.DomainName.ToLower() == currentDomainName.ToLower()) == 0)
                {
                    //the new domain is the default
                    Domain UpdatedDomain = UserManager.AddDomain(currentDomainName, true);
                    //if the domain added successfully
                    if (UpdatedDomain != null)
                        domains.Add(UpdatedDomain);
                }

                // The instance is a singleton reused across runs, so results from the previous run
                // are cleared first.
                _list.Clear();

                //Get AD objects 
                var members = GetAllActiveDirectoryObjects(currentDomainName);
                // If the root group is missing, the alarm has already been raised and the run
                // stops before Correlation, so no users are added, changed or deleted.
                if (members == null) return;

                // Visited groups from the previous run are cleared, otherwise no group would be
                // scanned again.
                _groups.Clear();
                //Scan current active drectory
                ScanActiveDirectory(members, _rootGroup);

                Correlation(currentDomainName);
            }
            //notify on AD alarm
            catch ( System.Runtime.InteropServices.COMException ea )
            {
                // A directory connection failure reports a connect alarm, which is distinct from a
                // general sync failure.
                NotifyManager.Instance.RaiseADAlarm(TranslationManager.GetAlarm("Alarm_ADCannotConnectToAD"));
                _errorMessage = TranslationManager.GetAlarm("Alarm_ADCannotConnectToAD");
            }
            catch (Exception e)
            {
                // Any other failure reports a general sync alarm. The same text is returned to the
                // ADSyncNow caller.
                NotifyManager.Instance.RaiseADAlarm(TranslationManager.GetAlarm("Alarm_ADSyncFailed"));
                _errorMessage = TranslationManager.GetAlarm("Alarm_ADSyncFailed");
            }
        }

        //get AD objects members
        private ResultPropertyValueCollection GetAllActiveDirectoryObjects(string domainName)
        {
            //variable for DirectoryEntry
            _path = "LDAP://" + domainName;
            // _path is set here and reused by ScanActiveDirectory to bind each member, so this
            // call must run before the scan.
            using (DirectoryEntry objConnection = new DirectoryEntry())
            {
                //set path and connect
                objConnection.Path = _path;
                using (DirectorySearcher objSearcher = new DirectorySearcher(objConnection))
                {
                    //get root group from config file
                    string rootGroup = ConfigWrapper.Instance.Read("ADGroup"); 
                    //place the filter on AD - search filter
                    objSearcher.Filter = "(&(objectClass=group)(name=" + rootGroup +"))";
                    //add add the properties you want to load (members,names, etc)
                    objSearcher.PropertiesToLoad.Add("member");           	//Groups & users
                    objSearcher.PropertiesToLoad.Add("name");         	//Groups & users

                    //Get the only one result - the AdminGroup
                    SearchResult adsGroup = objSearcher.FindOne();

                    //notify if the group has not found
                    if (adsGroup == null)
                    {
                        NotifyManager.Instance.RaiseADAlarm(String.Format(TranslationManager.GetAlarm("Alarm_ADGroupNotFound"), rootGroup));
                        _errorMessage = string.Format(TranslationManager.GetAlarm("Alarm_ADGroupNotFound"), rootGroup);
                        return null;
                    }

                    //Get all the members in the specified result
                    ResultPropertyValueCollection members = adsGroup.Properties["member"];
                    // The name taken from the found group becomes the first entry in the
                    // visited-groups list.
                    _rootGroup = adsGroup.Properties["name"][0].ToString();

                    return members;
                }
            }
        }

        //use this method recursively to scan AD and groups
        private void ScanActiveDirectory(ResultPropertyValueCollection members, string groupName)
        {
            //if the group has already scanned do not scan it again
            if (_groups.Contains(groupName))
            {
                return;
            }

            // The group is marked as visited before its members are scanned, so a nested group
            // that leads back to an ancestor stops at the check above instead of recursing
            // forever.
            _groups.Add(groupName);

            //scan all the members
            for (int i = 0; i < members.Count; i++)
            {
                //prepare the member - object name
                using (DirectoryEntry dirEntry = new DirectoryEntry(_path + "/" + members[i]))
                {
                    using (DirectorySearcher searchManager = new DirectorySearcher(dirEntry))
                    {
                        //filter only users in member
                        searchManager.Filter = "(&(objectClass=user))";

                        //add the properties you want to load
                        searchManager.PropertiesToLoad.Add("name");
                        searchManager.PropertiesToLoad.Add("sn");
                        searchManager.PropertiesToLoad.Add("givenName");//usr firstname
                        searchManager.PropertiesToLoad.Add("CN");               //User name
                        searchManager.PropertiesToLoad.Add("samaccountname");   //User login
                        searchManager.PropertiesToLoad.Add("telephonenumber");  //User phone
                        searchManager.PropertiesToLoad.Add("mail");             //User email
                        searchManager.PropertiesToLoad.Add("useraccountcontrol");//User active status
                        // The member list is loaded so that, if this entry turns out to be a
                        // group, its members can be scanned recursively.
                        searchManager.PropertiesToLoad.Add("member");

                         //sets the first found user
                        SearchResult objResult = searchManager.FindOne();

                        //if the object is a user - add it to the local list
                        if (objResult != null)
                        {
                            AddUserToList(objResult.Properties);
                            // The entry is a user, so the group search below is skipped.
                            continue;
                        }
                        
                        //if the object is a group - call the method recursively
                        //the filter is over written
                        searchManager.Filter = "(&(objectClass=group))";
                        
                        //sets the first found group
                        objResult = searchManager.FindOne();
                        
                        //call this method recursively
                        if (objResult != null)
                        {
                            // Nested group: its members are scanned with the same visited list, so
                            // each group is processed at most once per run.
                            ScanActiveDirectory(objResult.Properties["member"], objResult.Properties["name"][0].ToString());
                        }
                    }
                }
            }
        }

        //covert AD objet and put it in local _list
        private void AddUserToList(ResultPropertyCollection props)
        {
            // Duplicates are detected by login only.
            UserComparer comparer = new UserComparer();

            User user = new User();
            user.IsActiveDirectoryUser = true;


            // Every user entry is expected to carry useraccountcontrol and samaccountname. Mail
            // and phone fall back to an empty string when absent.
            int userAccountStatus = Convert.ToInt32(props["useraccountcontrol"][0]);
            // Bit 2 of useraccountcontrol is the account-disabled flag. For example, 514 (512 | 2)
            // gives an inactive user and 512 gives an active one.
            user.Active = !((userAccountStatus & 2) == 2);
            // Contains first: Mono's collection gives null, not an empty list, for a property the entry lacks.
            user.Email = !props.Contains("mail") || props["mail"].Count <= 0 ? "" : props["mail"][0].ToString();
            user.Phone = !props.Contains("telephonenumber") || props["telephonenumber"].Count <= 0 ? "" : props["telephonenumber"][0].ToString();
            user.Login = props["samaccountname"][0].ToString();
            user.FirstName = props.Contains("givenName") ? props["givenName"][0].ToString(): "";
            user.LastName = props.Contains("sn") ? props["sn"][0].ToString()  : "";

            // When the account has neither a given name nor a surname, the full name is stored as
            // FirstName and LastName stays empty.
            if (!props.Contains("givenName") && !props.Contains("sn"))
                    user.FirstName = props["name"][0].ToString();
  
            // A user reached through several nested groups is listed only once. The match is by
            // login alone, so the first occurrence is the one kept.
            if (!_list.Contains(user, comparer))
            {
                _list.Add(user);
            }
        }

        //compare data from AD with current db
        //changes db according to need
        private void Correlation( string domainName )
        {

            //get all users
            List<User> DBUserList = UserManager.GetAllUsers();

            //this is a wrapper class to compare 2 lists of users
            UserComparer comparer = new UserComparer();

            //The users that exist only in AD and not in local db - add them
            IEnumerable<User> users_to_add =
                _list.Except(
                //choose only all the users that exist for the domain
                DBUserList.Where(u => u.Domain != null && u.Domain.DomainName.ToLower() == domainName.ToLower())
                , comparer); //Except
        
            //The users that exist only in the db and not in AD - to delete from local db
            IEnumerable<User> users_to_delete =
                //from all users in local db leave the users that are for the specific domain
                DBUserList.Except( _list, comparer).Where(u => (u.Domain!=null && u.Domain.DomainName.ToLower() == domainName.ToLower()));


            // users_to_add and users_to_delete are lazy queries. They are evaluated by the loops
            // below against the DB list read earlier and the finished _list. Both are limited to
            // this domain, so users of other domains are never added or removed here.
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities we = wrapper.Context;
                //choose the domain only for the specific domain name
                Domain domain = we.Domains.FirstOrDefault(d => d.DomainName == domainName);

                //Add new users
                foreach (User user in users_to_add)
                {
                    //get the default group User (Read only access)
                    PermGroup group = we.PermGroup.FirstOrDefault(g => g.Name == "ReadOnly");
                    // New accounts always get the ReadOnly permission group and this domain.
                    user.PermGroup = group;
                    user.Domain = domain;
                    try
                    {
                        //add user through the manager
                        UserManager.AddUser(user, "" , saveChanges: true);
                    }
                    catch 
                    {
                        // A failure on one user raises an alarm and the loop continues with the
                        // remaining users.
                        we.AcceptAllChanges();
                        NotifyManager.Instance.RaiseADAlarm( string.Format(TranslationManager.GetAlarm("Alarm_ADAddUserFailure"), user.Login));
                    }
                }

                //Update existing users
                //get all db 
                //user only for the specific domain
                //include the Domain object
                foreach (User DBUser in we.Users.Include("Domain").Where(u => u.Domain != null &&  u.Domain.DomainName == domainName).ToList())
                {
                    //compare the user login
                    User ADUser = _list.FirstOrDefault(u => u.Login == DBUser.Login);

                    //if the user is not in AD
                    //skip the update
                    if (ADUser != null)
                    {
                        //if the data for the specific user  has changed update it in db
                        //if there is no enough data in AD replace it with ""
                        if (DBUser.LastName == ADUser.LastName
                         && DBUser.FirstName == ADUser.FirstName
                         && DBUser.Phone == ADUser.Phone
                         && DBUser.Email == ADUser.Email
                         && DBUser.Active == ADUser.Active )
                            continue;

                        // AD values overwrite the DB values, including empty strings where AD has
                        // no data.
                        DBUser.LastName = ADUser.LastName;
                        DBUser.FirstName = ADUser.FirstName;
                        DBUser.Phone = ADUser.Phone;
                        DBUser.Email = ADUser.Email;
                        DBUser.Active = ADUser.Active;
                        try
                        {
                            //call a direct method to update user info instead of usning the manager class
                            we.ApplyCurrentValues("Users", DBUser);
                            // The change is recorded on the same context before SaveChanges, so it
                            // is saved together with the update.
                            ChangeMonitor.Instance.SetChange(we, DBUser, ChangeStatus.Update);
                            we.SaveChanges();
                        }
                        catch 
                        {
                            we.AcceptAllChanges();
                            NotifyManager.Instance.RaiseADAlarm(string.Format(TranslationManager.GetAlarm("Alarm_ADUpdateUserFailure"), DBUser.Login));
                        }
                    }
                }
                
                //Delete obsolete users
                foreach (User user in users_to_delete)
                {
                    //use the manager to delete user but without security check (force delete)
                    try
                    {
                        // Force deletes without the usual security check.
                        UserManager.DeleteUser(user.UserID, force: true);
                    }
                    catch 
                    {
                        we.AcceptAllChanges();
                        NotifyManager.Instance.RaiseADAlarm(string.Format(TranslationManager.GetAlarm("Alarm_ADRemoveUserFailure"), user.Login));
                    }
                }
            }
        }
    }

    //compare user in AD to user in db
    //user has to contain same login to be equal
    public class UserComparer : System.Collections.Generic.IEqualityComparer<User>
    {
        #region IEqualityComparer<User> Members

        /// <summary>
        /// Two users are equal when their logins match exactly. The comparison is ordinal and
        /// case-sensitive, and other fields are ignored.
        /// </summary>
        public bool Equals(User u1, User u2)
        {
            if (u1.Login.Equals(u2.Login))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public int GetHashCode(User obj)
        {
            return obj.ToString().GetHashCode();
        }

        #endregion
    }
}
