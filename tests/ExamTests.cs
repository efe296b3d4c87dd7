/*
 * Runs class exams through their whole life. Exams are saved through the ExamMgrAshx handler,
 * opened, taken by a student with Exam calls, watched with Watch calls, scored and deleted.
 * Helpers build a class with a student, a paper of single-choice problems and the exam form, and
 * Created waits out the creation that runs in the background. Each test removes its exams and
 * papers at the end, so the problem library stays as it was.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static Tests.JudgeTests;
using static Tests.LoginTests;

namespace Tests
{
    /// <summary>Exams made from a fixed paper for a class, taken by a student, watched by a monitor.</summary>
    public class ExamTests
    {
        /// <summary>
        /// A student session whose name and number are derived from the user Id.
        /// </summary>
        private static object[] Student(int id) { return new object[] { "userName", "学生" + id, "userId", id, "userNo.", "S" + id, "userType", "学生", "Sex", "男" }; }

        /// <summary>
        /// The same start-year rule as the class tests: from month 9 on the current year, before
        /// that the previous one.
        /// </summary>
        private static int Year { get { return DateTime.Now.Month >= 9 ? DateTime.Now.Year : DateTime.Now.Year - 1; } }

        /// <summary>A class of the current year with one student in it: [classId, studentId].</summary>
        private static int[] ClassWithStudent(string number, int school = 301)
        {
            // Each call makes a new grade and class in the given school, so repeated calls never
            // share a class.
            var grade = Scalar("INSERT INTO \"Grade\" (\"SchoolID\", \"GradeName\") VALUES (" + school + ", '高一') RETURNING \"Id\"");
            var klass = Scalar("INSERT INTO \"Classe\" (\"GradeID\", \"AcademicStartYear\", \"ClassName\") VALUES (" + grade + ", " + Year + ", '3班') RETURNING \"Id\"");
            var r = SiteHost.Instance.Run(Admin, Call("SaveUserInfo", new { user = new { id = 0, username = number, realname = "学生" + number, usertype = 3, gender = 1, klass, password = "pw" } }));
            // Returns [class Id, student Id], the latter parsed from SaveUserInfo's data.
            return new[] { klass, int.Parse(Regex.Match(r[0], "\"data\":(\\d+)").Groups[1].Value) };
        }

        /// <summary>A fixed paper of single-choice problems (answers A, B, A, ...) of these points, 2 and 3 when none are given, made as the problem library makes it: [paper, problems].</summary>
        private static int[] Paper(params int[] scores)
        {
            // With no scores given, the paper has two problems worth 2 and 3, so 5 in all.
            if (scores.Length == 0) scores = new[] { 2, 3 };
            var ids = new int[scores.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                // Problem i has answer A when i is even and B when it is odd, and its text names
                // that answer.
                SiteHost.Instance.Run(Admin, Handler("Web.probSave?type=form", "diff=0.5&probTypeId=1&kpids=&objectAnswer=" + "AB"[i % 2] + "&probContent=" + Uri.EscapeDataString("<p>选" + "AB"[i % 2] + "</p>")));
                // The newest Problem Id is taken as the Id of the problem just saved.
                ids[i] = Scalar("SELECT max(\"Id\") FROM \"Problem\"");
            }
            // Scores are sent as id:score pairs joined by commas, for example 17:2,18:3.
            SiteHost.Instance.Run(Admin, Call("Problib.CreatePaper", new { scores = string.Join(",", ids.Select((id, i) => id + ":" + scores[i])), paperName = "试卷一", difficulty = 0.5, discrimination = 0.3 }));
            var paper = Scalar("SELECT max(\"Id\") FROM \"Paper\"");
            // The paper is approved as soon as it is made.
            SiteHost.Instance.Run(Admin, Call("Problib.AuditPaper", new { ids = new[] { paper }, pass = true }));
            return new[] { paper }.Concat(ids).ToArray();
        }

        /// <summary>The paper and its problems go, leaving the library as it was.</summary>
        private static void Remove(int[] paper)
        {
            // Deletes the paper first, then its problems.
            SiteHost.Instance.Run(Admin, Call("Problib.DeletePaper", new { ids = new[] { paper[0] } }), Call("Problib.DeleteProblems", new { problemIds = paper.Skip(1).ToArray() }));
        }

        private static string Save(int klass, string papers, int mode = 0, object[] session = null, string examid = "", int solutionType = 1)
        {
            // The exam starts in 30 minutes and ends in 2 hours. classids ends in a slash. An
            // empty examid makes a new exam, while an Id re-saves that exam.
            var form = "name=期中考试&note=说明&examMode=" + mode + "&examtime=60&starttime=" + DateTime.Now.AddMinutes(30).ToString("yyyy-MM-dd HH:mm")
                + "&endtime=" + DateTime.Now.AddHours(2).ToString("yyyy-MM-dd HH:mm") + "&solutionType=" + solutionType + "&solutionId=" + papers + "&isRandomOrder=false&HandInMinTime=0&LatestTime=0&classids=" + klass + "/&examid=" + examid;
            return SiteHost.Instance.Run(session ?? Admin, Handler("Web.ExamMgrAshx?method=save", form))[0];
        }

        /// <summary>The newest exam, once it has left 创建中 (Creating = 1).</summary>
        private static int Created()
        {
            // Polls every 100 ms, up to 100 tries (10 seconds), while the newest exam is still in
            // state 1. It then returns the newest Id whatever that exam's state is.
            for (int i = 0; i < 100 && Scalar("SELECT \"ExamState\" FROM \"Exams\" ORDER BY \"Id\" DESC LIMIT 1") == 1; i++) Thread.Sleep(100);
            return Scalar("SELECT \"Id\" FROM \"Exams\" ORDER BY \"Id\" DESC LIMIT 1");
        }

        /// <summary>
        /// Calls the handler method named in the query, sending no body.
        /// </summary>
        private static string Exam(object[] session, string query) { return SiteHost.Instance.Run(session, Handler("Web.ExamMgrAshx?" + query, null))[0]; }

        [Fact]
        public void ExamIsMadeTakenWatchedAndScored()
        {
            var c = ClassWithStudent("E001");
            // A second student who never enters, so the class has one absentee.
            SiteHost.Instance.Run(Admin, Call("SaveUserInfo", new { user = new { id = 0, username = "E001b", realname = "缺考", usertype = 3, gender = 1, klass = c[0], password = "pw" } }));
            var paper = Paper();
            Assert.Contains("\"ok\":\"true\"", Save(c[0], paper[0].ToString()));
            var exam = Created();
            var esid = Scalar("SELECT \"Id\" FROM \"ExamSession\" WHERE \"ExamId\" = " + exam);
            var grade = Scalar("SELECT \"GradeID\" FROM \"Classe\" WHERE \"Id\" = " + c[0]);
            Assert.Contains("高一", Exam(Admin, "method=init_GradesList"));
            Assert.Contains("{\"ids\":\"" + c[0] + "\",\"names\":\"3班\",\"hasStudent\":\"True\"}", Exam(Admin, "method=init_ClassesList&gradeId=" + grade));
            Assert.Contains("开启考试成功", Exam(Admin, "method=open&id=" + exam));

            // Problem 1 is answered A, which is right and worth 2 points. Problem 2 is answered C,
            // which is wrong since its answer is B. The objective score therefore later comes to
            // 2.
            var s = SiteHost.Instance.Run(Student(c[1]), Call("Exam.GetExamList"), Call("Exam.EnterExam", new { esid }), Call("Exam.GetMyInfo"), Call("Exam.StartExam"),
                Call("Exam.GetProblem", new { index = 1 }), Call("Exam.Submit", new { index = 1, answer = new[] { "A" } }), Call("Exam.Submit", new { index = 2, answer = new[] { "C" } }), Call("Exam.KeepState"));
            Assert.Contains("\"id\":" + esid, s[0]);
            Assert.Contains("\"ok\":true", s[1]);
            Assert.Contains("\"exName\":\"期中考试\"", s[2]);
            // The paper total is 2 + 3 = 5.
            Assert.Contains("\"score\":5", s[3]);
            Assert.Contains("选A", s[4]);
            Assert.Contains("\"ok\":true", s[5]);
            Assert.Contains("\"lTime\":", s[7]);
            var asid = Scalar("SELECT \"Id\" FROM \"AnswerSheet\" WHERE \"UserID\" = " + c[1]);
            // A teacher user, to be set as the exam's monitor.
            var monitor = Scalar("INSERT INTO \"UserInfo\" (\"UserName\", \"RealName\", \"Type\", \"Active_Flag\") VALUES ('m9', '监考', 0, 0) RETURNING \"Id\"");

            var w = SiteHost.Instance.Run(Admin, Call("Watch.GetExamSessionList"), Call("Watch.GetExamSessionInfo", new { esid, classId = -1 }), Call("Watch.DelayStudent", new { asid, second = 600 }),
                Call("Watch.GetStudentsSubmitInfo", new { answerSheetId = asid }), Call("Watch.Warning", new { asid, cancel = false }), Call("Watch.GetSessionInfo", new { esid }),
                Call("Watch.SetMonitors", new { examId = exam, monitorIds = monitor.ToString() }), Call("Watch.GetAllTeachers", new { examId = exam }), Call("Watch.DelaySession", new { esid, minute = 5 }));
            Assert.Contains("\"id\":" + esid, w[0]);
            Assert.Contains("\"name\":\"学生E001\"", w[1]);
            // Both problems show a submission.
            Assert.Contains("\"dudu\":[1,2]", w[3]);
            Assert.Contains("\"ok\":true", w[4]);
            Assert.Contains("\"name\":\"高一3班\"", w[5]);
            Assert.Contains("\"id\":" + monitor + ",\"name\":\"监考\",\"self\":false,\"mon\":true", w[7]);
            Assert.Contains("\"ok\":true", w[8]);
            // DelayStudent stores its 600 seconds as the sheet's TimeDelay.
            Assert.Equal(600, Scalar("SELECT \"TimeDelay\" FROM \"AnswerSheet\" WHERE \"Id\" = " + asid));
            SiteHost.Scalar("DELETE FROM \"SystemSetting\" WHERE \"Name\" = 'ExamMode'");
            // The ExamMode row is removed and the site is switched to the school edition in
            // ConformityCheat mode, which makes the next KeepState report cheat. The finally block
            // restores both settings.
            SiteHost.Instance.Setting("Web.asmx", "SystemInfo.Version", "SchoolEdition", "SystemInfo.SchoolMode", "ConformityCheat");
            try { Assert.Contains("\"state\":\"cheat\"", SiteHost.Instance.Run(Student(c[1]), Call("Exam.EnterExam", new { esid }), Call("Exam.StartExam"), Call("Exam.KeepState"))[2]); }
            finally { SiteHost.Instance.Setting("Web.asmx", "SystemInfo.Version", "InternatedUnregistered", "SystemInfo.SchoolMode", "本校考试"); }
            // per-school sessions on shared timing: a class without sheets has no times to show
            SiteHost.Instance.Setting("Web.asmx", "SystemInfo.SchoolMode", "EachAndEach");
            try { Assert.Contains("\"exstart\":\"-\"", SiteHost.Instance.Run(Admin, Call("Watch.GetExamSessionInfo", new { esid, classId = 0 }))[0]); }
            finally { SiteHost.Instance.Setting("Web.asmx", "SystemInfo.SchoolMode", "本校考试"); }
            SiteHost.Instance.Run(Admin, Call("Watch.Forbidden", new { asid }));
            // After Forbidden, the student's KeepState reports forbidden.
            Assert.Contains("state\":\"forbidden\"", SiteHost.Instance.Run(Student(c[1]), Call("Exam.EnterExam", new { esid }), Call("Exam.StartExam"), Call("Exam.KeepState"))[2]);

            Assert.Contains("\"ok\":true", SiteHost.Instance.Run(Admin, Call("Watch.HandIn", new { asid }))[0]);
            // Only problem 1 was right, so the hand-in leaves an objective score of 2.
            Assert.Equal(2.0, Convert.ToDouble(SiteHost.Scalar("SELECT \"ObjectiveScore\" FROM \"AnswerSheet\" WHERE \"Id\" = " + asid)));
            var m = SiteHost.Instance.Run(Admin, Call("Watch.ReOpenExam", new { asid }), Call("Watch.ChangeMachine", new { asid }), Call("Watch.ClearStudentLoginState", new { studentUserId = c[1] }),
                Call("Watch.OpenClassExam", new { examSessionId = esid, classId = -1 }), Call("Watch.GetExamSessionInfo", new { esid, classId = -1 }));
            // All four maintenance calls succeed, and the student then shows as changing machines.
            Assert.All(new[] { m[0], m[1], m[2], m[3] }, x => Assert.Contains("\"ok\":true", x));
            Assert.Contains("\"ip\":\"正在换机\"", m[4]);
            // SetAllowSubmitState takes a DateTime, which GetAllowSubmitEndTime returns formatted
            // to the minute.
            var p = SiteHost.Instance.Run(Admin, Call("Exam.SetPassScore", new { score = 2, examId = exam }), Call("Exam.GetPassScoreAndRate", new { examId = exam, exceptAbsent = true }),
                Call("Exam.SetAllowSubmitState", new { exid = exam, submitEndTime = new DateTime(2031, 1, 2, 8, 30, 0) }), Call("Exam.GetAllowSubmitEndTime", new { exid = exam }));
            Assert.Contains("\"msg\":\"0.5\"", p[0]);
            Assert.Contains("\"msg\":\"2,1\"", p[1]);
            Assert.Contains("\"data\":\"2031-01-02 08:30\"", p[3]);

            var info = Exam(Admin, "method=getExamInfo&id=" + exam);
            Assert.Contains("\"examName\":\"期中考试\"", info);
            Assert.Contains("\"className\":\"3班\"", info);
            Assert.Contains("期中考试", SiteHost.Instance.Run(Admin, new[] { "page:ExamMgr/ExamMgr.aspx" })[0]);
            Assert.Contains("结束考试成功", Exam(Admin, "method=close&id=" + exam));
            // Deletion takes the id with an exam prefix and removes every answer sheet of the
            // exam.
            Assert.Contains("删除成功", Exam(Admin, "method=delete&id=exam" + exam));
            Assert.Equal(0, Scalar("SELECT COUNT(*) FROM \"AnswerSheet\" WHERE \"ExamID\" = " + exam));
            Remove(paper);
        }

        /// <summary>Every examinee of a class exam has his sheet from its making: one who never enters is absent in the lists and the statistics, and his school finds him.</summary>
        [Fact]
        public void AbsenteesKeepTheSheetMadeWithTheExam()
        {
            // A school of its own lets the school session below find exactly this exam's
            // examinees.
            var school = Scalar("INSERT INTO \"ComGroup\" (\"Name\") VALUES ('考试一校') RETURNING \"Id\"");
            var c = ClassWithStudent("E005", school);
            SiteHost.Instance.Run(Admin, Call("SaveUserInfo", new { user = new { id = 0, username = "E005b", realname = "缺考E5", usertype = 3, gender = 1, klass = c[0], password = "pw" } }));
            var paper = Paper(10, 10, 10, 10, 10, 10, 1);
            Save(c[0], paper[0].ToString());
            var exam = Created();
            Exam(Admin, "method=open&id=" + exam);
            var esid = Scalar("SELECT \"Id\" FROM \"ExamSession\" WHERE \"ExamId\" = " + exam);
            // Only problem 1 is answered before an automatic hand-in, and the second student never
            // enters.
            var s = SiteHost.Instance.Run(Student(c[1]), Call("Exam.EnterExam", new { esid }), Call("Exam.StartExam"), Call("Exam.Submit", new { index = 1, answer = new[] { "A" } }), Call("Exam.HandIn", new { isManul = false }));
            // the type's score is the sum of its seven problems' unequal scores (61/7 × 7 in floating point falls just short of 61)
            Assert.Contains("\"score\":61", s[1]);
            // The absentee still has a row, shown as not started.
            Assert.Matches("\"name\":\"缺考E5\"[^}]*\"start\":\"未开始\"", SiteHost.Instance.Run(Admin, Call("Watch.GetExamSessionInfo", new { esid, classId = -1 }))[0]);
            // an exam past its end time that nobody has closed (the shipped edition has no timer) has the judging state it was made with
            SiteHost.Scalar("UPDATE \"Exams\" SET \"ExamEndTime\" = now() WHERE \"Id\" = " + exam);
            Assert.Contains("未开始批阅", Page(Admin, "JudgeManage/JudgeManageExamDetail.aspx?id=" + exam));
            Exam(Admin, "method=close&id=" + exam);
            // Publishes scores to students, for the anonymous lookup at the end.
            SiteHost.Scalar("INSERT INTO \"ExamRegisterConfig\" (\"ExamID\", \"ScorePublish_Students\") VALUES (" + exam + ", true)");

            var teacher = new object[] { "userId", 1, "userType", "教师", "userName", "t" };
            // The detail page is requested with ScoreQry.aspx as its referrer, and the statistics
            // page is posted with the exam Id in its hidden field.
            var r = SiteHost.Instance.Run(teacher, new[] { "page:ScoreQryDetail.aspx?examid=" + exam, null, null, "http://127.0.0.1/ScoreQry.aspx" },
                new[] { "page:ScoreStatistics.aspx", "_EXAMID_HiddenField=" + exam }, new[] { "page:AbsentNames.aspx" });
            Assert.Single(Regex.Matches(r[0], ">\\(缺考\\)</t"));
            // Two examinees should arrive and one did, so the absent rate is 1 / 2 = 50.00 %.
            foreach (var label in new[] { "lbl_ShouldArriveCount\">2<", "lbl_ActualArriveCount\">1<", "lbl_AbsentRate\">50.00" }) Assert.Contains(label, r[1]);
            Assert.Contains("缺考E5", r[2]);
            // Posts back LinkButton1 to export the scores; the reply is split on | into the page
            // and the form to send.
            var export = ScoreTests.PostBackCall("ScoreQryDetail.aspx?examid=" + exam, r[0], "__EVENTTARGET", "LinkButton1").Split('|');
            SiteHost.Instance.Run(teacher, new[] { export[0], export[1], null, "http://127.0.0.1/ScoreQry.aspx" });
            var rows = NPOI.SS.UserModel.WorkbookFactory.Create(Path.Combine(SiteHost.Root, "temp", exam + "_成绩.xlsx")).GetSheetAt(0);
            // In the exported workbook, column 6 of the absentee's row reads 缺考.
            Assert.Equal("缺考", Enumerable.Range(1, rows.LastRowNum).Select(rows.GetRow).Single(x => x.GetCell(1).StringCellValue == "缺考E5").GetCell(6).StringCellValue);
            // A school session keyed by the school's Id sees both examinees.
            Assert.Contains("\"total\":2", SiteHost.Instance.Run(new object[] { "userId", school }, Call("ScoreMgr.GetExamScores", new { examId = exam, page = 1, rows = 10 }))[0]);

            var form = SiteHost.Instance.Run(new object[0], new[] { "page:userLogin.aspx" })[0];
            // An anonymous lookup by exam, real name and test card number, which is the absentee's
            // user name here.
            var p = ScoreTests.PostBackCall("userLogin.aspx", form, "ExamSelector", exam.ToString(), "RealName", "缺考E5", "TestCardNumber", "E005b", "Button1", "查询").Split('|');
            Assert.Contains("缺考E5", SiteHost.Instance.Run(new object[0], new[] { p[0], p[1] }, new[] { "page:ExamResult.aspx" })[1]);
            Exam(Admin, "method=delete&id=exam" + exam);
            Remove(paper);
        }

        [Fact]
        public void RefusalsAndFailures()
        {
            var c = ClassWithStudent("E002");
            var teacher = Scalar("INSERT INTO \"UserInfo\" (\"UserName\", \"Type\", \"Active_Flag\") VALUES ('t9', 0, 0) RETURNING \"Id\"");
            var exams = Scalar("SELECT COUNT(*) FROM \"Exams\"");
            // A user without the create-exam right is refused, and no exam row is added.
            Assert.Contains("\"ok\":\"false\",\"msg\":\"没有权限：创建考试\"", Save(c[0], "1", 0, new object[] { "userId", teacher }));
            Assert.Equal(exams, Scalar("SELECT COUNT(*) FROM \"Exams\""));
            Assert.Equal("{\"result\":\"登录已失效\"}", Exam(new object[0], "method=getExamInfo&id=1"));

            // Paper 99999 does not exist. The save still succeeds, and the creation failure is
            // recorded on the exam as an error message.
            Assert.Contains("\"ok\":\"true\"", Save(c[0], "99999"));
            var failed = Created();
            Assert.Contains("试卷 99999 不存在", Exam(Admin, "method=getErrMsg&examid=" + failed));

            var paper = Paper();
            // Re-saving the failed exam is refused. No new exam appears, and the failed exam keeps
            // its state.
            Assert.Contains("考试正在修改中", Save(c[0], paper[0].ToString(), 0, null, failed.ToString()));
            Assert.Equal(failed, Created());
            Assert.Contains("\"state\":\"已创建\"", Exam(Admin, "method=getExamInfo&id=" + failed));
            Save(c[0], paper[0].ToString(), 1);
            var exercise = Created();
            Exam(Admin, "method=open&id=" + exercise);
            var esid = Scalar("SELECT \"Id\" FROM \"ExamSession\" WHERE \"ExamId\" = " + exercise);
            var other = ClassWithStudent("E003");
            // A student of another class cannot enter the exam.
            Assert.Contains("不能进入考试", SiteHost.Instance.Run(Student(other[1]), Call("Exam.EnterExam", new { esid }))[0]);
            var s = SiteHost.Instance.Run(Student(c[1]), Call("Exam.EnterExam", new { esid }), Call("Exam.GetMyInfo"), Call("Exam.StartExam"),
                Call("Exam.SubmitFile", new { index = 1, answer = "", contentType = "text/plain", fileName = "a.txt" }), Call("Exam.SubmitFile", new { index = 2, answer = "AB", contentType = "text/plain", fileName = "a.txt" }),
                Call("Exam.GetSubmittedAttachment", new { index = 2 }), Call("Exam.HandIn", new { isManul = true }), Call("Exam.StartExam"));
            Assert.Contains("\"ok\":true", s[2]);
            // An empty file is refused. A two-byte file is accepted and comes back as bytes 65 and
            // 66, with its content type in msg.
            Assert.Contains("不能提交大小为0的文件", s[3]);
            Assert.Contains("\"data\":1", s[4]);
            Assert.Contains("\"data\":[65,66],\"ok\":true,\"msg\":\"text/plain\"", s[5]);
            Assert.Contains("\"ok\":true", s[6]);
            // After a manual hand-in, starting the exam again is refused.
            Assert.Contains("你已经交卷了", s[7]);
            Exam(Admin, "method=close&id=" + exercise);
            Exam(Admin, "method=delete&id=" + exercise);
            Remove(paper);
        }

        [Fact]
        public void ExamOfASchemeGetsPapersGeneratedForIt()
        {
            var c = ClassWithStudent("E004");
            var paper = Paper();
            var kp = Scalar("INSERT INTO \"KP\" (\"ParentKPID\", \"KPCode\", \"KPName\", \"FullPath\") VALUES (0, 'E', '考试', '0') RETURNING \"Id\"");
            // Both problems get the new knowledge point, the one the scheme names.
            SiteHost.Scalar("UPDATE \"Problem\" SET \"KPIDs\" = '" + kp + "' WHERE \"Id\" IN (" + paper[1] + ", " + paper[2] + ")");
            // The problems are audited, then a quick scheme of 10 points over that knowledge point
            // is saved; its Id comes back in data.
            var scheme = SiteHost.Instance.Run(Admin, Call("Problib.AuditProblem", new { probIds = new[] { paper[1], paper[2] }, pass = true }), Call("Scheme.UpdateScheme_QUICK", new { param = new { id = 0, name = "快速" }, data = new { wrong = false, vague = false, score = 10, difficulty = new[] { 0, 100, 0 }, kpids = new[] { kp }, typeRange = new[] { new[] { 1, 2, 5 } } } }))[1];
            var id = int.Parse(Regex.Match(scheme, "\"data\":(\\d+)").Groups[1].Value);
            // Solution type 2 passes the scheme Id where a paper Id would go.
            Assert.Contains("\"ok\":\"true\"", Save(c[0], id.ToString(), 0, null, "", 2));
            var exam = Created();
            // The paper generated for the scheme is found by its PaperParamID.
            var generated = Scalar("SELECT max(\"Id\") FROM \"Paper\" WHERE \"PaperParamID\" = " + id);
            Assert.Contains("\"sluName\":\"快速\",\"sluType\":\"快速组卷\"", Exam(Admin, "method=getExamInfo&id=" + exam));
            Exam(Admin, "method=open&id=" + exam);
            var s = SiteHost.Instance.Run(Student(c[1]), Call("Exam.EnterExam", new { esid = Scalar("SELECT \"Id\" FROM \"ExamSession\" WHERE \"ExamId\" = " + exam) }), Call("Exam.StartExam"));
            // The generated paper holds both single-choice problems, worth 10 points in all.
            Assert.Contains("[{\"name\":\"单选题\",\"count\":2,\"id\":1,\"score\":10}]", s[1]);
            Assert.Equal(generated, Scalar("SELECT \"PaperID\" FROM \"AnswerSheet\" WHERE \"UserID\" = " + c[1]));
            Exam(Admin, "method=close&id=" + exam);
            Exam(Admin, "method=delete&id=" + exam);
            // The generated paper and the scheme are deleted before the source paper is removed.
            SiteHost.Instance.Run(Admin, Call("Problib.DeletePaper", new { ids = new[] { generated } }), Call("Scheme.DeleteItem", new { type = "param", id }));
            Remove(paper);
        }

        [Fact]
        public void ScriptsAreListedAndClientErrorsLogged()
        {
            // Load.ashx turns the list exam,watch into script tags.
            Assert.Contains("src=\"/scripts/lib/exam.js\"", SiteHost.Instance.Get("Load.ashx", "exam,watch"));
            // An anonymous client error is posted, and it must then appear in errors.txt under the
            // site root.
            SiteHost.Instance.Run(new object[0], Handler("Web.Errors", "userAgent=UA9&errorInfo=boom9"));
            Assert.Contains("boom9", System.IO.File.ReadAllText(System.IO.Path.Combine(SiteHost.Root, "errors.txt")));
        }
    }
}
