/*
 * Answers client polling posts, chosen by the token form field. With token i_am_online and a valid
 * UserState, it refreshes the caller's last activity in ReLoginManager. It then replies with an
 * HTML fragment listing the online count, the online user IDs and the caller's ID. With
 * get_interval_time it returns the configured client check interval, whatever the login state.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Text;
using BELDARIO.Exam.BLL;

using Web;
using System.Configuration;

namespace WebApplication1
{
    /// <summary>
    /// Summary description for LoginHandler
    /// </summary>
    public class LoginHandler : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {
        /// <summary>
        /// Zero doubles as "no user": it stays 0 when the session has no userId, and the status
        /// update below is then skipped.
        /// </summary>
        int CurrentUserID = default(int);
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            var postToken = HttpContext.Current.Request.Form["token"];

            bool isValid = UserState.IsValid;
            if (isValid)
            {
                // Session is read-only here, because the handler implements IReadOnlySessionState.
                if (HttpContext.Current.Session != null && !string.IsNullOrEmpty(Convert.ToString(HttpContext.Current.Session["userId"])))
                {
                    CurrentUserID = Convert.ToInt32(HttpContext.Current.Session["userId"]);
                }
                if (postToken == "i_am_online" && isValid)
                {
                    if (CurrentUserID != default(int))
                        BELDARIO.Exam.BLL.OtherComponents.ReLoginManager.UpdateStatu(new BELDARIO.Exam.BLL.OtherComponents.OnlineUser
                        {
                            UserID = CurrentUserID,
                            UserType = BELDARIO.Exam.BLL.OtherComponents.UserType.User,
                            LastActivityTime = DateTime.Now
                        });
                    // The reply is built in the res field. IsReusable is false, so each request
                    // gets a new handler and the field starts empty.
                    res = "当前在线人数：" + BELDARIO.Exam.BLL.OtherComponents.ReLoginManager.OnlineCount + "<br />";
                    var stringBuilder = new StringBuilder();
                    foreach (var onlineUser in BELDARIO.Exam.BLL.OtherComponents.ReLoginManager.OnlineUsers)
                    {
                        stringBuilder.Append(onlineUser.UserID + "<br />");

                    }
                    res += stringBuilder.ToString();
                    res += "当前账户ID：" + CurrentUserID + "<br />";
                    context.Response.Write(res);
                }
            }
            if (postToken == "get_interval_time")
            {
                //获取页面检查登录状态的间隔时间
                var time = System.Configuration.ConfigurationManager.AppSettings["CheckOnlineInervalTimeOnClient"];
                context.Response.Write(time);
            }
        }

        #pragma warning disable
        string res = "";

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
