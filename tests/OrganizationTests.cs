/*
 * Checks the organisation web methods, all run as Admin: units, schools, areas, administrators,
 * campuses, grades, code lists and resumes. Run sends several calls in one session and returns
 * their replies in order. Id reads a new row's id from a save reply, so ids from one Run feed the
 * calls of the next. Areas are sent as code:name and departments as id:name strings.
 */
using System.Text.RegularExpressions;
using Xunit;
using static Tests.LoginTests;

namespace Tests
{
    /// <summary>Units, schools, their campuses, grades and classes, areas and code lists.</summary>
    public class OrganizationTests
    {
        /// <summary>
        /// All calls share one Admin session, and replies come back in call order.
        /// </summary>
        private static string[] Run(params string[][] calls) { return SiteHost.Instance.Run(Admin, calls); }

        /// <summary>
        /// Takes the digits after "data": in the reply. A reply without them leaves an empty match,
        /// and int.Parse throws.
        /// </summary>
        private static int Id(string json) { return int.Parse(Regex.Match(json, "\"data\":(\\d+)").Groups[1].Value); }

        private static int NewUnit(string name)
        {
            // Id 0 creates a new unit. Area and admin area are code:name pairs.
            return Id(Run(Call("SaveOrganizeInfo", new { organization = new { id = 0, name, area = "110101:东城区", adminArea = "110100:市辖区", department = "", boss = "王局长" } }))[0]);
        }

        [Fact]
        public void UnitsAndSchoolsAreKeptInTheTreeOfTheirArea()
        {
            var unit = NewUnit("东城区教委");
            // The school's department is the unit as id:name, so the school sits under the unit.
            var school = Id(Run(Call("SaveSchoolInfo", new { school = new { id = 0, name = "一中", area = "110101:东城区", department = unit + ":东城区教委", boss = "张校长", code = "S001", teachType = 2 } }))[0]);

            // One Run reads both records and the trees, lists schools under the unit, renames the
            // school, then tries to delete the unit.
            var r = Run(Call("GetOrganizeInfo", new { orgId = unit }), Call("GetSchoolInfo", new { schoolId = school }),
                Call("GetOrganizeTree", new { root = unit }), Call("GetAreaTree", new { root = 110000 }), Call("GetMixedAreaTree", new { root = 110101 }),
                Call("GetOrganizeList", new { page = 1, limit = 10, query = "一", organization = unit.ToString(), type = "2" }),
                Call("SaveSchoolInfo", new { school = new { id = school, name = "第一中学", area = "110101:东城区", department = unit + ":东城区教委", boss = "张校长", code = "S001", teachType = 2 } }),
                Call("DeleteOrganizeInfo", new { ids = new[] { unit } }));

            Assert.Contains("\"area\":\"110101:东城区\"", r[0]);
            Assert.Contains("\"adminArea\":\"110100:市辖区\"", r[0]);
            Assert.Contains("\"boss\":\"王局长\"", r[0]);
            Assert.Contains("\"department\":\"" + unit + ":东城区教委\"", r[1]);
            Assert.Contains("\"code\":\"S001\"", r[1]);
            Assert.Contains("\"text\":\"一中\"", r[2]);
            Assert.Contains("\"type\":\"school\"", r[2]);
            Assert.Contains("\"text\":\"市辖区\"", r[3]);
            // The tree from 110000 holds 市辖区 and must not hold the district name.
            Assert.DoesNotContain("东城区", r[3]);
            Assert.Contains("\"name\":\"东城区教委\"", r[4]);
            // The list row shows names with the codes stripped, and the query finds one school.
            Assert.Contains("\"area\":\"东城区\",\"boss\":\"张校长\",\"department\":\"东城区教委\",\"code\":\"S001\"", r[5]);
            Assert.Contains("\"count\":1", r[5]);
            Assert.Contains("\"ok\":true", r[6]);
            // Deleting the unit while it still has its school fails.
            Assert.Contains("\"ok\":false", r[7]);

            // Deleting school and unit in one call succeeds, after the read confirms the rename,
            // and the unit leaves the tree.
            r = Run(Call("GetSchoolInfo", new { schoolId = school }), Call("DeleteOrganizeInfo", new { ids = new[] { school, unit } }), Call("GetOrganizeTree", new { root = 0 }));
            Assert.Contains("\"name\":\"第一中学\"", r[0]);
            Assert.Contains("\"ok\":true", r[1]);
            Assert.DoesNotContain("东城区教委", r[2]);
        }

        [Fact]
        public void RegionTreeShowsTheOrganisationsUnderAllUsers()
        {
            NewUnit("朝阳区教委");
            // The user control is rendered on its own.
            var tree = SiteHost.Instance.Run(Admin, new[] { "control:~/UserControl/RegionGroupTree.ascx" })[0];
            Assert.Contains("所有用户", tree);
            Assert.Contains("未归属到单位", tree);
            Assert.Contains("朝阳区教委", tree);
        }

        [Fact]
        public void AdministratorsAreSetForOrganisations()
        {
            var unit = NewUnit("西城区教委");
            var teacher = Id(Run(Call("SaveUserInfo", new { user = new { id = 0, username = "areaadmin", realname = "区管理员", usertype = 0, password = "pw" } }))[0]);

            // Sets the teacher as the unit's administrator and then as area administrator for it,
            // and reads the controlled areas for the teacher and for user 1.
            var r = Run(Call("SetOrganizeAdministrator", new { orgId = unit, admins = new[] { teacher } }), Call("GetOrgAdmins", new { orgId = unit }),
                Call("SetAreaAdmin", new { areas = new[] { unit }, uid = teacher }), Call("GetControldAreas", new { uid = teacher }), Call("GetControldAreas", new { uid = 1 }));

            Assert.Contains("\"ok\":true", r[0]);
            Assert.Contains("\"" + teacher + "\":\"区管理员\"", r[1]);
            Assert.Contains("\"ok\":true", r[2]);
            // The teacher controls a path made of the unit's id with its name. User 1 controls
            // none.
            Assert.Contains("\"path\":\"" + unit + "\",\"pathtext\":\"西城区教委\"", r[3]);
            Assert.Contains("\"data\":[]", r[4]);
        }

        [Fact]
        public void CampusesAndGradesBelongToASchool()
        {
            // Campus and grade are saved for school 5. The grade name's spaces are trimmed, so it
            // reads back as 初一.
            var r = Run(Call("SaveSchoolBranche", new { branch = new { id = 0, schoolId = 5, name = "北校区", address = "北路1号", boss = "赵", fax = "", telephone = "1", zipcode = "100000" } }),
                Call("SaveSchoolGrade", new { grade = new { id = 0, schoolId = 5, name = " 初一 " } }),
                Call("GetSchoolBranches", new { schoolId = 5 }), Call("GetSchoolGrades", new { schoolId = 5 }));
            Assert.Contains("\"name\":\"北校区\",\"address\":\"北路1号\"", r[2]);
            Assert.Contains("\"name\":\"初一\"", r[3]);

            // The ids come from the save replies in r. After deletion both lists count 0.
            r = Run(Call("DeleteSchoolBranches", new { ids = new[] { Id(r[0]) } }), Call("DeleteSchoolGrades", new { ids = new[] { Id(r[1]) } }),
                Call("GetSchoolBranches", new { schoolId = 5 }), Call("GetSchoolGrades", new { schoolId = 5 }));
            Assert.Contains("\"count\":0", r[2]);
            Assert.Contains("\"count\":0", r[3]);
        }

        [Fact]
        public void CodeListsAnswerTheirCodes()
        {
            var r = Run(Call("GetDictionary", new { type = "gender" }), Call("GetDictionary", new { type = "nation" }),
                Call("GetDictionary", new { type = "gradePeriod" }), Call("GetDictionary", new { type = "logTypes" }));
            // The gender list is compared whole, codes with names in order.
            Assert.Equal("[[0,\"未知的性别\"],[1,\"男\"],[2,\"女\"],[9,\"未说明的性别\"]]", r[0]);
            Assert.Contains("[1,\"汉族\"]", r[1]);
            Assert.Contains("学年 √\"]", r[2]);
            Assert.Contains("\"系统管理\"]", r[3]);
        }

        [Fact]
        public void ResumesAreKeptPerUser()
        {
            // A study and a work resume are saved for user 1 with start and end as date strings.
            var r = Run(Call("SaveStudy", new { resume = new { id = 0, uid = 1, start = "2000-09-01", end = "2004-07-01", school = "师范大学", degree = 20 } }),
                Call("SaveWork", new { resume = new { id = 0, uid = 1, start = "2004-08-01", end = "2010-07-01", company = "一中", duty_plc = 1 } }),
                Call("GetStudies", new { uid = 1 }), Call("GetWorks", new { uid = 1 }));
            Assert.Contains("\"start\":\"2000-09-01\",\"end\":\"2004-07-01\"", r[2]);
            Assert.Contains("\"degree\":20", r[2]);
            Assert.Contains("\"company\":\"一中\"", r[3]);

            // Deleting by the saved ids leaves both lists at count 0.
            r = Run(Call("DeleteStudies", new { ids = new[] { Id(r[0]) } }), Call("DeleteWorks", new { ids = new[] { Id(r[1]) } }), Call("GetStudies", new { uid = 1 }), Call("GetWorks", new { uid = 1 }));
            Assert.Contains("\"count\":0", r[2]);
            Assert.Contains("\"count\":0", r[3]);
        }
    }
}
