/*
 * Exercises paper schemes and the papers made from them end to end through SiteHost. Each test
 * first builds a knowledge point with audited single-choice problems. It then drives the scheme
 * and paper web methods, the Web.ExamSlu1 handler and pages in the hosted site, checking both the
 * JSON answers and the database rows. Schemes are saved with id 0 and the returned data id is
 * reused for later updates, views and deletes, so the calls within a test must run in this order.
 * Sessions are key/value arrays: Admin holds the rights, Teacher only a user id, and an empty
 * array stands for a logged-out visitor.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.JudgeTests;
using static Tests.LoginTests;

namespace Tests
{
    /// <summary>Paper schemes (组卷方案), the papers generated from them and their Word download.</summary>
    public class SchemeTests
    {
        /// <summary>
        /// Pulls the integer after "data": out of a JSON reply, such as the new id of a saved
        /// scheme; a reply without a numeric data field makes the parse throw.
        /// </summary>
        private static int Data(string reply) { return int.Parse(Regex.Match(reply, "\"data\":(\\d+)").Groups[1].Value); }

        /// <summary>
        /// A session with a user id and no user type, used to show that scheme management and paper
        /// generation are refused without the matching right.
        /// </summary>
        private static readonly object[] Teacher = { "userId", 999 };

        /// <summary>A KP holding n audited single-choice problems of difficulty 0.5 (一般), made through the problem library.</summary>
        private static int KPWithProblems(int n)
        {
            // The point is inserted directly, and its id is passed as kpids to every saved problem
            // so the problems fall under it.
            var kp = Scalar("INSERT INTO \"KP\" (\"ParentKPID\", \"KPCode\", \"KPName\", \"FullPath\") VALUES (0, 'S', '统计', '0') RETURNING \"Id\"");
            // Each problem is posted through the library's form handler as Admin with difficulty
            // 0.5, type 1 and answer A; the index in the content keeps the n problems distinct.
            for (int i = 0; i < n; i++)
                SiteHost.Instance.Run(Admin, Handler("Web.probSave?type=form", "diff=0.5&probTypeId=1&kpids=" + kp + "&objectAnswer=A&probContent=" + Uri.EscapeDataString("<p>统计题" + i + "</p>")));
            // Rebuilds the new problems' ids as the n highest Problem ids, e.g. with max 41 and n
            // 3 it yields 41, 40, 39; this holds only while nothing else inserts problems between
            // the saves and this query.
            var ids = Enumerable.Range(0, n).Select(i => Scalar("SELECT max(\"Id\") FROM \"Problem\"") - i).ToArray();
            // All n problems are approved together in one call.
            SiteHost.Instance.Run(Admin, Call("Problib.AuditProblem", new { probIds = ids, pass = true }));
            return kp;
        }

        /// <summary>
        /// Builds, without running, the quick-scheme save call: id 0 creates a scheme and any other
        /// id updates it. Difficulty [0,100,0] puts every problem in the middle band, and typeRange
        /// [1, count, 5] asks for count problems of type 1 at 5 points each, so count 2 gives the
        /// 10-point paper the later checks expect.
        /// </summary>
        private static string[] Quick(int id, string name, int kp, int count)
        {
            return Call("Scheme.UpdateScheme_QUICK", new { param = new { id, name }, data = new { wrong = false, vague = false, score = 10, difficulty = new[] { 0, 100, 0 }, kpids = new[] { kp }, typeRange = new[] { new[] { 1, count, 5 } } } });
        }

        /// <summary>
        /// GETs the ExamSlu1 handler with the given query in the given session and returns its only
        /// output.
        /// </summary>
        private static string ExamSlu1(object[] session, string query) { return SiteHost.Instance.Run(session, Handler("Web.ExamSlu1?" + query, null))[0]; }

        [Fact]
        public void SchemesAreKeptShownUpdatedAndDeleted()
        {
            // Two problems are exactly what each scheme below asks for.
            var kp = KPWithProblems(2);
            // The three schemes are saved in one Run, each with id 0; the NORMAL typeRange
            // [1,0,2,0,5] reads as type 1, none hard, two middle, none easy, 5 points each, as the
            // breakdown shown later confirms.
            var r = SiteHost.Instance.Run(Admin, Quick(0, "快速", kp, 2),
                Call("Scheme.UpdateScheme_NORMAL", new { param = new { id = 0, name = "普通" }, data = new { kpids = new[] { kp }, typeRange = new[] { new[] { 1, 0, 2, 0, 5 } }, wrong = false } }),
                Call("Scheme.UpdateScheme_PRO", new { param = new { id = 0, name = "专业" }, data = new { accuracy = 0.9, kppriority = true, difficulty = new[] { 0, 100, 0 }, kpRange = new object[] { new object[] { kp, new[] { 1 }, 100 } }, typeRange = new object[] { new[] { 1, 2, 5 } }, wrong = true } }));
            // Each reply's data is the new scheme id, in call order.
            int quick = Data(r[0]), normal = Data(r[1]), pro = Data(r[2]);
            // Reads two schemes back and renames the quick one. It then tries to rename that
            // scheme to the normal scheme's name, and finally lists quick schemes (type 3).
            r = SiteHost.Instance.Run(Admin, Call("Scheme.GetScheme", new { id = pro }), Call("Scheme.GetScheme", new { id = normal }), Quick(quick, "快速二", kp, 2), Quick(quick, "普通", kp, 2),
                Call("Scheme.GetSchemeList", new { type = "3", keyword = "", pagesize = 10, pageindex = 1 }));
            // The professional scheme reports type 1 and returns its settings exactly as saved.
            Assert.Contains("\"type\":1,\"data\":{\"accuracy\":0.9,\"kppriority\":true,\"difficulty\":[0,100,0],\"kpRange\":[[" + kp + ",[1],100]],\"typeRange\":[[1,2,5]],\"wrong\":true}", r[0]);
            Assert.Contains("\"typeRange\":[[1,0,2,0,5]]", r[1]);
            Assert.Contains("\"ok\":true", r[2]);
            // A name already taken by another scheme is refused.
            Assert.Contains("\"ok\":false", r[3]);
            // The listed time must match the stored CreatedTime to the minute; SiteHost.Scalar is
            // used because this query answers text.
            Assert.Contains("\"name\":\"快速二\",\"type\":{\"txt\":\"快速组卷\",\"val\":3},\"creator\":\"系统管理员\",\"time\":\"" + SiteHost.Scalar("SELECT to_char(\"CreatedTime\", 'YYYY-MM-DD HH24:MI') FROM \"PaperParamBasic\" WHERE \"Id\" = " + quick), r[4]);

            // The show view is checked per scheme kind. The professional one shows its accuracy
            // and no uses yet. The normal one shows its level breakdown with 2 × 5 points. The
            // quick one shows 2 problems of 5 points totalling 10.
            Assert.Contains("\"SolutionName\":\"专业\",\"ParamType\":\"专业组卷\",\"UsedTimes\":\"0\",\"Accuracy\":\"0.9\",\"probtypeCountValue\":\"单选题:&nbsp;&nbsp;共2题", ExamSlu1(Admin, "method=show&papertype=&id=" + pro));
            Assert.Contains("\"kps\":\"统计<br />\",\"problmeTypeAndDiff\":[{\"probTypeName\":\"单选题\",\"hard\":\"0\",\"general\":\"2\",\"easy\":\"0\",\"value\":\"2 × 5'\"}]", ExamSlu1(Admin, "method=show&id=" + normal));
            Assert.Contains("\"probType\":[{\"probTypeName\":\"单选题\",\"value\":\"5\",\"count\":\"2\",\"total\":\"10\"}]", ExamSlu1(Admin, "method=show&id=" + quick));
            Assert.Contains("\"name\":\"快速二\",\"type\":\"快速组卷\"", ExamSlu1(Admin, "method=showPaperParamList&pageNum=1&rowsPerPage=50"));
            // The page markup is flattened onto one line so the regex can span the table row; the
            // date is matched only by its four-digit year.
            Assert.Matches("普通</label></td><td>普通组卷</td><td>系统管理员</td><td>\\d{4}-", SiteHost.Instance.Run(Admin, new[] { "page:CreateUniPaper.aspx" })[0].Replace("\n", ""));

            // An empty session is refused by the web method, the handler and the problem viewer,
            // each in its own reply format.
            Assert.Contains("LoginTimeout", SiteHost.Instance.Run(new object[0], Quick(quick, "x", kp, 1))[0]);
            Assert.Equal("{\"result\":\"登录已失效\"}", ExamSlu1(new object[0], "method=show&id=" + quick));
            Assert.Contains("\"msg\":\"登录已失效\"", SiteHost.Instance.Run(new object[0], Handler("Web.showPaperProbems?method=ShowAllProblems&paperId=1", null))[0]);
            // Teacher is refused both the update and the delete; only the Admin delete below
            // succeeds.
            r = SiteHost.Instance.Run(Teacher, Quick(quick, "x", kp, 1), Call("Scheme.DeleteItem", new { type = "param", id = quick }));
            Assert.Contains("\"msg\":\"没有管理组卷方案的权限\"", r[0]);
            Assert.Contains("\"msg\":\"没有管理组卷方案的权限\"", r[1]);
            Assert.Contains("\"ok\":true", SiteHost.Instance.Run(Admin, Call("Scheme.DeleteItem", new { type = "param", id = quick }))[0]);
            // The handler's delete takes the scheme id behind the paperParam_del_ prefix.
            Assert.Equal("{\"result\":\"删除成功\"}", ExamSlu1(Admin, "method=delete&id=paperParam_del_" + normal));
            // Of the three schemes only the professional one is left.
            Assert.Equal(1, Scalar("SELECT count(*) FROM \"PaperParamBasic\" WHERE \"Id\" IN (" + quick + "," + normal + "," + pro + ")"));
        }

        [Fact]
        public void PapersAreGeneratedListedShownDownloadedAndDeleted()
        {
            // Three problems are enough for the 2-problem scheme but not for the 4-problem one.
            var kp = KPWithProblems(3);
            var scheme = Data(SiteHost.Instance.Run(Admin, Quick(0, "生成", kp, 2))[0]);
            var big = Data(SiteHost.Instance.Run(Admin, Quick(0, "太多", kp, 4))[0]);
            // The first call makes two papers from the scheme (the list later shows the name with
            // suffix 2); the second fails because only three matching problems exist, as its
            // message states.
            var r = SiteHost.Instance.Run(Admin, Call("Scheme.CreatePaper", new { name = "月考", paramId = scheme, count = 2 }), Call("Scheme.CreatePaper", new { name = "x", paramId = big, count = 1 }));
            Assert.Contains("\"ok\":true", r[0]);
            Assert.Contains("\"msg\":\"符合方案的一般单选题只有3道，不足4道\"", r[1]);
            // The handler makes a third paper from the same scheme, while Teacher lacks the
            // generation right.
            Assert.Equal("{\"result\":\"创建成功\"}", ExamSlu1(Admin, "method=createPaper&name=周考&sluId=" + scheme + "&papersCount=1"));
            Assert.StartsWith("{\"result\":\"创建失败！失败原因：没有权限：按方案生成试卷\"", ExamSlu1(Teacher, "method=createPaper&name=y&sluId=" + scheme + "&papersCount=1"));
            // The highest Paper id is taken as the last paper, the one the handler just made.
            var paper = Scalar("SELECT max(\"Id\") FROM \"Paper\"");
            // That paper holds the scheme's two problems with none repeated.
            Assert.Equal(2, Scalar("SELECT count(DISTINCT \"ProblemId\") FROM \"PaperDetails\" WHERE \"PaperID\" = " + paper));

            // Paper-list type 1 with the keyword finds the handler-made paper as scheme-generated.
            Assert.Contains("\"name\":\"周考\",\"type\":{\"txt\":\"方案生成\",\"val\":1}", SiteHost.Instance.Run(Admin, Call("Scheme.GetPaperList", new { type = "1", keyword = "考", pagesize = 10, pageindex = 1 }))[0]);
            Assert.Contains("\"name\":\"月考2\",\"paperType\":\"方案生成\",\"author\":\"系统管理员\",\"PaperScore\":\"10\"", ExamSlu1(Admin, "method=showPapers&pageNum=1&rowsPerPage=50&type=-1"));
            Assert.Contains("\"PaperScore\":\"10\",\"PaperParamSluName\":\"生成\",\"PaperParamSluId\":\"" + scheme + "\"", ExamSlu1(Admin, "method=showPaper&id=" + paper));
            // All three papers count as uses of the scheme.
            Assert.Contains("\"UsedTimes\":\"3\"", ExamSlu1(Admin, "method=show&id=" + scheme));
            // The paper's second problem carries difficulty 0.5 with its level text and the
            // knowledge point's path.
            Assert.Matches("\"innerindex\":2,.*统计题.*\"difficulty\":0.5,\"difficultyText\":\"一般\",\"kpids\":\"\\d+\",\"kpath\":\"统计\"", SiteHost.Instance.Run(Admin, Handler("Web.showPaperProbems?method=ShowAllProblems&paperId=" + paper, null))[0]);

            // The download page writes a .doc into the site's temp folder and names it in its
            // output; the file's first four bytes are compared with the expected header bytes.
            var download = SiteHost.Instance.Run(Admin, new[] { "page:ExamSlu.aspx?action=download&type=0&printType=1&id=" + paper })[0];
            var file = Regex.Match(download, "/temp/(\\w+\\.doc)").Groups[1].Value;
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, File.ReadAllBytes(Path.Combine(SiteHost.Root, "temp", file)).Take(4));
            // Through the full pipeline, the handler and the temp file both answer 200 with the
            // Word content type; Equal also requires that nothing was captured as body text.
            Assert.Equal("200\napplication/msword\n", SiteHost.Instance.Get("Handlers/PaperDownloader.ashx", "type=1&printType=1&id=" + paper, true));
            Assert.Equal("200\napplication/msword\n", SiteHost.Instance.Get("temp/" + file, "", true));

            // A combined paper referring to the last paper id, inserted directly so that deleting
            // type uni can be checked.
            var uni = Scalar("INSERT INTO \"UniPaper\" (\"PapersCollection\") VALUES ('" + paper + "') RETURNING \"Id\"");
            // The deletes assume the three papers have consecutive ids paper - 2, paper - 1 and
            // paper; the final count of zero holds only if they do.
            r = SiteHost.Instance.Run(Admin, Call("Scheme.DeleteItem", new { type = "paper", id = paper }), Call("Scheme.DeleteItem", new { type = "uni", id = uni }), Call("Scheme.DeleteItem", new { type = "paper", id = paper - 2 }));
            Assert.Contains("\"ok\":true", r[0]);
            Assert.Contains("\"ok\":true", r[1]);
            // The handler's delete takes the paper id behind the paper_del_ prefix.
            Assert.Equal("{\"result\":\"删除成功\"}", ExamSlu1(Admin, "method=delete&id=paper_del_" + (paper - 1)));
            // No paper of the scheme and no combined paper may remain, so the sum of both counts
            // must be zero.
            Assert.Equal(0, Scalar("SELECT count(*) FROM \"Paper\" WHERE \"PaperParamID\" = " + scheme) + Scalar("SELECT count(*) FROM \"UniPaper\" WHERE \"Id\" = " + uni));
        }
    }
}
