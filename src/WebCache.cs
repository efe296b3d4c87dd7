/*
 * Stores, reads and removes values in the current request's HTTP session, so each call needs a
 * live HttpContext with session state.
 */
using System.Collections.Generic;
using System.Web;

namespace Web
{
    public static class WebCache
    {
        /// <summary>
        /// Prepended to every key, so Set("user", x) writes the session entry "%cache%_user".
        /// </summary>
        private const string PREKEY = "%cache%_";

        public static void Set(string key, object value)
        {
            HttpContext.Current.Session[PREKEY + key] = value;
        }

        /// <summary>
        /// Yields null when nothing is stored under the prefixed key.
        /// </summary>
        public static object Get(string key)
        {
            return HttpContext.Current.Session[PREKEY + key];
        }

        public static void Remove(string key)
        {
            HttpContext.Current.Session.Remove(PREKEY + key);
        }
    }
}
