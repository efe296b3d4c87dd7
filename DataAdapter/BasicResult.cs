/*
 * Result envelope with an ok flag, an optional message and a resCode string. The generic subclass
 * adds a typed data payload.
 */
namespace DataAdapter
{
    /// <summary>操作结果：{ok, msg}</summary>
    public class BasicResult
    {
        public bool ok { get; set; }
        public string msg { get; set; }
        public string resCode { get; set; }

        /// <summary>
        /// Each static property builds a new instance on every access, so a caller may change the
        /// returned object without affecting any other caller.
        /// </summary>
        public static BasicResult OK { get { return new BasicResult { ok = true }; } }
        public static BasicResult LoginTimeout { get { return new BasicResult { ok = false, msg = "登录超时", resCode = "LoginTimeout" }; } }
        public static BasicResult AccessDeny { get { return new BasicResult { ok = false, msg = "无操作权限", resCode = "AccessDeny" }; } }
    }

    public class BasicResult<T> : BasicResult
    {
        public T data { get; set; }
    }
}
