/*
 * Tests login, session and password web methods through SiteHost, and holds the Admin, Call and
 * Handler helpers the other test classes import statically. Each Run takes a session array and a
 * list of calls and returns one response per call, in order. Later calls in the same Run see the
 * session that earlier ones changed, so a Logout is followed by a logged-out GetUserState. The
 * assembly attribute turns off parallel tests, as all of them share one site and database and some
 * read back the newest row.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class LoginTests
    {
        /// <summary>The session a successful login of the built-in admin writes.</summary>
        public static readonly object[] Admin = { "userName", "系统管理员", "userId", 1, "userNo.", "", "userType", "教师管理员" };

        /// <summary>A web method call with its arguments as the browser sends them (JSON), or a handler call.</summary>
        public static string[] Call(string method, object args = null)
        {
            // With no arguments only the method name is sent. Otherwise JavaScriptSerializer
            // writes the arguments as JSON in the second entry.
            return args == null ? new[] { method } : new[] { method, new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(args) };
        }

        public static string[] Handler(string handler, string body, string contentType = null)
        {
            // The handler: prefix marks a handler request. body and contentType may be null.
            return new[] { "handler:" + handler, body, contentType };
        }

        [Fact]
        public void TeacherLoginChecksTheUserThenTheLicence()
        {
            // locked has Active_Flag 1, and elsewhere is tied by LimitIP to another address. Both
            // have the md5 of 1 as password.
            SiteHost.Scalar("INSERT INTO \"UserInfo\" (\"UserName\", \"Password\", \"Active_Flag\") VALUES ('locked', md5('1'), 1); "
                + "INSERT INTO \"UserInfo\" (\"UserName\", \"Password\", \"Active_Flag\", \"LimitIP\") VALUES ('elsewhere', md5('1'), 0, '10.1.1.1')");
            var r = SiteHost.Instance.Run(new object[0], Call("TeacherLogin", new { name = "admin", password = "123456", mode = "" }), Call("TeacherLogin", new { name = "admin", password = "wrong", mode = "" }),
                Call("TeacherLogin", new { name = "nobody", password = "x", mode = "" }), Call("TeacherLogin", new { name = "locked", password = "1", mode = "" }), Call("TeacherLogin", new { name = "elsewhere", password = "1", mode = "" }), Call("GetUserState"));

            // The right admin password is still refused for the missing licence, while the other
            // replies name the user fault. No call logs in, so GetUserState stays false.
            Assert.Contains("\"msg\":\"产品未授权，加密狗未连接或无效，请与系统管理员联系\"", r[0]);
            Assert.Contains("\"msg\":\"密码错误\"", r[1]);
            Assert.Contains("\"msg\":\"不存在的用户名\"", r[2]);
            Assert.Contains("\"msg\":\"帐户被锁定\"", r[3]);
            Assert.Contains("\"msg\":\"禁止在此IP上登录\"", r[4]);
            Assert.Equal("false", r[5]);
        }

        [Fact]
        public void LoggedInUserGetsInfoUntilLogout()
        {
            var r = SiteHost.Instance.Run(Admin, Call("GetUserState"), Call("GetInfo"), Call("GetDefaultUserNameAndPsw"), Call("Logout"), Call("GetUserState"));

            Assert.Equal("true", r[0]);
            Assert.Contains("\"realname\":\"系统管理员\"", r[1]);
            Assert.Contains("\"access\":\"1", r[1]);
            // GetInfo shows the admin's name and access, and the deny flag true.
            Assert.Contains("\"deny\":true", r[1]);
            Assert.Contains("\"userpsw\":\"123456\"", r[2]);
            Assert.Contains("\"ok\":true", r[3]);
            Assert.Equal("false", r[4]);
        }

        [Fact]
        public void PasswordIsCheckedChangedAndReset()
        {
            // A change needs the old password. After the change to abc, ResetPassWord with orgId 1
            // answers 123456, which CheckPassWord then accepts.
            var r = SiteHost.Instance.Run(Admin, Call("ChangePassword", new { passA = "wrong", passB = "abc" }), Call("ChangePassword", new { passA = "123456", passB = "abc" }),
                Call("CheckPassWord", new { password = "abc" }), Call("ResetPassWord", new { orgId = 1 }), Call("CheckPassWord", new { password = "123456" }));

            Assert.Contains("\"ok\":false,\"msg\":\"原密码错误\"", r[0]);
            Assert.Contains("\"ok\":true", r[1]);
            Assert.Contains("\"data\":true", r[2]);
            Assert.Contains("\"data\":\"123456\"", r[3]);
            Assert.Contains("\"data\":true", r[4]);
            // Without a session, the method answers with LoginTimeout.
            Assert.Contains("LoginTimeout", SiteHost.Instance.Run(new object[0], Call("ChangePassword", new { passA = "a", passB = "b" }))[0]);
        }

        [Fact]
        public void HeartbeatPutsUserOnlineAndStatusPageKicksHimOut()
        {
            // The online heartbeat counts one user with account id 1, and the interval handler
            // answers 30000.
            var r = SiteHost.Instance.Run(Admin, Handler("WebApplication1.LoginHandler", "token=i_am_online"), Handler("WebApplication1.LoginHandler", "token=get_interval_time"));
            Assert.Contains("当前在线人数：1", r[0]);
            Assert.Contains("当前账户ID：1", r[0]);
            Assert.Equal("30000", r[1]);

            // The status page lists user 1 until it is called with kick=1.
            Assert.Contains("<td class=\"user\">1</td>", SiteHost.Instance.Get("status.aspx"));
            SiteHost.Instance.Get("status.aspx", "kick=1");
            Assert.DoesNotContain("<td class=\"user\">1</td>", SiteHost.Instance.Get("status.aspx"));
        }

        [Fact]
        public void StudentLogsInWithTestCardOrIdCard()
        {
            // One student in exam 7 with a test card number, a password and an ID card number.
            SiteHost.Scalar("INSERT INTO \"ExamStudent\" (\"ExamID\", \"UserID\", \"RealName\", \"StudentNum\", \"TestCardNum\", \"Password\", \"SchoolName\") "
                + "VALUES (7, 50, '张三', '110101200001011234', 'T001', 'pw', '一中')");
            var r = SiteHost.Instance.Run(new object[0], Call("StudentLogin", new { name = "T001", password = "pw" }), Call("GetUserState"));
            // Logging in by test card and password lists exam 7 and sets the session.
            Assert.Contains("\"data\":[7],\"ok\":true", r[0]);
            Assert.Equal("true", r[1]);

            // An empty name and password with the ID card number also logs in. A wrong password
            // gives the generic user-or-password message.
            Assert.Contains("\"data\":[7],\"ok\":true", SiteHost.Instance.Run(new object[0], Call("StudentLogin", new { name = "", password = "", idCard = "110101200001011234" }))[0]);
            Assert.Contains("\"msg\":\"用户名或密码错误\"", SiteHost.Instance.Run(new object[0], Call("StudentLogin", new { name = "T001", password = "bad" }))[0]);
        }
    }
}
