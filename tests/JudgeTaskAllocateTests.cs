/*
 * Checks the page that builds an exam's judge groups and experts, and the knowledge-point and
 * judger pickers, in the Management edition. TwoKPExam starts from GroupExam's ids and appends one
 * more knowledge point that no group holds, so the tests read it as x[7]. Command finds a row's
 * postback link in the last page and posts it. Because of this, each step reads a fresh page and
 * passes its HTML on. Callback replies are checked by the code after their prefix, and direct
 * queries confirm what each call wrote or removed.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.JudgeGroupTests;
using static Tests.JudgeTests;
using static Tests.LoginTests;

namespace Tests
{
    /// <summary>Judge groups and experts of an exam (Management edition): the allocation page's callbacks and commands, and the pickers.</summary>
    public class JudgeTaskAllocateTests
    {
        /// <summary>GroupExam whose problem also has a second knowledge point that no group holds (its id last).</summary>
        private static int[] TwoKPExam(string name)
        {
            var x = GroupExam(name);
            // The new point is named after the exam plus a suffix, so the page text can be
            // searched for it.
            var kp2 = Scalar("INSERT INTO \"KP\" (\"KPName\") VALUES ('" + name + "二') RETURNING \"Id\"");
            // The problem of the exam's answer-sheet detail now lists the point x[5] and the new
            // point, comma-separated. The scalar subquery needs exactly one detail for the exam.
            SiteHost.Scalar("UPDATE \"Problem\" SET \"KPIDs\" = '" + x[5] + "," + kp2 + "' WHERE \"Id\" = (SELECT \"ProblemID\" FROM \"AnswerSheetDetail\" d JOIN \"AnswerSheet\" s ON s.\"Id\" = d.\"AnswerSheetID\" WHERE s.\"ExamID\" = " + x[0] + ")");
            // Appending leaves GroupExam's indexes as they were.
            return x.Concat(new[] { kp2 }).ToArray();
        }

        private static string Command(string page, string prev, string row, string button)
        {
            // Singleline lets .*? run from the cell ending in the row text to the first
            // __doPostBack whose target ends in $button. The href quotes are &#39; entities, hence
            // the pattern. If nothing matches, an empty event target is posted.
            return PostBack(Admin, page, prev, "__EVENTTARGET", Regex.Match(prev, row + "</td>.*?__doPostBack\\(&#39;([^&]*\\$" + button + ")&#39;", RegexOptions.Singleline).Groups[1].Value);
        }

        [Fact]
        public void GroupsAndExpertsAreMadeByCallbackAndDeleted()
        {
            var x = TwoKPExam("评卷组设置");
            // c leads the new group, d and e are its members, and q is only ever made an expert.
            int exam = x[0], kp2 = x[7], c = NewTeacher("评卷组设置c"), d = NewTeacher("评卷组设置d"), e = NewTeacher("评卷组设置e"), q = NewTeacher("评卷组设置q");
            var url = "JudgeManage/JudgeManageTaskAllocate.aspx?id=" + exam;
            Management(() =>
            {
                var page = Page(Admin, url);
                // The second point is not held by any group yet, so the page lists it as
                // unallocated with its one problem to mark by hand.
                Assert.Contains("未分配的知识点：评卷组设置二（共1题需要手动批阅）", page);
                Assert.Contains("JudgeManage/JudgeManageExamDetail.aspx?id=" + exam + "&amp;state=1", page);
                Assert.Contains("value=\"第2组\"", page);
                Assert.Contains("（至少应选2位老师）", page);
                Assert.Contains("id=\"refresh_btn\"", page);
                Assert.Contains("<script src=\"/Load.ashx?jquery\"></script>", page);
                // The normal-group argument is name|leader|points|members. Each case below adds a
                // different member list.
                var group = "normal_组二|" + c + "|" + kp2 + "|";
                // A single member, against the page's minimum of two teachers, answers -2.
                Assert.EndsWith("normal_-2", Callback(Admin, url, page, group + d));
                // Listing the leader c as a member answers -3.
                Assert.EndsWith("normal_-3", Callback(Admin, url, page, group + c + "," + d));
                Assert.EndsWith("normal_1", Callback(Admin, url, page, group + x[1] + "," + d));
                // Asking for x[5], a point a group already holds, answers 1, as does having x[1]
                // as a member just above.
                Assert.EndsWith("normal_1", Callback(Admin, url, page, "normal_组二|" + c + "|" + x[5] + "|" + d + "," + e));
                // A leader that is not a number answers 0. So does the expert list made of the
                // text q on the next line.
                Assert.EndsWith("normal_0", Callback(Admin, url, page, "normal_组二|c|" + kp2 + "|" + d + "," + e));
                Assert.EndsWith("profic_0", Callback(Admin, url, page, "profic_q"));
                // With no minimum set on the exam, the otherwise valid group answers -1. Restoring
                // 2 lets it save with 100.
                SiteHost.Scalar("UPDATE \"Exams\" SET \"LeastNumberOfJudgersPerASD\" = NULL WHERE \"Id\" = " + exam);
                Assert.EndsWith("normal_-1", Callback(Admin, url, page, group + d + "," + e));
                SiteHost.Scalar("UPDATE \"Exams\" SET \"LeastNumberOfJudgersPerASD\" = 2 WHERE \"Id\" = " + exam);
                Assert.EndsWith("normal_100", Callback(Admin, url, page, group + d + "," + e));
                // Reads the saved group back by every field the callback sent. Points and members
                // are stored as arrays.
                var g = Scalar("SELECT \"Id\" FROM \"JudgeGroup\" WHERE \"ExamID\" = " + exam + " AND \"Name\" = '组二' AND \"GroupLeaderUserID\" = " + c
                    + " AND \"KpIDs\" = ARRAY[" + kp2 + "] AND \"UserIDs\" = ARRAY[" + d + "," + e + "]");
                Assert.EndsWith("profic_100", Callback(Admin, url, page, "profic_" + q));
                // q alone becomes an expert. Adding d, who is already a group member, answers 1.
                Assert.EndsWith("profic_1", Callback(Admin, url, page, "profic_" + q + "," + d));

                var list = Page(Admin, url);
                // Both points are now held, so the unallocated notice is gone.
                Assert.DoesNotContain("未分配的知识点", list);
                Assert.Contains("评卷组设置d（评卷组设置d老师）<br />评卷组设置e（评卷组设置e老师）", list);
                // Deleting the group's row answers a script that clicks the refresh button.
                Assert.Contains("$('#refresh_btn').click();", Command(url, list, "组二", "del_LnkBtn"));
                Assert.Equal(0, Scalar("SELECT count(*) FROM \"JudgeGroup\" WHERE \"Id\" = " + g));
                Command(url, list, "评卷组设置q老师", "lnk_del");
                Assert.Equal(0, Scalar("SELECT count(*) FROM \"JudgerAllocate\" WHERE \"ExamID\" = " + exam + " AND \"UserID\" = " + q));
                // Only the expert row clicked is removed. x[4]'s allocation stays.
                Assert.Equal(1, Scalar("SELECT count(*) FROM \"JudgerAllocate\" WHERE \"ExamID\" = " + exam + " AND \"UserID\" = " + x[4]));
                // JudgeState 6 is the value the stop handler writes. Once the exam is in that
                // state, the page renders no group delete links.
                SiteHost.Scalar("UPDATE \"Exams\" SET \"JudgeState\" = 6 WHERE \"Id\" = " + exam);
                Assert.DoesNotContain("$del_LnkBtn", Page(Admin, url));
            });
        }

        [Fact]
        public void PickersLeaveOutWhatAGroupHolds()
        {
            var x = TwoKPExam("选择器");
            NewTeacher("选择器o");
            Management(() =>
            {
                var kp = Page(Admin, "Widget/SelectKP.aspx?id=" + x[0]);
                // The group's point is shown disabled and marked as allocated to another group.
                Assert.Matches("disabled=\"disabled\"[^<]*/><label[^>]*>选择器知识点（共1题需手动批阅）（已分配到其他组）", kp);
                // The free point can be picked by its id.
                Assert.Matches("value=\"" + x[7] + "\" /><label[^>]*>选择器二（共1题需手动批阅）</label>", kp);
                // A postback of the picker still lists the free point exactly once.
                Assert.Single(Regex.Matches(PostBack(Admin, "Widget/SelectKP.aspx?id=" + x[0], kp), "选择器二（"));
                // identity=2 lists judgers. The new teacher o must appear, while the teachers with
                // suffixes a and l must not.
                var judger = Page(Admin, "Widget/SelectJudger.aspx?id=" + x[0] + "&identity=2");
                Assert.Contains(">选择器o（选择器o老师）</option>", judger);
                Assert.DoesNotContain("选择器a（", judger);
                Assert.DoesNotContain("选择器l（", judger);
            });
        }
    }
}
