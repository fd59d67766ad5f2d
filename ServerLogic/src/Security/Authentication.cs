using System.Linq;
using System.Web;
using System.Web.SessionState;
using ServerLogic.Models;

namespace ServerLogic
{
    /// <summary>
    /// Sign-in state of the web client. The signed-in user's id is kept in ASP.NET session state,
    /// so it lasts as long as the session and is lost with it.
    /// </summary>
    public class Authentication
    {
        private const string SESSION_USER_ID = "UserID";

        /// <summary>
        /// Session of the current request, or null outside a web request (timers, scanner
        /// threads) and for handlers that run without session state.
        /// </summary>
        private static HttpSessionState Session
        {
            get { return HttpContext.Current != null ? HttpContext.Current.Session : null; }
        }

        /// <summary>
        /// Id of the signed-in user, or null when nobody is signed in.
        /// </summary>
        internal static int? CurrentUserId
        {
            get
            {
                HttpSessionState session = Session;
                return session != null ? session[SESSION_USER_ID] as int? : null;
            }
        }

        /// <summary>
        /// Marks the user as signed in for the rest of the session.
        /// </summary>
        internal static void SignIn(int userId)
        {
            HttpSessionState session = Session;
            if (session == null)
                throw new System.InvalidOperationException("No session state");
            session[SESSION_USER_ID] = userId;
        }

        /// <summary>
        /// True when a user is signed in. With checkUserInDb the user is also read again from the
        /// database, and a user that was deleted or made inactive meanwhile is signed out; false
        /// checks the session only.
        /// </summary>
        public static bool CheckUserAuthentication(bool checkUserInDb = true)
        {
            int? userId = CurrentUserId;
            if (userId == null)
                return false;
            if (!checkUserInDb)
                return true;

            int id = userId.Value;
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                User user = wrapper.Context.Users.FirstOrDefault(u => u.UserID == id);
                if (user != null && user.Active != false)
                    return true;
            }
            LogOut();
            return false;
        }

        /// <summary>
        /// Ends the session: the sign-in and everything else kept in it are dropped.
        /// </summary>
        public static void LogOut()
        {
            HttpSessionState session = Session;
            if (session == null)
                return;
            session.Clear();
            session.Abandon();
        }
    }
}
