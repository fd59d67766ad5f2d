/*
 * Exposes HTTPS REST endpoints for users, permission groups and group permissions, each delegating
 * to static UserManager calls and returning its result as a 200 response. Every action wraps its
 * work in the same try/catch: any exception is passed to LogDebug.Write together with the
 * configured debug-log flag and then returned as a 500 response built from that exception. Four
 * group-changing actions also call Authentication.CheckUserAuthentication(false) before touching
 * UserManager, so a throw there ends the request in the same catch. Update reads the stored group
 * before saving so that a group change can move the user between groups.
 */
using Newtonsoft.Json.Linq;
using ServerLogic;
using ServerLogic.Models;
using ServerLogic.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using CommonServersLib;

namespace ObnoLix.Controllers
{
    
    /// <summary>
    /// Holds no fields, so every action depends only on its bound parameters and the static
    /// UserManager, Authentication and ConfigurationManager members.
    /// </summary>
    public class UsersController : ApiController
    {
        [Route("api/users")]
        [HttpGet()]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(IEnumerable<User>))]
        public IHttpActionResult Get()
        {
            try
            {
                // The collection is returned as-is, so whatever UserManager yields, including an
                // empty set, is serialized in the 200 body.
                return Ok(UserManager.GetAllUsers());
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/users/{username}")]
        [HttpGet()]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(User))]
        public IHttpActionResult GetByUsername(string username)
        {
            try
            {
                // The username comes from the route segment; the result is returned without a null
                // check, so a lookup that yields null still answers 200.
                var user = UserManager.GetUser(username);

                return Ok(user);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/currentUser")]
        [HttpGet()]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(User))]
        public IHttpActionResult GetCurrent()
        {
            try
            {
                // No username is passed, so the user is resolved by UserManager itself.
                var user = UserManager.GetCurrentUser();

                return Ok(user);
            } catch(Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [HttpPost()]
        [Route("api/users")]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(User))]
        public IHttpActionResult Add(JObject userData)
        {
            try
            {
                // Treating the JObject as dynamic lets missing properties read as null instead of
                // throwing, so a body without "filter" or "user" still reaches the conversions
                // below.
                dynamic data = userData;
                JObject json = data.filter;
                JObject jsonUser = data.user;
                string password = data.password;

                // A missing filter or user is passed to AddUser as null rather than rejected here;
                // for example a body of only {"user":{...},"password":"x"} gives a null filter.
                var filter = json != null ? json.ToObject<TrapClientFilter>() : null;
                var user = jsonUser != null ? jsonUser.ToObject<User>() : null;

                // The plain-text password is handed over separately from the User object, and the
                // literal false is forwarded unchanged.
                var returnUser = UserManager.AddUser(user, password, filter, false);

                return Ok(returnUser);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        

        [Route("api/users")]
        [HttpPut()]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(User))]
        public IHttpActionResult Update(JObject userData)
        {
            try
            {
                // Same body shape as Add, minus the password, so password changes go through
                // ChangePassword or ResetPassword instead.
                dynamic data = userData;
                JObject json = data.filter;
                JObject jsonUser = data.user;

                var filter = json != null ? json.ToObject<TrapClientFilter>() : null;
                var user = jsonUser != null ? jsonUser.ToObject<User>() : null;

                // The stored group is read before UpdateUser runs, so the comparison is against
                // the persisted state; a body without "user" makes user null and this line throws
                // into the catch, producing a 500.
                int currentGroupId = UserManager.GetUserById(user.UserID).PermGroup.GrpID;
                // A null PermGroup leaves membership untouched. Example: stored group 2, incoming
                // GrpID 5, so the user is removed from 2 and added to 5; incoming 2 skips both
                // calls.
                if (user.PermGroup != null && user.PermGroup.GrpID != currentGroupId)
                {
                    // Remove user from old group and add to new
                    UserManager.RemoveUserFromGroup(user.UserID, currentGroupId);
                    UserManager.AddUserToGroup(user.UserID, user.PermGroup.GrpID);
                }

                // Runs after any group move, so the returned user reflects the new membership.
                var returnUser = UserManager.UpdateUser(user, filter);

                return Ok(returnUser);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/users/{username}/changePassword")]
        [HttpPut()]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(bool))]
        public IHttpActionResult ChangePassword(string username, string oldPassword, string newPassword)
        {
            try
            {
                // oldPassword and newPassword are simple types not in the route template, so Web
                // API binds them from the query string; the boolean result is returned as the body
                // rather than mapped to an error status.
                bool passwordWasChanged = UserManager.ChangePassword(username, oldPassword, newPassword);
                
                return Ok(passwordWasChanged);
            } catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/users/{username}/resetPassword")]
        [HttpPut()]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult ResetPassword(string username, string password)
        {
            try
            {
                // The new password is bound from the query string; no old password is asked for,
                // unlike ChangePassword.
                UserManager.ResetPassword(username, password);

                return Ok();
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/users/{id}")]
        [HttpDelete()]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult Delete(int id)
        {
            try
            {
                // Deletes by numeric id, while the read routes use username; the literal false is
                // forwarded unchanged.
                UserManager.DeleteUser(id, false);

                return Ok();
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        // PERMISSIONS

        // Group

        [HttpPut()]
        [Route("api/groups")]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(PermGroup))]
        public IHttpActionResult SavePermissionGroup(PermGroup permGroup)
        {
            try
            {
                // Runs before the add-or-update branch, so a throw here stops both paths and ends
                // in the catch.
                Authentication.CheckUserAuthentication(false);

                // GrpID 0 is the marker for a new group: GrpID 0 goes to AddPermissionGroup, while
                // any other value such as 7 goes to UpdatePermissionGroup. Both return the
                // manager's group object.
                if (permGroup.GrpID == 0)
                {
                    return Ok(UserManager.AddPermissionGroup(permGroup));
                }
                else
                {
                    return Ok(UserManager.UpdatePermissionGroup(permGroup));
                }
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [HttpDelete()]
        [Route("api/groups/{groupId}")]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult DeletePermissionGroup(int groupId)
        {
            try
            {
                // Checked before the delete so nothing is removed when the call throws.
                Authentication.CheckUserAuthentication(false);

                UserManager.DeletePermissionGroup(groupId);
                return Ok();
            } catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/groups")]
        [HttpGet()]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(IEnumerable<PermGroup>))]
        public IHttpActionResult GetGroups()
        {
            try
            {
                // Only guarded by the attributes; no Authentication check is made here.
                return Ok(UserManager.GetAllGroups());
            } catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/groups/{groupId}")]
        [HttpGet()]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(PermGroup))]
        public IHttpActionResult GetGroup(int groupId)
        {
            try
            {
                // The result is returned without a null check, so a missing group still answers
                // 200.
                return Ok(UserManager.GetGroup(groupId));
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/groups/{groupId}/addUser")]
        [HttpPut()]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult AddUserToGroup(int userId, int groupId)
        {
            try
            {
                // groupId comes from the route while userId is not in the template and is bound
                // from the query string, e.g. PUT api/groups/4/addUser?userId=9.
                UserManager.AddUserToGroup(userId, groupId);
                return Ok();
            } catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/groups/{groupId}/removeUser")]
        [HttpPut()]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult RemoveUserFromGroup(int userId, int groupId)
        {
            try
            {
                // Mirrors AddUserToGroup: route groupId plus query-string userId.
                UserManager.RemoveUserFromGroup(userId, groupId);
                return Ok();
            } catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);

            }
        }

        // Permissions

        [Route("api/groupPermissions/{groupId}")]
        [HttpGet()]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(IEnumerable<PermGroup>))]
        public IHttpActionResult GetGroupPermissions(int groupId)
        {
            try
            {
                // Read-only, with no Authentication check beyond the attributes.
                return Ok(UserManager.GetGroupPermissions(groupId));
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            } 
        }

        [HttpPut()]
        [Route("api/groupPermissions/{groupId}")]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult AssignPermissionsToGroup(int groupId, List<Permission> permissions)
        {
            try
            {
                // The permission list is a complex type and is bound from the request body.
                Authentication.CheckUserAuthentication(false);

                // Passes the whole list in one call; an empty or missing body reaches UserManager
                // as received.
                UserManager.AssignPermissionsToGroup(groupId, permissions);
                return Ok();
            } catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [HttpPut()]
        [Route("api/groupPermissions/{groupId}/remove")]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult RemovePermissionsFromGroup(int groupId, List<Permission> permissions)
        {
            try
            {
                // Same authentication gate as AssignPermissionsToGroup.
                Authentication.CheckUserAuthentication(false);

                // Uses PUT on a separate "/remove" route, since the base groupPermissions route is
                // already taken by the assign action.
                UserManager.RemovePermissionsFromGroup(groupId, permissions);
                return Ok();
            } catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }
    }
}
