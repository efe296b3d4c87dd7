using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class LoginTests
    {
        /// <summary>The session a successful login of the built-in admin writes.</summary>
        private static readonly object[] Admin = { "userName", "系统管理员", "userId", 1, "userNo.", "", "userType", "教师管理员" };

        private static object[] Call(params object[] call) { return call; }

        [Fact]
        public void TeacherLoginChecksTheUserThenTheLicence()
        {
            SiteHost.Scalar("INSERT INTO \"UserInfo\" (\"UserName\", \"Password\", \"Active_Flag\") VALUES ('locked', md5('1'), 1); "
                + "INSERT INTO \"UserInfo\" (\"UserName\", \"Password\", \"Active_Flag\", \"LimitIP\") VALUES ('elsewhere', md5('1'), 0, '10.1.1.1')");
            var r = SiteHost.Instance.Run(new object[0], Call("TeacherLogin", "admin", "123456", ""), Call("TeacherLogin", "admin", "wrong", ""),
                Call("TeacherLogin", "nobody", "x", ""), Call("TeacherLogin", "locked", "1", ""), Call("TeacherLogin", "elsewhere", "1", ""), Call("GetUserState"));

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
            var r = SiteHost.Instance.Run(Admin, Call("GetUserState"), Call("GetInfo"), Call("Logout"), Call("GetUserState"), Call("GetDefaultUserNameAndPsw"));

            Assert.Equal("true", r[0]);
            Assert.Contains("\"realname\":\"系统管理员\"", r[1]);
            Assert.Contains("\"access\":\"1", r[1]);
            Assert.Contains("\"deny\":true", r[1]);
            Assert.Contains("\"ok\":true", r[2]);
            Assert.Equal("false", r[3]);
            Assert.Contains("\"userpsw\":\"123456\"", r[4]);
        }

        [Fact]
        public void PasswordIsCheckedChangedAndReset()
        {
            var r = SiteHost.Instance.Run(Admin, Call("ChangePassword", "wrong", "abc"), Call("ChangePassword", "123456", "abc"),
                Call("CheckPassWord", "abc"), Call("ResetPassWord", 1), Call("CheckPassWord", "123456"));

            Assert.Contains("\"ok\":false,\"msg\":\"原密码错误\"", r[0]);
            Assert.Contains("\"ok\":true", r[1]);
            Assert.Contains("\"data\":true", r[2]);
            Assert.Contains("\"data\":\"123456\"", r[3]);
            Assert.Contains("\"data\":true", r[4]);
            Assert.Contains("LoginTimeout", SiteHost.Instance.Run(new object[0], Call("ChangePassword", "a", "b"))[0]);
        }

        [Fact]
        public void HeartbeatPutsUserOnlineAndStatusPageKicksHimOut()
        {
            var r = SiteHost.Instance.Run(Admin, Call("handler:WebApplication1.LoginHandler", "token=i_am_online"), Call("handler:WebApplication1.LoginHandler", "token=get_interval_time"));
            Assert.Contains("当前在线人数：1", r[0]);
            Assert.Contains("当前账户ID：1", r[0]);
            Assert.Equal("30000", r[1]);

            Assert.Contains("<td class=\"user\">1</td>", SiteHost.Instance.Get("status.aspx"));
            SiteHost.Instance.Get("status.aspx", "kick=1");
            Assert.DoesNotContain("<td class=\"user\">1</td>", SiteHost.Instance.Get("status.aspx"));
        }

        [Fact]
        public void StudentLogsInWithTestCardOrIdCard()
        {
            SiteHost.Scalar("INSERT INTO \"ExamStudent\" (\"ExamID\", \"UserID\", \"RealName\", \"StudentNum\", \"TestCardNum\", \"Password\", \"SchoolName\") "
                + "VALUES (7, 50, '张三', '110101200001011234', 'T001', 'pw', '一中')");
            var r = SiteHost.Instance.Run(new object[0], Call("StudentLogin", "T001", "pw", null), Call("GetUserState"));
            Assert.Contains("\"data\":[7],\"ok\":true", r[0]);
            Assert.Equal("true", r[1]);

            Assert.Contains("\"data\":[7],\"ok\":true", SiteHost.Instance.Run(new object[0], Call("StudentLogin", "", "", "110101200001011234"))[0]);
            Assert.Contains("\"msg\":\"用户名或密码错误\"", SiteHost.Instance.Run(new object[0], Call("StudentLogin", "T001", "bad", null))[0]);
        }
    }
}
