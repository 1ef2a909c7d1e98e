/*
 * Reads and writes the current request's session through HttpContext.Current, so each member needs
 * a running request that has session state. GetLoggedinUser reads through GetSessionObject.
 */
using System.Web;

namespace FT
{
    /// <summary>Typed access to the ASP.NET session; the signed-on user is kept under "NetNetUser".</summary>
    public static class SessionManager
    {
        public static User GetLoggedinUser
        {
            // The as cast gives null both when nothing is stored under the key and when the stored
            // value is not a User.
            get { return GetSessionObject("NetNetUser") as User; }
        }

        public static void AddSession(string key, object value)
        {
            HttpContext.Current.Session[key] = value;
        }

        public static object GetSessionObject(string key)
        {
            return HttpContext.Current.Session[key];
        }

        public static void RemoveSession(string key)
        {
            HttpContext.Current.Session.Remove(key);
        }
    }
}
