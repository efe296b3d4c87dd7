/*
 * Runs classic judging end to end against the hosted site. Exam writes a problem, an exam and
 * submitted answer sheets straight into the database, then ends the exam through its handler.
 * Page, PostBack and Callback replay WebForms requests from a previous page's HTML, and Post calls
 * handlers, all through SiteHost with a session array such as Admin or one built by Teacher. The
 * tests cover starting and marking whole sheets, batch scores that disagree, set-up and opening,
 * sharing sheets out, and scores a group sends to leader and expert. Each result is checked in the
 * tables.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.LoginTests;

namespace Tests
{
    /// <summary>Classic judging of answer sheets the tests write: start, mark, scores, set-up, allocation, stop.</summary>
    public class JudgeTests
    {
        /// <summary>
        /// Converts SiteHost.Scalar's result to int. By Convert's rules, a null reference gives 0
        /// rather than throwing.
        /// </summary>
        internal static int Scalar(string sql) { return Convert.ToInt32(SiteHost.Scalar(sql)); }

        /// <summary>
        /// The state every sheet Exam inserts is given, cast from the enum to the column's integer.
        /// </summary>
        private static readonly int Submitted = (int)BELDARIO.Exam.Enum.Enum_ExamState.Submitted;

        /// <summary>
        /// A teacher session in Admin's key/value layout. The user name is t followed by the id.
        /// </summary>
        internal static object[] Teacher(int id) { return new object[] { "userName", "t" + id, "userId", id, "userType", "教师" }; }

        /// <summary>
        /// Inserts a teacher with type 0 and Active_Flag 0, the flag the login test uses for a
        /// usable account. The real name is the name plus the suffix the pages show, and the new id
        /// is returned.
        /// </summary>
        internal static int NewTeacher(string name) { return Scalar("INSERT INTO \"UserInfo\" (\"UserName\", \"RealName\", \"Type\", \"Active_Flag\") VALUES ('" + name + "', '" + name + "老师', 0, 0) RETURNING \"Id\""); }

        /// <summary>An exam ended through the site (judge mode 1 whole sheets, 2 batches) with sheets each holding one answered 10-point short-answer problem.</summary>
        internal static int Exam(string name, int mode, int sheets)
        {
            // Saves the problem through the site's own form handler: difficulty 0.5, type 5, no
            // knowledge points, with answer and content URL-escaped.
            SiteHost.Instance.Run(Admin, Handler("Web.probSave?type=form", "diff=0.5&probTypeId=5&kpids=&objectAnswer=" + Uri.EscapeDataString("要点") + "&probContent=" + Uri.EscapeDataString("<p>简述" + name + "</p>")));
            // The highest Problem id is taken as the one just saved. This holds because tests
            // never run in parallel.
            var problem = Scalar("SELECT max(\"Id\") FROM \"Problem\"");
            // The exam lists cast each exam's paper type: exams other tests wrote bare get the one every exam made by the program has.
            SiteHost.Scalar("UPDATE \"Exams\" SET \"PaperType\" = 1 WHERE \"PaperType\" IS NULL");
            // The exam's window lies far ahead, and it starts as Current with the given judge mode
            // and a 0.2 threshold rate.
            var exam = Scalar("INSERT INTO \"Exams\" (\"ExamName\", \"ExamStartTime\", \"ExamEndTime\", \"ExamMode\", \"PaperType\", \"ExamState\", \"JudgeMode\", \"ThreSholdRate\") VALUES ('"
                + name + "', '2098-01-01', '2099-01-01', 0, 1, " + (int)BELDARIO.Exam.Enum.Enum_ExamState.Current + ", " + mode + ", 0.2) RETURNING \"Id\"");
            // Each sheet gets person number P00 plus its index, so sheet 0 is P000. The CTE
            // inserts the sheet and its single subjective detail together: problem index 1, type
            // 5, worth 10, with the same student answer.
            for (int i = 0; i < sheets; i++)
                Scalar("WITH s AS (INSERT INTO \"AnswerSheet\" (\"ExamID\", \"ExamState\", \"PersonNumber\") VALUES (" + exam + ", " + Submitted + ", 'P00" + i + "') RETURNING \"Id\") INSERT INTO \"AnswerSheetDetail\" (\"AnswerSheetID\", "
                    + "\"ProblemID\", \"ProblemIndex\", \"ProblemTypeID\", \"IsObject\", \"ProblemScore\", \"StudentObjectAnswer\") SELECT \"Id\", " + problem + ", 1, 5, false, 10, '学生答案' FROM s RETURNING \"Id\"");
            // The exam is ended by the handler rather than by SQL. The helper fails at once if the
            // handler does not report success.
            Assert.Contains("结束考试成功", Post(Admin, "Web.ExamMgrAshx?method=close&id=" + exam, null));
            return exam;
        }

        /// <summary>
        /// Runs one page request with an optional form body and returns the first response.
        /// </summary>
        internal static string Page(object[] session, string page, string form = null) { return SiteHost.Instance.Run(session, new[] { "page:" + page, form })[0]; }

        /// <summary>Posts the page back with its hidden fields and the given ones.</summary>
        internal static string PostBack(object[] session, string page, string prev, params string[] fields)
        {
            // SiteHost.Form builds the body from prev's hidden fields plus the given fields,
            // passed as name, value pairs.
            return Page(session, page, SiteHost.Form(prev, fields));
        }

        /// <summary>The page's client callback CallServer(arg), as WebForm_DoCallback posts it.</summary>
        internal static string Callback(object[] session, string page, string prev, string arg)
        {
            // Sending __CALLBACKID as __Page with the argument as __CALLBACKPARAM makes the page
            // answer its callback instead of a normal postback.
            return PostBack(session, page, prev, "__CALLBACKID", "__Page", "__CALLBACKPARAM", arg);
        }

        /// <summary>
        /// A handler request with an optional form body. Only the first response is returned.
        /// </summary>
        internal static string Post(object[] session, string handler, string form) { return SiteHost.Instance.Run(session, Handler(handler, form))[0]; }

        [Fact]
        public void WholeSheetsAreStartedMarkedAndStopped()
        {
            var exam = Exam("整份批阅考试", 1, 2);
            // min and max pick the first and second sheets inserted.
            var sheets = new[] { Scalar("SELECT min(\"Id\") FROM \"AnswerSheet\" WHERE \"ExamID\" = " + exam), Scalar("SELECT max(\"Id\") FROM \"AnswerSheet\" WHERE \"ExamID\" = " + exam) };
            var list = Page(Admin, "JudgeExam_DetailView.aspx");
            Assert.Contains("整份批阅考试", list);
            // Cuts the exam's row from its bold name to its start button, so the task line is
            // checked in that row only.
            var row = Regex.Match(list, "整份批阅考试</b>.*?StartBtn", RegexOptions.Singleline).Value;
            Assert.Contains("我的任务：", row);
            Assert.Contains("整份批阅考试", PostBack(Admin, "JudgeExam_DetailView.aspx", list, "__EVENTTARGET", "JudgeStateSelect", "JudgeStateSelect", "Start"));
            // The button name depends on the row's position in the list, so it is read from the
            // HTML.
            var button = Regex.Match(list, "整份批阅考试</b>.*?name=\"(ListView1\\$ctl\\d+\\$StartBtn)\"", RegexOptions.Singleline).Groups[1].Value;
            var start = PostBack(Admin, "JudgeExam_DetailView.aspx", list, button, "开始批阅");
            // The first start opens the first sheet's detail page.
            Assert.Contains("JudgeDetail.aspx?sheetid=" + sheets[0] + "&examid=" + exam, start);

            var detail = Page(Admin, "JudgeDetail.aspx?sheetid=" + sheets[0] + "&examid=" + exam);
            Assert.Contains("简述整份批阅考试", detail);
            Assert.Contains("学生答案", detail);
            // The exam name still shows with EXAMID_PROFESSIONAL set to 0 in the session.
            Assert.Contains("lbl_ExamName\">整份批阅考试<", Page(Admin.Concat(new object[] { "EXAMID_PROFESSIONAL", 0 }).ToArray(), "JudgeDetail.aspx?sheetid=" + sheets[0] + "&examid=" + exam));
            // Choosing 7 in the first item's score list posts back at once and saves the mark.
            var marked = PostBack(Admin, "JudgeDetail.aspx?sheetid=" + sheets[0] + "&examid=" + exam, detail, "__EVENTTARGET", "DataList1$ctl00$ddlJudge", "DataList1$ctl00$ddlJudge", "7");
            Assert.Contains("本次打了7分", marked);
            Assert.Equal(7, Scalar("SELECT \"Score\" FROM \"AnswerSheetDetail\" WHERE \"AnswerSheetID\" = " + sheets[0]));
            // Marking the sheet's only item moves PaperJudgeState to 2.
            Assert.Equal(2, Scalar("SELECT \"PaperJudgeState\" FROM \"AnswerSheet\" WHERE \"Id\" = " + sheets[0]));

            // Starting again goes to the sheet list holding the sheet already marked.
            Assert.Contains("JudgeSheet.aspx?mySheetIds=" + sheets[0] + "&examid=" + exam, PostBack(Admin, "JudgeExam_DetailView.aspx", list, button, "开始批阅"));
            var mine = Page(Admin, "JudgeSheet.aspx?mySheetIds=" + sheets[0] + "&examid=" + exam);
            // Person numbers are masked after two characters, so P000 shows as P0**.
            Assert.Contains("P0**", mine);
            // Fetching another sheet from that list opens the second sheet.
            Assert.Contains("JudgeDetail.aspx?sheetid=" + sheets[1], PostBack(Admin, "JudgeSheet.aspx?mySheetIds=" + sheets[0] + "&examid=" + exam, mine, "__EVENTTARGET", "ReGetSheet_LnkBtn"));

            SiteHost.Scalar("UPDATE \"AnswerSheetDetail\" SET \"StudentSubjectAnswer\" = 'file-bytes', \"StudentSubjectFileName\" = 'a.txt', \"StudentSubjectFileType\" = 'text/plain' WHERE \"AnswerSheetID\" = " + sheets[1]);
            // GETACTUALANSWER serves back an answer stored as file bytes. It is checked once with
            // a .txt name and again with a name that has no extension.
            var file = Page(Admin, "JudgeDetail.aspx?CommandName=GETACTUALANSWER&CommandArgument=" + Scalar("SELECT \"Id\" FROM \"AnswerSheetDetail\" WHERE \"AnswerSheetID\" = " + sheets[1]));
            Assert.Contains("file-bytes", file);
            SiteHost.Scalar("UPDATE \"AnswerSheetDetail\" SET \"StudentSubjectFileName\" = 'a' WHERE \"AnswerSheetID\" = " + sheets[1]);
            Assert.Contains("file-bytes", Page(Admin, "JudgeDetail.aspx?CommandName=GETACTUALANSWER&CommandArgument=" + Scalar("SELECT \"Id\" FROM \"AnswerSheetDetail\" WHERE \"AnswerSheetID\" = " + sheets[1])));

            // The examid value carries the text examid before the id. Without a session, stop
            // answers 0. With Admin it answers 100 and JudgeState becomes 6.
            Assert.Equal("0", Post(new object[0], "Web.StopJudgeHandler?examid=examid" + exam + "&method=stop", null));
            Assert.Equal("100", Post(Admin, "Web.StopJudgeHandler?examid=examid" + exam + "&method=stop", null));
            Assert.Equal(6, Scalar("SELECT \"JudgeState\" FROM \"Exams\" WHERE \"Id\" = " + exam));
            // Subjective and total scores both equal the single mark of 7.
            Assert.Equal("7/7", SiteHost.Scalar("SELECT \"SubjectiveScore\" || '/' || \"TotalScore\" FROM \"AnswerSheet\" WHERE \"Id\" = " + sheets[0]));
            Assert.Contains("登录已失效", Page(new object[0], "JudgeExam.aspx"));
        }

        [Fact]
        public void BatchScoresThatDifferGoToTheExpertsAndHoldTheStop()
        {
            var exam = Exam("分题批阅考试", 2, 1);
            var asd = Scalar("SELECT d.\"Id\" FROM \"AnswerSheetDetail\" d JOIN \"AnswerSheet\" s ON s.\"Id\" = d.\"AnswerSheetID\" WHERE s.\"ExamID\" = " + exam);
            var other = NewTeacher("b1");
            // Posts the exam's start link on JudgeExam.aspx, then loads JudgeDetail.aspx in the
            // same session, joining both responses. The exam's name may sit in a th or a td cell.
            Func<object[], string> start = session =>
            {
                var list = Page(session, "JudgeExam.aspx");
                var form = SiteHost.Form(list, "__EVENTTARGET", Regex.Match(list, "分题批阅考试</t[hd]>.*?__doPostBack\\(&#39;(GridView1\\$ctl\\d+\\$StartBtn)&#39;", RegexOptions.Singleline).Groups[1].Value);
                return string.Join("\n", SiteHost.Instance.Run(session, new[] { "page:JudgeExam.aspx", form }, new[] { "page:JudgeDetail.aspx" }));
            };
            var first = start(Admin);
            Assert.Contains("JudgeDetail.aspx", first);
            // With one sheet of one item, nothing is done, one item is being judged and none is
            // waiting.
            Assert.Contains("已经完成：0", first);
            Assert.Contains("正在批阅：1", first);
            Assert.Contains("待批阅：0", first);
            // While the only item is out, stop answers 1.
            Assert.Equal("1", Post(Admin, "Web.StopJudgeHandler?examid=examid" + exam + "&method=stop", null));
            Assert.Contains("JudgeDetail.aspx", start(Teacher(other)));
            // The batch detail page takes the exam and the items to judge from the session.
            // WILLJUDGE_IDS is JSON of detail ids with their judging round.
            var batch = Page(Admin.Concat(new object[] { "EXAMID_PROFESSIONAL", exam, "WILLJUDGE_IDS", "[{\"ID\":" + asd + ",\"JudgeTimes\":1}]" }).ToArray(), "JudgeDetail.aspx");
            Assert.Contains("简述分题批阅考试", batch);
            Assert.Contains("下一组答题", batch);
            // A score without a session fails.
            Assert.Equal("fail", Post(new object[0], "Web.JudgeScoreHandler", "JudgeMode=2&DetailID=" + asd + "&Score=3&JudgeTimes=1"));
            Assert.Equal("succed", Post(Admin, "Web.JudgeScoreHandler", "JudgeMode=2&DetailID=" + asd + "&Score=3&JudgeTimes=1"));
            // Rounds scoring 3 and 8 differ by 5 of the item's 10 points, above the exam's 0.2
            // threshold rate, so one expert task appears.
            Assert.Equal("succed", Post(Teacher(other), "Web.JudgeScoreHandler", "JudgeMode=2&DetailID=" + asd + "&Score=8&JudgeTimes=2"));
            Assert.Equal("1", Post(Admin, "Web.JudgeSetHandler?method=getExpertTaskCount&examid=" + exam, null));
            // With that expert task open, the stop call, sent here without a method, answers 2.
            Assert.Equal("2", Post(Admin, "Web.StopJudgeHandler?examid=examid" + exam, null));
        }

        [Fact]
        public void JudgesAreSetAndTheExamOpened()
        {
            var exam = Exam("批阅设置考试", 1, 1);
            int a = NewTeacher("s1"), b = NewTeacher("s2");
            var set = "Web.JudgeSetHandler?examid=" + exam + "&method=";
            // checkConfig without a session fails.
            Assert.Equal("fail", Post(new object[0], set + "checkConfig", null));
            // A threshold of 30 percent is stored in the system setting as 0.3.
            Assert.Equal("ok", Post(Admin, set + "threshold", "thresholdValue=30"));
            Assert.Equal("0.3", SiteHost.Scalar("SELECT \"Value\" FROM \"SystemSetting\" WHERE \"Name\" = 'JUDGE_THRESHOLDRATE'"));
            // The JudeMode key is sent as spelled. General judges a and b plus expert b give three
            // allocation rows, one per teacher and role, and the trailing comma adds none.
            Assert.Equal("ok", Post(Admin, set + "SaveJudgers", "JudeMode=2&generalGroupJuderIDs=" + a + "," + b + ",&expertGroupJudgerIDs=" + b));
            Assert.Equal(3, Scalar("SELECT COUNT(*) FROM \"JudgerAllocate\" WHERE \"ExamID\" = " + exam));
            // The exam has no objective items, so both automatic counts are 0.
            Assert.Equal("{\"auto_total\":\"0\",\"auto_done\":\"0\"}", Post(Admin, set + "GetObjJudgePercent", null));
            Assert.Equal("ok", Post(Admin, set + "MRQ_notfullright", "mrq_NFR_value=1&analyseNotAllRight=2&IsRejudge=true"));
            Assert.Equal("ok", Post(Admin, set + "checkKpHasAllAllocated", null));
            SiteHost.Instance.Setting("Web.asmx", "SystemInfo.Version", "Professional");
            // Opening is run with the version setting at Professional. finally restores the
            // setting, so later tests see it even if the assert fails.
            try { Assert.Equal("ok", Post(Admin, set + "openJudgeObject", "AllowMaxDiffRate=0.1")); }
            finally { SiteHost.Instance.Setting("Web.asmx", "SystemInfo.Version", "InternatedUnregistered"); }
            // Opening moves JudgeState to 5.
            Assert.Equal(5, Scalar("SELECT \"JudgeState\" FROM \"Exams\" WHERE \"Id\" = " + exam));

            // One session lists the expert judges that can be chosen (jtype 3), sets a as one,
            // then asks for a rejudge.
            var r = SiteHost.Instance.Run(Admin, Call("Judge.GetSelectingJudger", new { exid = exam, jtype = 3 }), Call("Judge.SetJudger", new { exid = exam, tids = new[] { a }, jtype = 3 }), Call("Judge.Rejudge", new { examId = exam }));
            // In the list taken before SetJudger, b is shown and a is not.
            Assert.Contains("\"id\":" + b + ",\"name\":\"s2\",\"realName\":\"s2老师\",\"show\":true", r[0]);
            Assert.Contains("\"id\":" + a + ",\"name\":\"s1\",\"realName\":\"s1老师\",\"show\":false", r[0]);
            Assert.Contains("\"ok\":true", r[1]);
            Assert.Contains("\"ok\":true", r[2]);
            Assert.Contains("s1老师", Page(Admin, "JudgerTeacherList.aspx?examid=" + exam + "&judgemode=2"));
            var page = Page(Admin, "JudgeSet.aspx?id=" + exam);
            Assert.Contains("批阅设置考试", page);
            // Pressing allocate re-renders with the reallocate label and gives out the single
            // sheet, so the task sizes sum to 1.
            Assert.Contains("重新分配", PostBack(Admin, "JudgeSet.aspx?id=" + exam, page, "btnAllocate", "分配任务"));
            Assert.Equal(1, Scalar("SELECT SUM(\"TaskSize\") FROM \"JudgerAllocate\" WHERE \"ExamID\" = " + exam));
        }

        [Fact]
        public void PagesAreSharedOutEvenly()
        {
            var exam = Exam("分配考试", 1, 7);
            int a = NewTeacher("a1"), b = NewTeacher("a2"), c = NewTeacher("a3");
            var m = "Web.ManualJudgeProgressHandler?EXAMID=" + exam + "&METHOD=";
            // Without a session the size query answers an empty string.
            Assert.Equal("", Post(new object[0], m + "GetUnAllocatedSize", null));
            Assert.Equal("7", Post(Admin, m + "GetUnAllocatedSize", null));
            // Seven sheets over three teachers is 2 each with 1 left over, and the first teacher
            // takes the extra: 3, 2, 2. The call answers 100.
            Assert.Equal("100", Post(Admin, m + "AddJudger_AVG", "teacherIds=" + a + "," + b + "," + c + "&unallocatedSize=7"));
            Assert.Equal("3,2,2", string.Join(",", new[] { a, b, c }.Select(x => Scalar("SELECT \"TaskSize\" FROM \"JudgerAllocate\" WHERE \"UserID\" = " + x))));
            // The remaining calls pin the answer codes: 90 for a with nothing unallocated, ok for
            // resizing, 98 for b with 5, and error for an empty teacher list.
            Assert.Equal("90", Post(Admin, m + "AddJudger_AVG", "teacherIds=" + a + "&unallocatedSize=0"));
            Assert.Equal("ok", Post(Admin, m + "DecreaseSize", "USERID=" + a + "&SIZE=1"));
            Assert.Equal("98", Post(Admin, m + "AddJudger_AVG", "teacherIds=" + b + "&unallocatedSize=5"));
            Assert.Equal("error", Post(Admin, m + "AddJudger_AVG", "teacherIds=&unallocatedSize=0"));
            Assert.Equal("ok", Post(Admin, m + "IncreaseSize", "USERID=" + c + "&SIZE=1"));
            // No sheet is marked yet, so every done size is 0.
            Assert.Equal("{\"" + a + "\":0,\"" + b + "\":0,\"" + c + "\":0}", Post(Admin, m + "GetDoneSizes", null));
            Assert.Equal("[]", Post(Admin, m + "GetOnlineJudger", null));
            // a already has an allocation, so a is not offered again.
            Assert.DoesNotContain("\"Id\":" + a + ",", Post(Admin, m + "GetAddibleTeacher", null));
            Assert.Contains("a3老师", Page(Admin, "JudgeAllocate.aspx?ExamID=" + exam));
            Assert.Contains("a2老师", Page(Admin, "JudgerTaskSize.aspx?examid=" + exam));

            // A teacher may start judging but sees neither the end link nor the settings link,
            // which Admin's page has.
            var teacher = Page(Teacher(a), "JudgeExam.aspx");
            Assert.Contains("开始批阅", teacher);
            Assert.DoesNotContain("结束批阅", teacher);
            Assert.DoesNotContain(">设置</a>", teacher);
            Assert.Contains("结束批阅", Page(Admin, "JudgeExam.aspx"));
        }

        [Fact]
        public void GroupScoresApartBecomeAmbiguousForTheLeaderAndExpert()
        {
            var exam = Exam("分组批阅考试", 1, 2);
            // min and max detail ids: each sheet holds one item.
            var asds = new[] { "min", "max" }.Select(f => Scalar("SELECT " + f + "(d.\"Id\") FROM \"AnswerSheetDetail\" d JOIN \"AnswerSheet\" s ON s.\"Id\" = d.\"AnswerSheetID\" WHERE s.\"ExamID\" = " + exam)).ToArray();
            int a = NewTeacher("g1"), b = NewTeacher("g2");
            // Scores through the new path as a first-round judge (judgerType 1), with two judges
            // per item. totalTimesOnRoeund1 is sent as spelled.
            Func<int, int, int, string> score = (user, asd, s) => Post(Teacher(user), "Web.JudgeScoreHandler", "isNewVersion=true&examid=" + exam + "&asdid=" + asd + "&judgerType=1&totalTimesOnRoeund1=2&judgedetailid=0&Score=" + s);
            Assert.Equal("succed", score(a, asds[0], 2));
            Assert.Equal("succed", score(b, asds[0], 9));
            Assert.Equal("succed", score(a, asds[1], 5));
            Assert.Equal("succed", score(b, asds[1], 6));
            // 5 and 6 differ by 1, within 0.2 of 10, so the item takes the mean 5.5, read as 55
            // after times 10. 2 and 9 differ by 7, which leaves the first item ambiguous.
            Assert.Equal(55, Scalar("SELECT \"Score\" * 10 FROM \"AnswerSheetDetail\" WHERE \"Id\" = " + asds[1]));
            var ambiguous = Scalar("SELECT \"Id\" FROM \"AmbiguousDetails\" WHERE \"AnswerSheetDetailID\" = " + asds[0]);
            var args = "isNewVersion=true&examid=" + exam + "&asdid=" + asds[0] + "&ambiguousID=" + ambiguous + "&Score=";
            // a scores the ambiguous item as leader (judgerType 2, not arbiter), which puts it in
            // the expert pool.
            Assert.Equal("succed", Post(Teacher(a), "Web.JudgeScoreHandler", args + "4&judgerType=2&iamarbiter=false"));
            Assert.True((bool)SiteHost.Scalar("SELECT \"IsInExpertPool\" FROM \"AmbiguousDetails\" WHERE \"Id\" = " + ambiguous));
            // b scores as expert (judgerType 3), and that score of 6 becomes the item's score.
            Assert.Equal("succed", Post(Teacher(b), "Web.JudgeScoreHandler", args + "6&judgerType=3"));
            Assert.Equal(6, Scalar("SELECT \"Score\" FROM \"AnswerSheetDetail\" WHERE \"Id\" = " + asds[0]));
        }
    }
}
