/*
 * Exercises user, teacher, role and import operations through SiteHost, batching calls so each
 * reply is checked by its position. Ids of created users and roles are parsed from the replies and
 * passed into later calls in the same test. One test also switches to a hand-built teacher session
 * to show a right being granted through a role.
 */
using System.Text.RegularExpressions;
using Xunit;
using static Tests.LoginTests;

namespace Tests
{
    /// <summary>The administrator's jobs of Web.User, with the session of the built-in admin.</summary>
    public class UserManagementTests
    {
        /// <summary>
        /// Runs every call in a single admin session and returns the replies in call order.
        /// </summary>
        private static string[] Run(params string[][] calls) { return SiteHost.Instance.Run(Admin, calls); }

        /// <summary>
        /// Reads the number after "data": in a reply, which is how saves report a new id; a reply
        /// without it makes int.Parse throw.
        /// </summary>
        private static int Id(string json) { return int.Parse(Regex.Match(json, "\"data\":(\\d+)").Groups[1].Value); }

        [Fact]
        public void UserAccountsAreCreatedListedChangedAndDeleted()
        {
            // Creates teacher1, then tries a duplicate user name, a duplicate personNo, and the
            // same name with usertype 3; each of the three later saves is refused with its own
            // message.
            var created = Run(Call("SaveUserInfo", new { user = new { id = 0, username = "teacher1", realname = "李老师", usertype = 0, status = 0, password = "pw", personNo = "P1" } }),
                Call("SaveUserInfo", new { user = new { id = 0, username = "teacher1", realname = "重名", usertype = 0, password = "pw" } }),
                Call("SaveUserInfo", new { user = new { id = 0, username = "teacher2", realname = "重号", usertype = 0, password = "pw", personNo = "P1" } }),
                Call("SaveUserInfo", new { user = new { id = 0, username = "teacher1", realname = "学生重名", usertype = 3, password = "pw" } }));
            Assert.Contains("\"ok\":true", created[0]);
            Assert.Contains("\"ok\":false,\"msg\":\"学号[teacher1]已经存在\"", created[3]);
            Assert.Contains("\"msg\":\"用户名[teacher1]已经存在\"", created[1]);
            Assert.Contains("\"msg\":\"人员号已经存在\"", created[2]);
            // The first save's data value is the new user's id, used by every call below.
            var id = Id(created[0]);

            // Searches by name, saves teacher details, reads them back, sets status 1, lists by
            // status and by user name outside any organization, deletes, then lists everyone.
            var r = Run(Call("GetUserList", new { page = 1, limit = 10, query = "李", status = -1, searchtype = "", type = -1 }),
                Call("SaveTeacherDetail", new { teacher = new { id, nation = 3, onlychild = true, ename = "Li" } }),
                Call("GetUserInfo", new { id }),
                Call("SetTeacherStatus", new { ids = new[] { id }, status = 1 }),
                Call("GetTeacherList", new { page = 1, limit = 10, query = "", status = 1, searchtype = "", organization = "" }),
                Call("GetInorganizedTeacherList", new { page = 1, limit = 10, origin_organization = "", query = "teacher1", searchtype = "username" }),
                Call("DeleteUser", new { ids = new[] { id }, check = false }),
                Call("GetUserList", new { page = 1, limit = 10, query = "", status = -1, searchtype = "", type = -1 }));

            Assert.Contains("\"count\":1", r[0]);
            Assert.Contains("\"username\":\"teacher1\"", r[0]);
            Assert.Contains("\"ok\":true", r[1]);
            Assert.Contains("\"nation\":3", r[2]);
            Assert.Contains("\"onlychild\":true", r[2]);
            Assert.Contains("\"ename\":\"Li\"", r[2]);
            Assert.Contains("\"ok\":true", r[3]);
            Assert.Contains("\"realname\":\"李老师\"", r[4]);
            Assert.Contains("\"count\":1", r[5]);
            Assert.Contains("\"ok\":true", r[6]);
            // After the delete teacher1 is gone, and the admin account does not appear in the list
            // either.
            Assert.DoesNotContain("teacher1", r[7]);
            Assert.DoesNotContain("\"username\":\"admin\"", r[7]);
        }

        [Fact]
        public void ExportedFileIsHandedOutByRedirect()
        {
            // The handler answers with a 302 to the requested filename rather than sending the
            // file body.
            var page = SiteHost.Instance.Get("Handlers/ExportAdmins.ashx", "filename=/temp/admins.xls");
            Assert.True(page.StartsWith("302"), page);
            Assert.Contains("/temp/admins.xls", page);
        }

        [Fact]
        public void ImportedStudentsBecomeUsers()
        {
            // A multipart body with boundary B carrying a text file of two comma-separated lines;
            // the second line omits the third field and is still imported.
            var body = "--B\r\nContent-Disposition: form-data; name=\"file\"; filename=\"s.txt\"\r\nContent-Type: text/plain\r\n\r\n"
                + "S100,学生甲,pw\r\nS101,学生乙\r\n\r\n--B--\r\n";
            // Imports the same file twice around a search; the second import is refused for both
            // rows.
            var r = Run(Handler("Web.Handlers.ImportUser", body, "multipart/form-data; boundary=B"),
                Call("GetUserList", new { page = 1, limit = 10, query = "S10", status = -1, searchtype = "", type = 3 }), Handler("Web.Handlers.ImportUser", body, "multipart/form-data; boundary=B"));

            // Handler replies are single-quoted text, so they are compared whole rather than by
            // fragment.
            Assert.Equal("{'success':true,'count':2}", r[0]);
            Assert.Contains("\"count\":2", r[1]);
            // Imported rows are created with usertype 3, which the search's type filter also
            // selects.
            Assert.Contains("\"usertype\":3", r[1]);
            Assert.Equal("{'success':false,'msg':'成功0条，失败2条'}", r[2]);
        }

        [Fact]
        public void ARoleGrantsItsPermissionToItsUsers()
        {
            // Creates a teacher with no role and builds that teacher's session by hand as
            // name/value pairs.
            var teacher = Id(Run(Call("SaveUserInfo", new { user = new { id = 0, username = "roleless", realname = "无角色", usertype = 0, password = "pw" } }))[0]);
            var noRight = new object[] { "userName", "无角色", "userId", teacher, "userType", "教师" };
            // Without a role, this session may not delete users.
            Assert.Contains("AccessDeny", SiteHost.Instance.Run(noRight, Call("DeleteUser", new { ids = new[] { teacher }, check = true }))[0]);

            // Lists permissions, saves a role granting permission 1, and lists roles; the new role
            // shows that permission's name and is not inner.
            var r = Run(Call("GetPermissionList"), Call("SaveRoleInfo", new { role = new { id = 0, name = "管理员甲", roles = new[] { 1 } } }), Call("GetRoleList"));
            Assert.Contains("\"name\":\"系统管理\"", r[0]);
            Assert.Contains("\"ok\":true", r[1]);
            Assert.Contains("\"name\":\"管理员甲\",\"role\":\"系统管理\",\"inner\":false", r[2]);
            // Finds the new role's id by its name, since other roles are listed as well.
            var role = int.Parse(Regex.Match(r[2], "\"id\":(\\d+),\"name\":\"管理员甲\"").Groups[1].Value);

            // Assigns the role, reads it back, and tries to delete it while it is assigned, which
            // is refused.
            r = Run(Call("SaveUserRole", new { userId = teacher, roleIds = new[] { role } }), Call("GetUserRole", new { uid = teacher }), Call("DeleteRole", new { ids = new[] { role } }));
            Assert.Contains("\"ok\":true", r[0]);
            Assert.Contains("\"data\":[[" + role + "]", r[1]);
            Assert.Contains("\"msg\":\"角色正在使用，不能删除\"", r[2]);
            // Through the role, the same session may now delete users, here its own account, after
            // which the search finds none.
            r = SiteHost.Instance.Run(noRight, Call("DeleteUser", new { ids = new[] { teacher }, check = true }), Call("GetUserList", new { page = 1, limit = 10, query = "roleless", status = -1, searchtype = "", type = -1 }));
            Assert.Contains("\"ok\":true", r[0]);
            Assert.Contains("\"count\":0", r[1]);
        }
    }
}
