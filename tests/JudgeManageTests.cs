/*
 * Tests the judging management pages under the Management edition: an exam's settings, its judge
 * managers, closing judging and the progress pages. Both tests start from
 * `JudgeGroupTests.GroupExam` and seed rows straight into the database, then compare the rendered
 * text with counts worked out from those rows. Closing judging fills scores in the background, so
 * the test polls the database before asserting.
 */
using System;
using System.Threading;
using Xunit;
using static Tests.JudgeTests;
using static Tests.LoginTests;

namespace Tests
{
    /// <summary>Judging management (Management edition): one exam's settings, judge managers and closing; progress pages.</summary>
    public class JudgeManageTests
    {
        [Fact]
        public void ManagersAreSetAndClosingCopiesTheScores()
        {
            var x = JudgeGroupTests.GroupExam("0阅卷管理");
            int exam = x[0];
            // Moves the exam's start and end into the past.
            SiteHost.Scalar("UPDATE \"Exams\" SET \"ExamStartTime\" = now() - interval '2 days', \"ExamEndTime\" = now() - interval '1 day' WHERE \"Id\" = " + exam);
            var asd = Scalar("SELECT d.\"Id\" FROM \"AnswerSheetDetail\" d JOIN \"AnswerSheet\" s ON s.\"Id\" = d.\"AnswerSheetID\" WHERE s.\"ExamID\" = " + exam);
            // a 4-point multiple-choice answer, right: the MRQ list is offered while no analysis problem is in the exam
            Scalar("INSERT INTO \"AnswerSheetDetail\" (\"AnswerSheetID\", \"ProblemID\", \"ProblemIndex\", \"ProblemTypeID\", \"IsObject\", \"ProblemScore\", \"Score\") SELECT \"AnswerSheetID\", \"ProblemID\", 2, 1, true, 4, 4 FROM \"AnswerSheetDetail\" WHERE \"Id\" = " + asd + " RETURNING \"Id\"");
            var page = "JudgeManage/JudgeManageExamDetail.aspx?id=" + exam;
            JudgeGroupTests.Management(() =>
            {
                Assert.Contains("您当前没有该权限!", Page(Teacher(x[1]), "JudgeManage/JudgeManageExamList.aspx"));
                Assert.Contains("EXAMID_HIDDENFIELD", Page(Admin, "JudgeManage/JudgeManageExamDetail.aspx"));
                var detail = Page(Admin, page);
                // One answer needing two judgers gives two tasks, and both are still unassigned.
                Assert.Contains("总题数1道（总任务2个，其中2个任务未分配）", detail);
                Assert.Contains("switchPanel(1);", detail);
                Assert.Contains("<option selected=\"selected\" value=\"2\">", detail);
                Assert.Contains("<option selected=\"selected\" value=\"0.2\">", detail);
                Assert.Contains("ddl_MRQ\"", detail);
                Assert.DoesNotContain("analyseNAR", detail);
                // Changing the judgers-per-answer drop-down to 3 posts back and is saved to
                // `LeastNumberOfJudgersPerASD`.
                PostBack(Admin, page, detail, "__EVENTTARGET", "ctl00$ContentPlaceHolder1$DropDownListTotalTimesOnRound1", "ctl00$ContentPlaceHolder1$DropDownListTotalTimesOnRound1", "3");
                Assert.Equal(3, Scalar("SELECT \"LeastNumberOfJudgersPerASD\" FROM \"Exams\" WHERE \"Id\" = " + exam));
                // The callback answers `-1` for an empty list and `-2` for names that are not user
                // ids. A real user id gives `100` and makes that teacher a manager of the exam.
                Assert.EndsWith("-1", Callback(Admin, page, detail, ""));
                Assert.EndsWith("-2", Callback(Admin, page, detail, "a,b"));
                Assert.EndsWith("100", Callback(Admin, page, detail, x[1].ToString()));
                Assert.Contains("0阅卷管理a（0阅卷管理a老师）", Page(Admin, page));
                // The new manager now finds the exam in the list page that refused it above.
                Assert.Contains("0阅卷管理", Page(Teacher(x[1]), "JudgeManage/JudgeManageExamList.aspx"));

                // A settled result with final score 7 completes the only subjective answer, so
                // progress shows 100%(1/1).
                Scalar("INSERT INTO \"AmbiguousDetails\" (\"ExamID\", \"AnswerSheetDetailID\", \"NoAmbiguous\", \"FinalScore\", \"AdoptedFinalscoreCause\") VALUES (" + exam + ", " + asd + ", true, 7, 1) RETURNING \"Id\"");
                detail = Page(Admin, page);
                Assert.Contains("100%(1/1)", detail);
                Assert.Contains("RenderGroupProgress(100,0,0,100);", detail);
                // Posting an image button's `.x` and `.y` fields counts as clicking it, and
                // closing judging moves `JudgeState` to 6.
                Assert.Contains("reloadToState3(" + exam + ");", PostBack(Admin, page, detail, "ctl00$ContentPlaceHolder1$ImageButtonCloseJudge.x", "1", "ctl00$ContentPlaceHolder1$ImageButtonCloseJudge.y", "1"));
                Assert.Equal(6, Scalar("SELECT \"JudgeState\" FROM \"Exams\" WHERE \"Id\" = " + exam));
                // Totals are filled in after the postback returns, so the test polls up to 50
                // times every 200 ms (10 seconds) before asserting.
                for (int i = 0; i < 50 && SiteHost.Scalar("SELECT \"TotalScore\" FROM \"AnswerSheet\" WHERE \"ExamID\" = " + exam) is DBNull; i++) Thread.Sleep(200);
                // The expected 11 is the settled 7 plus the objective answer's 4.
                Assert.Equal(11, Scalar("SELECT \"TotalScore\" FROM \"AnswerSheet\" WHERE \"ExamID\" = " + exam));
                for (int i = 0; i < 50 && Scalar("SELECT count(*) FROM \"KpStatistics\" WHERE \"ExamID\" = " + exam) == 0; i++) Thread.Sleep(200);
                // Both answers share the problem carrying the group's knowledge point, so that
                // point's score is also 11.
                Assert.Equal(11, Scalar("SELECT \"GotScore\" FROM \"KpStatistics\" WHERE \"KPID\" = " + x[5] + " AND \"ExamID\" = " + exam));
                var list = Page(Admin, "JudgeManage/JudgeManageExamList.aspx");
                Assert.Contains(">1/0</th><th scope=\"row\">1/1<", list);
                // A closed exam's detail page opens on panel 3.
                Assert.Contains("switchPanel(3);", Page(Admin, page));
                Assert.Contains("JudgeManageExamDetail.aspx?id=" + exam + "\"", list);
                Assert.Contains("href=\"/CenterExamAnalysis.html?exid=" + exam + "\"", list);
            });
        }

        [Fact]
        public void ProgressPagesShowTheComputedNumbers()
        {
            var x = JudgeGroupTests.GroupExam("阅卷监控");
            int exam = x[0], leader2 = NewTeacher("阅卷监控o");
            // A second group with a leader but no knowledge points or members, used to check that
            // the page switches groups.
            var g2 = Scalar("INSERT INTO \"JudgeGroup\" (\"Name\", \"ExamID\", \"GroupLeaderUserID\") VALUES ('组二', " + exam + ", " + leader2 + ") RETURNING \"Id\"");
            var asd = Scalar("SELECT d.\"Id\" FROM \"AnswerSheetDetail\" d JOIN \"AnswerSheet\" s ON s.\"Id\" = d.\"AnswerSheetID\" WHERE s.\"ExamID\" = " + exam);
            // One judging record for member a assigns one of the two tasks, so one is left
            // unassigned and the one assigned is being judged (100%).
            Scalar("INSERT INTO \"JudgeDetail\" (\"AnswerSheetDetailID\", \"JudgerID\", \"JudgeTimes\") VALUES (" + asd + ", " + x[1] + ", 1) RETURNING \"Id\"");
            var page = "JudgeManage/JudgeManageManualProgress.aspx?id=" + exam + "&gid=" + x[6];
            JudgeGroupTests.Management(() =>
            {
                var first = Page(Admin, page);
                Assert.Contains("renderGroups([{\"name\":\"组一\",\"id\":" + x[6] + "},{\"name\":\"组二\",\"id\":" + g2 + "}]);", first);
                Assert.Contains("总题数1道（总任务2个，其中1个任务未分配）", first);
                Assert.Contains("阅卷监控l（阅卷监控l老师）", first);
                Assert.Contains("ProgressSumary_LabelJudging\">1</span>（<span id=\"ctl00_ContentPlaceHolder1_ProgressSumary_LabelJudgingPercent\">100<", first);
                // Switching groups goes through the hidden current-group field and the refresh
                // button. Group two has no problems and no tasks.
                var second = PostBack(Admin, page, first, "ctl00$ContentPlaceHolder1$HiddenFieldCurrentJGroupID", g2.ToString(), "ctl00$ContentPlaceHolder1$refreshBtn", "刷新");
                Assert.Contains("阅卷监控o（阅卷监控o老师）", second);
                Assert.Contains("总题数0道（总任务0个）", second);

                // A disputed answer that is in the expert pool with `FinalScore` -1 counts as one
                // dispute with none handled yet.
                Scalar("INSERT INTO \"AmbiguousDetails\" (\"ExamID\", \"AnswerSheetDetailID\", \"JudgeGroupID\", \"IsInExpertPool\", \"FirstReviewScore\", \"FinalScore\") VALUES (" + exam + ", " + asd + ", " + x[6] + ", true, 3, -1) RETURNING \"Id\"");
                var pro = Page(Admin, "JudgeManageProficientProgress.aspx?id=" + exam);
                Assert.Contains("复评后争议：1，其中已经处理：0", pro);
                Assert.Contains("href=\"JudgeManage/JudgeManageManualProgress.aspx?id=" + exam + "&amp;gid=" + x[6] + "\"", pro);
                Assert.Contains("href=\"JudgeManage/JudgeManageExamDetail.aspx?id=" + exam + "&amp;state=2\"", pro);
            });

            // A second exam, judged as whole papers, gives the manual progress page two answer
            // sheets to count.
            var whole = JudgeTests.Exam("人工批阅进度", 1, 2);
            var judge = NewTeacher("人工批阅进度t");
            SiteHost.Scalar("INSERT INTO \"JudgerAllocate\" (\"ExamID\", \"UserID\", \"UserName\", \"RealName\", \"JudgerType\", \"TaskSize\") VALUES (" + whole + ", " + judge + ", 'pt', '人工老师', 1, 1)");
            // The sheet with `PersonNumber` P000 gets `PaperJudgeState` 2 and the other gets 1.
            // The page counts these as one judged and one being judged, so 50% is complete.
            SiteHost.Scalar("UPDATE \"AnswerSheet\" SET \"JudgerID\" = " + judge + ", \"PaperJudgeState\" = CASE WHEN \"PersonNumber\" = 'P000' THEN 2 ELSE 1 END WHERE \"ExamID\" = " + whole);
            var manual = Page(Admin, "ManucalJudgeProgress.aspx?EXAMID=" + whole);
            // Whitespace runs are collapsed so the page's line breaks and indentation don't affect
            // the match.
            Assert.Contains("总数：2 批阅中：1 已批阅：1 完成：50% 未分配：1", System.Text.RegularExpressions.Regex.Replace(manual, "\\s+", " "));
            // The judge row shows the real name with the user name in brackets, then three counts
            // of 1 and the status `离线`.
            Assert.Contains("<td>人工老师（pt）</td><td>1</td><td>1</td><td>1</td><td>离线</td>", manual);
        }
    }
}
