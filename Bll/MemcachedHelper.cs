/*
 * Holds the memcached server list set by Init, with entries trimmed and blank ones dropped.
 */
using System.Linq;

namespace BELDARIO.Exam.BLL
{
    public static class MemcachedHelper
    {
        /// <summary>memcached 服务器（host:port）</summary>
        public static string[] Servers { get; private set; }

        public static void Init(string[] servers)
        {
            Servers = servers.Select(s => s.Trim()).Where(s => s != "").ToArray();
        }
    }
}
