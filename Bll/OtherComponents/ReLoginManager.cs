using System;
using System.Collections.Concurrent;
using System.Linq;

namespace BELDARIO.Exam.BLL.OtherComponents
{
    /// <summary>在线用户（一个账户只在一处登录）</summary>
    public class OnlineUser
    {
        public int UserID { get; set; }
        public string IP { get; set; }
        public string BrowserID { get; set; }
        public DateTime LastTime { get; set; }
    }

    /// <summary>
    /// 登录控制：记录在线用户，客户端每隔 CheckOnlineIntervalTime 报到一次，超过 ReceiveTimeout 未报到视为离线
    /// </summary>
    public static class ReLoginManager
    {
        private static readonly ConcurrentDictionary<int, OnlineUser> online = new ConcurrentDictionary<int, OnlineUser>();

        public static TimeSpan CheckOnlineIntervalTime { get; set; }
        public static TimeSpan ReceiveTimeout { get; set; }

        public static void Logout(int userId)
        {
            OnlineUser removed;
            online.TryRemove(userId, out removed);
        }

        /// <summary>去掉超时未报到的在线用户</summary>
        public static void RemoveTimeout()
        {
            var deadline = DateTime.Now - ReceiveTimeout;
            foreach (var u in online.Values.Where(x => x.LastTime < deadline).ToList())
                Logout(u.UserID);
        }
    }
}
