/*
 * Tests score listing, export, sub-score import, the public lookup, per-student views and
 * statistics against exams that Exam writes straight into the database. Exam builds one finished
 * exam with four examinees spread over two schools of an organisation and one outside school, each
 * with a fixed objective score. The tests run pages, handlers and web methods through SiteHost in
 * sessions standing for organisation admins, company admins, teachers, students or anonymous
 * visitors. Spreadsheets and documents the site writes are read back with NPOI, and workbooks the
 * test fills in are posted back as multipart uploads.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;
using Xunit;
using static Tests.JudgeTests;
using static Tests.LoginTests;

namespace Tests
{
    /// <summary>Score lists, exports, imports and the public lookup, on sheets the tests write.</summary>
    public class ScoreTests
    {
        /// <summary>
        /// Inserts a group and returns its id; parent is spliced into the SQL as it is, so "NULL"
        /// makes a top-level group and an id makes a child.
        /// </summary>
        private static int Group(string name, object parent) { return Scalar("INSERT INTO \"ComGroup\" (\"Name\", \"Parent_ID\") VALUES ('" + name + "', " + parent + ") RETURNING \"Id\""); }

        /// <summary>An ended exam (pass line 60) of an organisation's two schools and one outside school; examinee i has ID card {name}i.</summary>
        internal static int Exam(string name, out int org, out int school)
        {
            // The organisation and its first school are handed back through out parameters so
            // tests can log in as either.
            org = Group(name + "机构", "NULL");
            school = Group(name + "一校", org);
            // Examinees 0 and 1 go to the first school, 2 to the second and 3 to the outside
            // school, which is not under the organisation.
            var schools = new[] { school, school, Group(name + "二校", org), Group(name + "外校", "NULL") };
            var exam = Scalar("INSERT INTO \"Exams\" (\"ExamName\", \"ExamStartTime\", \"ExamEndTime\", \"PassScore\", \"ExamMode\", \"PaperType\", \"ExamState\") VALUES ('" + name + "', '1999-12-31', '2000-01-01', 60, 0, 1, "
                + (int)BELDARIO.Exam.Enum.Enum_ExamState.Submitted + ") RETURNING \"Id\"");
            var scores = new[] { 80, 90, 50, 70 };
            for (int i = 0; i < 4; i++)
            {
                // User ids are derived from the exam id so exams never share one, e.g. exam 7
                // gives 90070 to 90073; tests rebuild a student's id the same way.
                var user = 90000 + exam * 10 + i;
                Scalar("INSERT INTO \"ExamStudent\" (\"ExamID\", \"UserID\", \"RealName\", \"StudentNum\", \"TestCardNum\", \"SchoolID\") VALUES (" + exam + ", " + user + ", '考生" + i + "', '" + name + i + "', 'T" + user + "', " + schools[i] + ") RETURNING \"Id\"");
                // Examinee 1 gets StudentState 1, which the lists show as cheating; the ID card
                // number is the exam name followed by the index.
                Scalar("INSERT INTO \"AnswerSheet\" (\"ExamID\", \"UserID\", \"TestCardNum\", \"IDCardNumber\", \"StudentName\", \"ObjectiveScore\", \"PaperScore\", \"StudentState\", \"ExamState\") VALUES (" + exam + ", " + user
                    + ", 'T" + user + "', '" + name + i + "', '考生" + i + "', " + scores[i] + ", 100, " + (i == 1 ? 1 : 0) + ", " + (int)BELDARIO.Exam.Enum.Enum_ExamState.Submitted + ") RETURNING \"Id\"");
            }
            return exam;
        }

        /// <summary>
        /// Posts a multipart upload to the SubScore handler. The bytes become a string with the
        /// same code page FormRequest uses for multipart bodies, so they reach the handler
        /// unchanged. The content type declares boundary B.
        /// </summary>
        private static string Upload(object[] session, string name, byte[] file, params string[] fields)
        {
            return SiteHost.Instance.Run(session, Handler("Web.Handlers.SubScore", Encoding.GetEncoding(28591).GetString(ImportTests.Multipart("file", name, file, fields)), "multipart/form-data; boundary=B"))[0];
        }

        [Fact]
        public void OrganisationListsExportsAndImportsItsScores()
        {
            int org, school;
            var exam = Exam("机构成绩考试", out org, out school);
            // An organisation admin session whose user id is the organisation group.
            var admin = new object[] { "userId", org, "userType", "OrgnizationAdmin" };
            // Ended exams stay hidden from the organisation until scores are published to it; a
            // company admin with the same id sees none even then.
            Assert.Equal("[]", SiteHost.Instance.Run(admin, Call("ScoreMgr.GetEndedExams"))[0]);
            Scalar("INSERT INTO \"ExamRegisterConfig\" (\"ExamID\", \"ScorePublish_Org\") VALUES (" + exam + ", true) RETURNING \"Id\"");
            Assert.Contains("\"text\":\"机构成绩考试\"", SiteHost.Instance.Run(admin, Call("ScoreMgr.GetEndedExams"))[0]);
            Assert.Equal("[]", SiteHost.Instance.Run(new object[] { "userId", org, "userType", "CompanyAdmin" }, Call("ScoreMgr.GetEndedExams"))[0]);

            // Only the three examinees under the organisation are listed; the outside school's
            // examinee 3 is left out.
            var list = SiteHost.Instance.Run(admin, Call("ScoreMgr.GetExamScores", new { examId = exam, page = 1, rows = 10 }))[0];
            Assert.Contains("\"total\":3", list);
            // Examinees 0 and 1 pass on objective score. Score and SubPassScore are still zero
            // before any import, and examinee 1 carries the cheating hint.
            Assert.Equal(2, Regex.Matches(list, "\"PassStatus\":\"合格\"").Count);
            Assert.Contains("\"StudentName\":\"考生1\",\"SchoolName\":null,\"PassStatus\":\"合格\",\"Score\":0.0,\"SubPassScore\":0.0,\"CheatingHint\":\"舞弊\"", list);
            Assert.DoesNotContain("考生3", list);
            // A company admin of the first school sees only its two examinees.
            Assert.Contains("\"total\":2", SiteHost.Instance.Run(new object[] { "userId", school, "userType", "CompanyAdmin" }, Call("ScoreMgr.GetExamScoresByCompany", new { examId = exam, page = 1, rows = 10 }))[0]);

            // The path comes JSON-escaped, so doubled backslashes are halved before the workbook
            // is opened.
            var path = Regex.Match(SiteHost.Instance.Run(admin, Call("ScoreMgr.ExportExamScores", new { examId = exam }))[0], "\"ok\":true,\"path\":\"(.+?)\"").Groups[1].Value;
            var sheet = WorkbookFactory.Create(path.Replace("\\\\", "\\")).GetSheetAt(0);
            // LastRowNum is zero-based, so a header plus three examinees gives 3; the last row is
            // examinee 2 with 50, marked as failing.
            Assert.Equal(3, sheet.LastRowNum);
            Assert.Equal("不合格", sheet.GetRow(3).GetCell(5).StringCellValue);

            // The template of the organisation's examinees, filled in and imported as sub-scores.
            path = Regex.Match(SiteHost.Instance.Run(admin, Call("ScoreMgr.ExportSubScoreTemplate", new { examId = exam }))[0], "\"path\":\"(.+?)\"").Groups[1].Value;
            // The template's rows 1 to 3 get score 75 and pass score 60 as text in columns 2 and 3
            // before it is uploaded with the exam id.
            var book = WorkbookFactory.Create(path);
            Assert.Equal("身份证号", book.GetSheetAt(0).GetRow(0).GetCell(0).StringCellValue);
            for (int i = 1; i <= 3; i++) { book.GetSheetAt(0).GetRow(i).GetCell(2).SetCellValue("75"); book.GetSheetAt(0).GetRow(i).GetCell(3).SetCellValue("60"); }
            var file = new MemoryStream();
            book.Write(file, false);
            Assert.Equal("{\"Success\":true,\"Msg\":\"\"}", Upload(admin, "s.xlsx", file.ToArray(), "exid", exam.ToString()));
            // The imported values now show in the list.
            Assert.Contains("\"Score\":75.0,\"SubPassScore\":60.0", SiteHost.Instance.Run(admin, Call("ScoreMgr.GetExamScores", new { examId = exam, page = 1, rows = 10 }))[0]);
            // Bytes that are not a workbook are answered with Success false and a message.
            Assert.StartsWith("{\"Success\":false,\"Msg\":\"", Upload(admin, "s.xlsx", Encoding.UTF8.GetBytes("not a workbook"), "exid", exam.ToString()));
        }

        /// <summary>
        /// Builds a page call whose form is the page's hidden fields plus the given ones, joined by
        /// '|' for callers to split; the form part is URL-encoded, so a '|' can only come from the
        /// page path.
        /// </summary>
        internal static string PostBackCall(string page, string prev, params string[] fields)
        {
            return "page:" + page + "|" + SiteHost.Form(prev, fields);
        }

        [Fact]
        public void AnyoneLooksUpAPublishedScoreByNameAndIdCard()
        {
            int org, school;
            var exam = Exam("公开查询考试", out org, out school);
            // Publishing to students makes the exam selectable on the anonymous login page.
            Scalar("INSERT INTO \"ExamRegisterConfig\" (\"ExamID\", \"ScorePublish_Students\") VALUES (" + exam + ", true) RETURNING \"Id\"");
            var form = SiteHost.Instance.Run(new object[0], new[] { "page:userLogin.aspx" })[0];
            Assert.Contains("<option value=\"" + exam + "\">公开查询考试</option>", form);
            // Posts the lookup form and then loads the result page in the same Run, so both share
            // one session; element 0 is the post's output and element 1 the result page.
            Func<string, string, string[]> ask = (name, card) =>
            {
                var p = PostBackCall("userLogin.aspx", form, "ExamSelector", exam.ToString(), "RealName", name, "TestCardNumber", card, "Button1", "查询").Split('|');
                return SiteHost.Instance.Run(new object[0], new[] { p[0], p[1] }, new[] { "page:ExamResult.aspx" });
            };
            // An empty name, an unknown card and a name that does not match the card each produce
            // an alert.
            Assert.Contains("alert('姓名不能为空')", ask("", "公开查询考试0")[0]);
            Assert.Contains("alert('该考生没有参加本场考试", ask("考生0", "无此人")[0]);
            Assert.Contains("alert('考号与姓名不匹配')", ask("考生2", "公开查询考试0")[0]);
            // Without a successful lookup, the result page points back to the login page.
            Assert.Contains("/userLogin.aspx", ask("考生2", "无此人")[1]);
            // Examinee 1 is found by card, and the page shows the card, the failing status with
            // the cheating mark and an unpublished field.
            var found = ask("考生1", "公开查询考试1")[1];
            Assert.Contains("公开查询考试1", found);
            Assert.Contains("不合格（舞弊）", found);
            Assert.Contains("未公布", found);
        }

        /// <summary>
        /// Runs one page. Passing a form turns the call into a POST, and the referer defaults to
        /// the score query page; passing null sends no referer.
        /// </summary>
        private static string Page(object[] session, string page, string form = null, string referer = "http://127.0.0.1/ScoreQry.aspx")
        {
            return SiteHost.Instance.Run(session, new[] { "page:" + page, form, null, referer })[0];
        }

        [Fact]
        public void TeacherSeesEverySheetWithLevelsAndStudentOnlyHisOwn()
        {
            int org, school;
            var exam = Exam("成绩明细考试", out org, out school);
            var teacher = new object[] { "userId", 1, "userType", "教师" };
            // Without a referer, the detail page answers with markup naming default.htm instead of
            // the list.
            Assert.Contains("default.htm", Page(teacher, "ScoreQryDetail.aspx?examid=" + exam, null, null));
            var list = Page(teacher, "ScoreQryDetail.aspx?examid=" + exam);
            Assert.Contains("成绩明细考试 考生成绩列表", list);
            // Cells show score/pass status per sheet, the level names and the cheating mark.
            foreach (var cell in new[] { "80/合格", "50/不合格", "良好", "不及格", "及格", "舞弊" }) Assert.Contains(">" + cell + "</t", list);
            // The list casts each exam's mode and paper type, as every exam made by the program has them; this exam ends last.
            SiteHost.Scalar("UPDATE \"Exams\" SET \"ExamMode\" = coalesce(\"ExamMode\", 0), \"PaperType\" = coalesce(\"PaperType\", 1); UPDATE \"Exams\" SET \"ExamEndTime\" = now() WHERE \"Id\" = " + exam);
            var exams = Page(teacher, "ScoreQry.aspx");
            Assert.Contains("ScoreQryDetail.aspx?examid=" + exam, exams);
            // The registered pager call ends its statement, so the startup script that follows it still runs.
            Assert.Matches("ShowPager\\([^)]*\\);", exams);

            var post = PostBackCall("ScoreQryDetail.aspx?examid=" + exam, list, "OpenScore_Students", "开放考生查询").Split('|');
            // post[0] still starts with page:, which Page adds again, so it is cut off. The button
            // then shows its closing text, and the exam gets a config row published to students.
            Assert.Contains("关闭考生查询", Page(teacher, post[0].Substring(5), post[1]));
            Assert.Equal(1, Scalar("SELECT count(*) FROM \"ExamRegisterConfig\" WHERE \"ScorePublish_Students\" AND \"ExamID\" = " + exam));

            // A student session for examinee 2, with its id rebuilt the way Exam makes it.
            var student = new object[] { "userId", 90000 + exam * 10 + 2, "userType", "学生", "userName", "考生2", "userNo.", "S2" };
            // The detail page is posted with the exam in its hidden field and no sheet ids, and
            // lists only the student's own sheet.
            var own = Page(student, "ScoreQryDetail.aspx", "_EXAMID_HiddenField=" + exam + "&_SHEETIDS_HiddenField=");
            Assert.Contains("考生2", own);
            Assert.DoesNotContain("考生0", own);
            var sheet = Scalar("SELECT \"Id\" FROM \"AnswerSheet\" WHERE \"StudentName\" = '考生2' AND \"ExamID\" = " + exam);
            // The result page calls queryScores with the student's sheet id and loads the
            // Load.ashx script.
            var res = Page(student, "StuRes.aspx");
            Assert.Contains("queryScores(" + sheet + ",true)", res);
            Assert.Contains("<script src=\"/Load.ashx\"></script>", res);
            // One objective detail worth 10 with 5 scored shows as 5/10 on the per-student page.
            Scalar("INSERT INTO \"AnswerSheetDetail\" (\"AnswerSheetID\", \"ProblemIndex\", \"ProblemTypeID\", \"IsObject\", \"ProblemScore\", \"Score\") VALUES (" + sheet + ", 1, 1, true, 10, 5) RETURNING \"Id\"");
            Assert.Contains(">5/10</t", Page(student, "ScoreByStudent.aspx?AnswerSheetID=" + sheet));
        }

        [Fact]
        public void StatisticsAreComputedAndDrawn()
        {
            int org, school;
            var exam = Exam("成绩统计考试", out org, out school);
            // A teacher session with a user name, used for the statistics page, the charts and the
            // export.
            var teacher = new object[] { "userId", 1, "userType", "教师", "userName", "t" };
            // Sets the edition in the appSettings read by the statistics page and by Web.asmx,
            // under which the handlers run; the finally block puts the other value back so later
            // tests see it.
            Action<string> edition = v => { SiteHost.Instance.Setting("ScoreStatistics.aspx", "SystemInfo.Version", v); SiteHost.Instance.Setting("Web.asmx", "SystemInfo.Version", v); };
            edition("small");
            try
            {
                // One Run, so every call shares the session the statistics page uses. It posts the
                // page with the exam id, draws the line graph, draws a pie chart from literal data
                // and runs the export page.
                var r = SiteHost.Instance.Run(teacher, new[] { "page:ScoreStatistics.aspx", "_EXAMID_HiddenField=" + exam }, new[] { "handler:Web.GetBrokenLineGraph?totalscore=100&title=t" },
                    new[] { "handler:Web.StatisticsPieChart1?data=" + Uri.EscapeDataString("[{\"Key\":\"优秀\",\"Value\":1},{\"Key\":\"及格\",\"Value\":3}]") }, new[] { "page:ExportScoreStaticsFile.aspx?examId=" + exam });
                foreach (var label in new[] { "lbl_average\">72.5<", "lbl_ShouldArriveCount\">4<", "lbl_MaxScore\">90分<", "lbl_Fail\">不及格:得分＜60（分）<" })
                    Assert.Contains(label, r[0]);
                Assert.Contains("src=\"temp/" + exam + "___pie.jpg", r[0]);
                // The bar chart file's first two bytes, read little-endian, must equal the given
                // value.
                Assert.Equal(0xD8FF, BitConverter.ToUInt16(File.ReadAllBytes(Path.Combine(SiteHost.Root, "temp", exam + "___bar.jpg")), 0));
                Assert.Contains("JFIF", r[1]);
                Assert.Contains("JFIF", r[2]);
                // The export answer is URL-encoded, so it is unescaped before looking for the docx
                // path.
                Assert.Contains("/temp/" + exam + "_质量分析.docx", Uri.UnescapeDataString(r[3]));
                // The report's paragraphs are joined, and they must show the average with two
                // decimals, 72.50.
                using (var doc = new NPOI.XWPF.UserModel.XWPFDocument(File.OpenRead(Path.Combine(SiteHost.Root, "temp", exam + "_质量分析.docx"))))
                    Assert.Contains("平均分：72.50", string.Join("|", doc.Paragraphs.Select(p => p.Text)));
            }
            finally { edition("InternatedUnregistered"); }
            // Back in the other edition, the line-graph handler answers nothing even with data
            // seeded under its session key.
            Assert.Equal("", SiteHost.Instance.Run(teacher.Concat(new object[] { "GetBrokenLineGraph", "[50,70]" }).ToArray(), new[] { "handler:Web.GetBrokenLineGraph?totalscore=100&title=t" })[0]); // no chart in this edition
        }
    }
}
