/*
 * Exercises class and student management through web methods under the Admin session. Grades and
 * classes are inserted straight into the tables, students are made with SaveUserInfo, and then a
 * batch of calls runs whose replies are checked by position. Each test uses its own school Id, so
 * rows from other tests do not mix into the counts.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.JudgeTests;
using static Tests.LoginTests;

namespace Tests
{
    /// <summary>Classes by grade and academic year, students and their classes.</summary>
    public class ClassAndStudentTests
    {
        private static string[] Run(params string[][] calls) { return SiteHost.Instance.Run(Admin, calls); }


        /// <summary>
        /// The academic start year: from month 9 on it is the current calendar year, before that
        /// the year before, so month 3 still counts last year.
        /// </summary>
        private static int Year { get { return DateTime.Now.Month >= 9 ? DateTime.Now.Year : DateTime.Now.Year - 1; } }

        /// <summary>A school with grades 初一, 初二 and class 1 and 2 of 初一 in the current year (classes have no web method that creates them).</summary>
        private static int[] NewClasses(int school)
        {
            // Returns [class 1, class 2, grade 1]. The second grade's Id is not kept, yet an
            // upgraded class later shows up under it.
            var grade1 = Scalar("INSERT INTO \"Grade\" (\"SchoolID\", \"GradeName\") VALUES (" + school + ", '初一') RETURNING \"Id\"");
            Scalar("INSERT INTO \"Grade\" (\"SchoolID\", \"GradeName\") VALUES (" + school + ", '初二') RETURNING \"Id\"");
            return new[]
            {
                Scalar("INSERT INTO \"Classe\" (\"GradeID\", \"AcademicStartYear\", \"ClassName\") VALUES (" + grade1 + ", " + Year + ", '1班') RETURNING \"Id\""),
                Scalar("INSERT INTO \"Classe\" (\"GradeID\", \"AcademicStartYear\", \"ClassName\") VALUES (" + grade1 + ", " + Year + ", '2班') RETURNING \"Id\""),
                grade1
            };
        }

        private static int NewStudent(string number, int klass)
        {
            // Creates the student in the given class with password pw, and parses the new user Id
            // from data.
            var r = Run(Call("SaveUserInfo", new { user = new { id = 0, username = number, realname = "学生" + number, usertype = 3, gender = 1, klass, password = "pw" } }));
            return int.Parse(Regex.Match(r[0], "\"data\":(\\d+)").Groups[1].Value);
        }

        [Fact]
        public void ClassesAreListedRenamedUpgradedAndDeleted()
        {
            var c = NewClasses(101);
            // The order in the batch matters. The refused rename comes before the accepted one,
            // and DeleteGradeClass runs only after the list that shows the upgrade.
            var r = Run(Call("GetGradeAndClassList", new { AcademicYearRange = 2, GradeID = c[2] }),
                Call("SaveGradeClass", new { id = c[0], name = "2班", grade = c[2] }),
                Call("SaveGradeClass", new { id = c[0], name = "实验班", grade = c[2] }),
                Call("UpgradeGradeClass", new { ids = new[] { c[0] } }),
                Call("GetGradeAndClassList", new { AcademicStartYear = Year + 1, AcademicYearRange = 1 }),
                Call("DeleteGradeClass", new { ids = new[] { c[0], c[1] } }),
                Call("GetDictionary", new { type = "classes" }));

            Assert.Contains("\"count\":2", r[0]);
            Assert.Contains("\"name\":\"1班\",\"gradeName\":\"初一\",\"canUpdate\":true", r[0]);
            // Renaming class 1 to the name of class 2 in the same grade is refused as a duplicate.
            Assert.Contains("\"msg\":\"班级名已经存在\"", r[1]);
            Assert.Contains("\"ok\":true", r[2]);
            Assert.Contains("\"ok\":true", r[3]);
            // After the upgrade the class is listed for the next start year, under the second
            // grade, and can no longer be updated.
            Assert.Contains("\"name\":\"实验班\",\"gradeName\":\"初二\",\"canUpdate\":false", r[4]);
            Assert.Contains("\"ok\":true", r[5]);
            Assert.DoesNotContain("实验班", r[6]);
            // A user with no classes gets an empty array for curClasses.
            Assert.Equal("[]", SiteHost.Instance.Run(new object[] { "userId", 999 }, Call("GetDictionary", new { type = "curClasses" }))[0]);
        }

        [Fact]
        public void StudentsMoveBetweenClassesAndLeaveTheSystem()
        {
            var c = NewClasses(102);
            var a = NewStudent("X001", c[0]);
            var b = NewStudent("X002", c[0]);

            // Each call in this batch sees what the earlier calls did to the two classes and the
            // two students.
            var r = Run(Call("GetStudentList", new { page = 1, limit = 10, query = "", status = -1, klass = c[0] }),
                Call("GetStudentBaseInfo", new { page = 1, limit = 10, klass = c[0], status = -1, query = "X001" }),
                Call("FetchStudentFromClass", new { CurrentClassID = c[1], SourceClassID = c[0] }),
                Call("CountStudentByClassID", new { ClassID = c[0] }),
                Call("DeleteStudentFromClass", new { CurrentClassID = c[1], StudentUserIDs = new[] { b } }),
                Call("getContainHistoryStudent", new { f_stu = new { }, page = 1, limit = 10, ClassID = c[0] }),
                Call("FetchStudentFromStudentInfoLib", new { CurrentClassID = c[0], StudentUserID = new[] { b } }),
                Call("CountStudentByClassID", new { ClassID = c[1] }),
                Call("DeleteStudentInfoFromSystem", new { StudentUserIDs = new[] { a } }),
                Call("ChangeStudentStatus", new { StudentUserID = a, flag = 1 }),
                Call("RetrieveContainHistoryStudent", new { f_stu = new { }, query = "X00", page = 1, limit = 10 }));

            Assert.Contains("\"count\":2", r[0]);
            Assert.Contains("\"gradeName\":\"初一\"", r[0]);
            Assert.Contains("\"klassName\":\"1班\"", r[0]);
            Assert.Contains("\"count\":1", r[1]);
            Assert.Contains("\"msg\":\"成功添加了 2 位学生到当前班级\"", r[2]);
            // Fetching moved both students, which leaves class 1 empty; the counts come back as
            // bare numbers.
            Assert.Equal("0", r[3]);
            // The history list of class 1 still counts both former members.
            Assert.Contains("\"count\":2", r[5]);
            Assert.Contains("\"msg\":\"成功添加了 1 位学生到当前班级\"", r[6]);
            Assert.Equal("1", r[7]);
            // Student a, still a member of class 2, cannot be deleted from the system.
            Assert.Contains("\"msg\":\"不可以直接删除，您可以在该学生当前所在班级中移除后重试\"", r[8]);
            Assert.Contains("\"ok\":true", r[9]);
            Assert.Contains("\"count\":2", r[10]);

            // After ChangeStudentStatus the same deletion is accepted, and the search finds only
            // b.
            r = Run(Call("DeleteStudentInfoFromSystem", new { StudentUserIDs = new[] { a } }), Call("RetrieveContainHistoryStudent", new { f_stu = new { }, query = "X00", page = 1, limit = 10 }));
            Assert.Contains("\"resCode\":\"0\"", r[0]);
            Assert.Contains("\"count\":1", r[1]);
        }

        [Fact]
        public void ExamineesOfClassesAreShownByTheUserInfoHandler()
        {
            var c = NewClasses(103);
            var a = NewStudent("Y001", c[0]);
            // The real name contains a double quote, to check that the handler escapes it in its
            // JSON.
            SiteHost.Scalar("INSERT INTO \"ExamStudent\" (\"ExamID\", \"UserID\", \"RealName\", \"StudentNum\") VALUES (70, " + a + ", '学生\"Y001', 'Y001')");

            var r = SiteHost.Instance.Run(Admin, new[] { "handler:Web.UserInfo?method=showStudentByClassIds&classIds=" + c[0] + "," + c[1] + "&examId=70" });
            // Only examinees of exam 70 in the given classes are returned, with the quote escaped
            // as \".
            Assert.Equal("{\"result\":[{\"name\":\"学生\\\"Y001\",\"stuid\":\"Y001\"}]}", r[0]);
            Assert.Equal("{\"result\":\"登录已失效\"}", SiteHost.Instance.Run(new object[0], new[] { "handler:Web.UserInfo?method=showStudentByClassIds" })[0]);
        }
    }
}
