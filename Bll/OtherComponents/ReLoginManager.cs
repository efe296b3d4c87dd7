/*
 * Tracks signed-in users in memory, one entry per user id, so a new login replaces the previous
 * one. Clients report in through UpdateStatu, Monitor calls RemoveTimeout to drop entries older
 * than ReceiveTimeout, and Logout removes an entry directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace BELDARIO.Exam.BLL.OtherComponents
{
    public enum UserType
    {
        User,
    }

    /// <summary>在线用户</summary>
    public class OnlineUser
    {
        public int UserID { get; set; }
        public UserType UserType { get; set; }
        public string IP { get; set; }
        public string BrowserID { get; set; }
        public DateTime LastActivityTime { get; set; }
    }

    /// <summary>
    /// 登录控制：一个账户只在一处登录。客户端每隔 CheckOnlineIntervalTime 报到一次，超过 ReceiveTimeout 未报到视为离线
    /// </summary>
    public static class ReLoginManager
    {
        /// <summary>
        /// Shared across threads and keyed by user id.
        /// </summary>
        private static readonly ConcurrentDictionary<int, OnlineUser> online = new ConcurrentDictionary<int, OnlineUser>();

        public static TimeSpan CheckOnlineIntervalTime { get; set; }
        public static TimeSpan ReceiveTimeout { get; set; }

        public static IEnumerable<OnlineUser> OnlineUsers
        {
            // Returns a sorted snapshot copy instead of the live values.
            get { return online.Values.OrderBy(x => x.UserID).ToList(); }
        }

        public static int OnlineCount
        {
            get { return online.Count; }
        }

        /// <summary>登录或报到：记下（或刷新）用户的在线状态；报到时未给出的IP、浏览器沿用登录时的</summary>
        public static void UpdateStatu(OnlineUser user)
        {
            // A report without a time is stamped with the current time.
            if (user.LastActivityTime == default(DateTime)) user.LastActivityTime = DateTime.Now;
            online.AddOrUpdate(user.UserID, user, (id, old) =>
            {
                // The incoming object replaces the stored one; only a null IP or browser id is
                // carried over from it.
                user.IP = user.IP ?? old.IP;
                user.BrowserID = user.BrowserID ?? old.BrowserID;
                return user;
            });
        }

        public static void Logout(int userId)
        {
            OnlineUser removed;
            online.TryRemove(userId, out removed);
        }

        /// <summary>去掉超时未报到的在线用户</summary>
        public static void RemoveTimeout()
        {
            var deadline = DateTime.Now - ReceiveTimeout;
            // ToList takes a snapshot before removing. Example: with a 2-minute timeout, a run at
            // 10:05 removes users last active before 10:03.
            foreach (var u in online.Values.Where(x => x.LastActivityTime < deadline).ToList())
                Logout(u.UserID);
        }
    }
}
