/*
 * Tests group judging under the Management edition. `GroupExam` builds an exam whose one short
 * answer belongs to a judging group of two members, a leader and an expert. The tests then walk
 * the members, the leader and the expert through their judging pages in order. `Score` posts the
 * hidden fields of a judging page to the score handler, like the page's own script does.
 * `Management` switches the edition only while its delegate runs, and `GroupExam` and `Management`
 * are reused by the judging management tests.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BELDARIO.Exam.Enum;
using Xunit;
using static Tests.JudgeTests;
using static Tests.LoginTests;

namespace Tests
{
    /// <summary>Judging in groups (Management edition): members mark, the leader and the expert settle disputed answers.</summary>
    public class JudgeGroupTests
    {
        /// <summary>
        /// Pairs each form field name the handler expects with the id of the hidden field on the
        /// judging page that holds its value. Names such as `totalTimesOnRoeund1` are used exactly
        /// as they stand.
        /// </summary>
        private static readonly string[][] Fields = { new[] { "examid", "HiddenFieldExamID" }, new[] { "asdid", "HiddenFieldASDID" }, new[] { "judgerType", "HiddenFieldJudgerType" },
            new[] { "iamarbiter", "HiddenFieldIamArbiter" }, new[] { "totalTimesOnRoeund1", "HiddenFieldTotalTimesOnRound1" }, new[] { "ambiguousID", "HiddenFieldAmbiguousID" },
            new[] { "judgedetailid", "HiddenFieldJudgeDetailID" }, new[] { "isNewVersion", "HiddenFieldJudgeVersion" } };

        /// <summary>Posts JudgeDetail2's hidden fields with a score to JudgeSootHandler, as its page script does.</summary>
        private static string Score(object[] session, string page, int score)
        {
            // Reads each hidden field's value from the page. A field that is absent or has no
            // value attribute gives an empty string and is left out of the form. Values go into
            // the body as they are, without URL encoding.
            var form = Fields.Select(f => new[] { f[0], Regex.Match(page, "name=\"" + f[1] + "\" (?:value=\"([^\"]*)\")?").Groups[1].Value }).Where(f => f[1] != "").Select(f => f[0] + "=" + f[1]);
            // Returns the handler's reply text, which the tests compare with `succed`.
            return Post(session, "Web.JudgeScoreHandler", string.Join("&", form) + "&Score=" + score);
        }

        /// <summary>An exam in judging whose one short answer is in a group of two members, a leader and an expert.</summary>
        internal static int[] GroupExam(string name)
        {
            // The knowledge point is attached to the problem with the highest `Id`, which is taken
            // to be the one this exam just created.
            var exam = Exam(name, 1, 1);
            var kp = Scalar("INSERT INTO \"KP\" (\"KPName\") VALUES ('" + name + "知识点') RETURNING \"Id\"");
            SiteHost.Scalar("UPDATE \"Problem\" SET \"KPIDs\" = '" + kp + "' WHERE \"Id\" = (SELECT max(\"Id\") FROM \"Problem\")");
            // `LeastNumberOfJudgersPerASD` is set to 2, so each answer needs both members' scores.
            SiteHost.Scalar("UPDATE \"Exams\" SET \"LeastNumberOfJudgersPerASD\" = 2, \"ProficientIsArbiter\" = true WHERE \"Id\" = " + exam);
            int a = NewTeacher(name + "a"), b = NewTeacher(name + "b"), l = NewTeacher(name + "l"), p = NewTeacher(name + "p");
            var g = Scalar("INSERT INTO \"JudgeGroup\" (\"Name\", \"ExamID\", \"GroupLeaderUserID\", \"KpIDs\", \"UserIDs\") VALUES ('组一', " + exam + ", " + l + ", ARRAY[" + kp + "], ARRAY[" + a + "," + b + "]) RETURNING \"Id\"");
            SiteHost.Scalar("INSERT INTO \"JudgerAllocate\" (\"ExamID\", \"UserID\", \"JudgerType\") VALUES (" + exam + ", " + p + ", " + (int)Enum_JudgerType.Expert + ")");
            // Returned ids in order: exam, member a, member b, leader, expert, knowledge point,
            // group. Callers index the array by these positions.
            return new[] { exam, a, b, l, p, kp, g };
        }

        internal static void Management(Action run)
        {
            // Only `JudgeDetail2.aspx`'s edition is changed, and the `finally` resets it even when
            // an assertion inside `run` fails.
            SiteHost.Instance.Setting("JudgeDetail2.aspx", "SystemInfo.Version", "Management");
            try { run(); }
            finally { SiteHost.Instance.Setting("JudgeDetail2.aspx", "SystemInfo.Version", "InternatedUnregistered"); }
        }

        [Fact]
        public void MembersScoresApartAreSettledByTheLeaderAndTheExpert()
        {
            var x = GroupExam("分组批阅");
            int exam = x[0];
            var mark = "JudgeDetail2.aspx?id=" + exam + "&ptype=";
            // Before the edition change, the judging page refuses a member with its edition
            // message, although `JudgeT.aspx` already lists the link.
            Assert.Contains("请求的资源不适用当前版本", Page(Teacher(x[1]), mark + "300507"));
            var listed = "JudgeDetail2.aspx?id=" + exam + "&amp;ptype=300507";
            Assert.Contains(listed, Page(Teacher(x[1]), "JudgeT.aspx"));
            // Opening judging goes through the handler under the General edition, which is reset
            // right after the call. The exam's `JudgeState` then reads 5.
            SiteHost.Instance.Setting("Web.asmx", "SystemInfo.Version", "General");
            try { Assert.Equal("ok", Post(Admin, "Web.JudgeSetHandler?examid=" + exam + "&method=openJudgeObject", "AllowMaxDiffRate=0.2")); }
            finally { SiteHost.Instance.Setting("Web.asmx", "SystemInfo.Version", "InternatedUnregistered"); }
            Assert.Equal(5, Scalar("SELECT \"JudgeState\" FROM \"Exams\" WHERE \"Id\" = " + exam));
            Management(() =>
            {
                Assert.Contains("请求路径缺少参数", Page(Teacher(x[1]), "JudgeDetail2.aspx"));
                // Stores a file answer on the exam's answer detail so the `GETACTUALANSWER`
                // command can be checked to return its content.
                var asd = Scalar("UPDATE \"AnswerSheetDetail\" d SET \"StudentSubjectAnswer\" = 'file-bytes', \"StudentSubjectFileName\" = 'a', \"StudentSubjectFileType\" = 'text/plain' FROM \"AnswerSheet\" s WHERE s.\"Id\" = d.\"AnswerSheetID\" AND s.\"ExamID\" = " + exam + " RETURNING d.\"Id\"");
                Assert.Contains("file-bytes", Page(Teacher(x[1]), "JudgeDetail2.aspx?CommandName=GETACTUALANSWER&CommandArgument=" + asd));
                Assert.Contains(listed, Page(Teacher(x[1]), "JudgeT.aspx"));
                var first = Page(Teacher(x[1]), mark + "300507");
                Assert.Contains("学生答案", first);
                // After member a scores 2 there is nothing left for a, because the answer needs
                // one score from each member.
                Assert.Equal("succed", Score(Teacher(x[1]), first, 2));
                Assert.Contains("目前没有任务", Page(Teacher(x[1]), mark + "300507"));
                // Member b scores 9, far from a's 2. That leaves an `AmbiguousDetails` row for the
                // exam, which the leader's and the expert's lists link to.
                Assert.Equal("succed", Score(Teacher(x[2]), Page(Teacher(x[2]), mark + "300507"), 9));
                var ad = Scalar("SELECT \"Id\" FROM \"AmbiguousDetails\" WHERE \"ExamID\" = " + exam);

                Assert.Contains("JudgeGL_ASDList.aspx?id=" + exam, Page(Teacher(x[3]), "JudgeGL.aspx"));
                Assert.Contains("ptype=600801&amp;AmbiguousDetailsID=" + ad, Page(Teacher(x[3]), "JudgeGL_ASDList.aspx?id=" + exam));
                // The leader scores 4 under ptype 600801, and the leader's queue is then empty.
                Assert.Equal("succed", Score(Teacher(x[3]), Page(Teacher(x[3]), mark + "600801"), 4));
                Assert.Contains("目前没有任务", Page(Teacher(x[3]), mark + "600801"));

                Assert.Contains("JudgeP_ASDList.aspx?id=" + exam, Page(Teacher(x[4]), "JudgeP.aspx"));
                Assert.Contains("ptype=900104&amp;AmbiguousDetailsID=" + ad, Page(Teacher(x[4]), "JudgeP_ASDList.aspx?id=" + exam));
                // The expert's 6 under ptype 900104 becomes the answer's stored score.
                Assert.Equal("succed", Score(Teacher(x[4]), Page(Teacher(x[4]), mark + "900104"), 6));
            });
            Assert.Equal(6, Scalar("SELECT \"Score\" FROM \"AnswerSheetDetail\" d JOIN \"AnswerSheet\" s ON s.\"Id\" = d.\"AnswerSheetID\" WHERE s.\"ExamID\" = " + exam));
            var detail = Page(Teacher(x[3]), "Widget/JudgedDetail.aspx?AMBIGUOUSDETAILID=" + Scalar("SELECT \"Id\" FROM \"AmbiguousDetails\" WHERE \"ExamID\" = " + exam));
            // The judging detail lists every stage: both first scores, the leader's, the expert's
            // and the final one.
            Assert.Contains("初评分数：2,9 组长复评：4 专家终评：6 最终得分：6", detail);
        }
        [Fact]
        public void TaskSizesChangeWithinRangeAndProgressAnswersJson()
        {
            var x = GroupExam("任务量");
            // A leader's page for changing member a's task size. `method` is appended as `add` or
            // `del`.
            var page = "Widget/UpdateTaskSizeByUser.aspx?examid=" + x[0] + "&CurrentJGroupID=" + x[6] + "&userid=" + x[1] + "&name=a&method=";
            var add = Page(Teacher(x[3]), page + "add");
            // With one answer and two judgers per answer, adding is offered in the range 0 < X <=
            // 2. A value of 3 is refused and 1 is accepted.
            Assert.Contains("0 < X <= 2", add);
            Assert.Contains("请输入提示范围内的数字", PostBack(Teacher(x[3]), page + "add", add, "TextBox1", "3", "Button1", "增加"));
            Assert.Contains("成功增加1个任务", PostBack(Teacher(x[3]), page + "add", add, "TextBox1", "1", "Button1", "增加"));
            var progress = Page(Teacher(x[3]), "JudgeGL_progress.aspx?id=" + x[0]);
            Assert.Contains("可再分配：1", progress);
            Assert.Contains("可再分配：", Page(Teacher(x[1]), "JudgeGL_progress.aspx?id=" + x[0]));
            // Member a's task size then reads as its base of 0 plus the 1 added.
            Assert.Contains("任务量a老师</th><td>（未填写）</td><th scope=\"row\">0 + 1</th>", progress);
            var del = Page(Teacher(x[3]), page + "del");
            // After adding 1, removing is bounded by that same 1.
            Assert.Contains("0 < X <= 1", del);
            Assert.Contains("调整成功", PostBack(Teacher(x[3]), page + "del", del, "TextBox1", "1", "Button1", "减少"));
            // Without `examidKey` the progress handler answers with a fail status. With it, the
            // JSON reports one manual task, none of them done.
            Assert.Equal("{\"status\":\"fail\"}", Post(new object[0], "Web.JudgeProgressHandler2", null));
            Assert.Contains("\"manual_total\":\"1\",\"manual_done\":\"0\"", Post(new object[0], "Web.JudgeProgressHandler2?examidKey=" + x[0], null));
        }
    }
}
