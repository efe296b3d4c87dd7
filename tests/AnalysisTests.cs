/*
 * These tests check the paper analysis web service against an exam whose four answer sheets have
 * known scores, tracing each statistic back to those numbers. The first test shows how the
 * caller's role in the exam limits the school rankings, and the second adds a paper, two knowledge
 * points and per-problem scores. It then checks score distributions, difficulties, knowledge-point
 * rates and the Word export. The SQL inserts set up the data straight in the database, and each
 * Run call makes every request of its list in the session of one user id.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static Tests.JudgeTests;
using static Tests.LoginTests;

namespace Tests
{
    /// <summary>paperAnalysis.asmx on the sheets of ScoreTests.Exam: 一校 80 and 90, 二校 50, 外校 70, of 100.</summary>
    public class AnalysisTests
    {
        /// <summary>
        /// Every call in the list runs in one session whose userId is the given user, so the role
        /// checks see that user.
        /// </summary>
        private static string[] Run(int user, params string[][] calls) { return SiteHost.Instance.Run(new object[] { "userId", user }, calls); }

        /// <summary>
        /// Page and size pick a slice of the ranked schools, and the reply's count stays the number
        /// of all matching schools.
        /// </summary>
        private static string[] Rank(int exam, string area, int page, int size) { return Call("paperAnalysis.GetSchoolRank", new { examId = exam, areaCode = area, pageindex = page, pagesize = size }); }

        [Fact]
        public void ExamAdministratorRanksEverySchoolSchoolAdministratorHisOwnOthersNone()
        {
            int org, school;
            var exam = ScoreTests.Exam("学校排名考试", out org, out school);
            // Both ids are derived from the exam id, so each run gets users no earlier run has
            // bound to anything.
            int admin = 700000 + exam, head = 710000 + exam;
            // Type 0 binds the user to the exam as its administrator, which GetAdminType reports
            // as 2.
            Scalar("INSERT INTO \"ExamIdentityUserBindInfos\" (\"ExamID\", \"UserID\", \"Type\") VALUES (" + exam + ", " + admin + ", 0) RETURNING \"Id\"");
            Scalar("INSERT INTO \"ComGroupManager\" (\"GroupID\", \"UserID\") VALUES (" + school + ", " + head + ") RETURNING \"Id\"");
            // Only the second school gets this area code, so the area filter below has exactly one
            // match.
            SiteHost.Scalar("UPDATE \"ComGroup\" SET \"AreaCode\" = '320102' WHERE \"Name\" = '学校排名考试二校'");
            // Built once and reused, so the same request runs for all three users.
            var deviation = Call("paperAnalysis.GetSchoolStandardDeviation", new { examId = exam, areaCode = "" });
            var r = Run(admin, Call("paperAnalysis.GetAdminType", new { examId = exam }), deviation, Rank(exam, "", 2, 1), Rank(exam, "320102", 1, 10));
            Assert.Equal("{\"value\":2}", r[0]);
            // School one holds the 80 and 90 sheets: average 85, deviations of 5 and -5 give
            // variance (25+25)/2 = 25 and standard deviation 5.
            Assert.Contains("{\"Avarage\":85,\"ExamName\":\"学校排名考试\",\"SchoolName\":\"学校排名考试一校\",\"StandardDeviation\":5,\"StudentsCount\":2,\"Variance\":25}", r[1]);
            Assert.Contains("]},\"count\":3", r[1]);
            // Page 2 of size 1 is the second place: averages 85, 70 and 50 rank the outside school
            // at 2, and count still reports all 3 schools.
            Assert.Equal("{\"data\":{\"rows\":[{\"Avarage\":70,\"SchoolName\":\"学校排名考试外校\",\"MaxScore\":70,\"MinScore\":70,\"Rank\":2}]},\"count\":3,\"msg\":null}", r[2]);
            // The area filter keeps only the second school but its rank stays 3, its place among
            // all three schools, not 1.
            Assert.Contains("[{\"Avarage\":50,\"SchoolName\":\"学校排名考试二校\",\"MaxScore\":50,\"MinScore\":50,\"Rank\":3}]", r[3]);

            // A group manager of school one is type 1, and both the top-ten list and the ranking
            // show only his own school.
            r = Run(head, Call("paperAnalysis.GetAdminType", new { examId = exam }), Call("paperAnalysis.GetTopTenSchools", new { examId = exam }), Rank(exam, "", 1, 10));
            Assert.Equal("{\"value\":1}", r[0]);
            Assert.Equal("{\"data\":[{\"Id\":" + school + ",\"Name\":\"学校排名考试一校\"}],\"ok\":true}", r[1]);
            Assert.Equal("{\"data\":{\"rows\":[{\"Avarage\":85,\"SchoolName\":\"学校排名考试一校\",\"MaxScore\":90,\"MinScore\":80,\"Rank\":1}]},\"count\":1,\"msg\":null}", r[2]);

            // A user with no binding and no group gets type 0 and empty rows with count 0 rather
            // than an error.
            r = Run(720000 + exam, Call("paperAnalysis.GetAdminType", new { examId = exam }), deviation, Rank(exam, "", 1, 10));
            Assert.Equal(new[] { "{\"value\":0}", "{\"data\":{\"rows\":[]},\"count\":0,\"msg\":null}", "{\"data\":{\"rows\":[]},\"count\":0,\"msg\":null}" }, r);
        }

        [Fact]
        public void DistributionDifficultiesAndKnowledgePointsComeFromTheSheets()
        {
            int org, school;
            var exam = ScoreTests.Exam("试卷分析考试", out org, out school);
            // The paper's expected difficulty is 0.3, set against the difficulty measured from the
            // scores.
            var paper = Scalar("INSERT INTO \"Paper\" (\"PaperName\", \"Difficulty\") VALUES ('分析卷', 0.3) RETURNING \"Id\"");
            SiteHost.Scalar("UPDATE \"AnswerSheet\" SET \"PaperID\" = " + paper + " WHERE \"ExamID\" = " + exam);
            var kp = new[] { "代数", "几何" }.Select(n => Scalar("INSERT INTO \"KP\" (\"KPName\") VALUES ('" + n + "') RETURNING \"Id\"")).ToArray();
            // Each problem names its knowledge point id and has content of 40 filler characters
            // after the id, longer than the 30 characters the service returns.
            var problem = kp.Select(k => Scalar("INSERT INTO \"Problem\" (\"KPIDs\", \"ProContentText\") VALUES ('" + k + "', '" + k + new string('题', 40) + "') RETURNING \"Id\"")).ToArray();
            // Scores per problem (rows) and per student (columns): problem 0 sums 30 over 4 sheets
            // (rate 0.75), problem 1 sums 8 (average 2, rate 0.2).
            int[][] got = { new[] { 10, 10, 5, 5 }, new[] { 2, 0, 4, 2 } };
            for (int i = 0; i < 4; i++)
            {
                var sheet = Scalar("SELECT \"Id\" FROM \"AnswerSheet\" WHERE \"StudentName\" = '考生" + i + "' AND \"ExamID\" = " + exam);
                for (int p = 0; p < 2; p++)
                    Scalar("INSERT INTO \"AnswerSheetDetail\" (\"AnswerSheetID\", \"ProblemID\", \"ProblemScore\", \"Score\") VALUES (" + sheet + ", " + problem[p] + ", 10, " + got[p][i] + ") RETURNING \"Id\"");
            }
            Scalar("INSERT INTO \"ExamIdentityUserBindInfos\" (\"ExamID\", \"UserID\", \"Type\") VALUES (" + exam + ", 700000, 0) RETURNING \"Id\""); // the export is the exam administrator's
            var r = Run(700000, Call("paperAnalysis.GetScoreDistribution", new { examId = exam, schoolId = "-1" }), Call("paperAnalysis.GetScoreDistribution", new { examId = exam, schoolId = school.ToString() }),
                Call("paperAnalysis.GetPaperDifficulties", new { examId = exam }), Call("paperAnalysis.GetPaperProblemDifficulty", new { examId = exam, hardestTopTen = true, kpId = 0 }),
                Call("paperAnalysis.GetPaperProblemDifficulty", new { examId = exam, hardestTopTen = false, kpId = kp[1] }), Call("paperAnalysis.GetExamKp", new { examId = exam, schoolId = -1 }),
                Call("paperAnalysis.GetExamKp", new { examId = exam, schoolId = school }), Call("paperAnalysis.ExportExamAnalysis", new { examId = exam }));
            // Ten bins of width 10 over 100 points: the 50, 70, 80 and 90 totals put one each in
            // bins 5, 7, 8 and 9.
            Assert.EndsWith("\"y\":[0,0,0,0,0,1,0,1,1,1],\"title\":\"试卷分析考试\",\"sname\":\"全市\"}", r[0]);
            Assert.EndsWith("\"y\":[0,0,0,0,0,0,0,0,1,1],\"title\":\"试卷分析考试\",\"sname\":\"试卷分析考试一校\"}", r[1]);
            // Average (80+90+50+70)/4 = 72.5, and the measured difficulty is 1 - 72.5/100 = 0.275.
            Assert.Contains("[{\"PaperID\":" + paper + ",\"PaperName\":\"分析卷\",\"PaperScore\":100,\"StudentsCount\":4,\"Avarage\":72.5,\"MaxScore\":90,\"MinScore\":50,\"Difficulty\":0.275,\"ExpectedDifficulty\":0.3}]", r[2]);
            // Hardest first, so problem 1 (rate 0.2) leads problem 0, and the content is cut to 30
            // characters: the id's digits plus filler.
            Assert.Contains("[{\"ProblemID\":" + problem[1] + ",\"ProblemContent\":\"" + kp[1] + new string('题', 30 - kp[1].ToString().Length) + "\",\"ProblemScore\":10,\"AnswerCount\":4,\"AvarageScore\":2,\"ScoreRate\":0.2},{\"ProblemID\":" + problem[0], r[3]);
            // Filtering by the second knowledge point leaves only problem 1, with a count of 1.
            Assert.Contains("\"rows\":[{\"ProblemID\":" + problem[1] + ",", r[4]);
            Assert.Contains("\"count\":1", r[4]);
            Assert.Contains("{\"KPID\":" + kp[0] + ",\"KPName\":\"代数\",\"KPTotoalScore\":10,\"KPAvarageScore\":7.5,\"KPScoreRate\":0.75}", r[5]);
            // Only school one's first two students count here, scoring 2 and 0 on problem 1:
            // average 1 of 10, rate 0.1.
            Assert.Contains("{\"KPID\":" + kp[1] + ",\"KPName\":\"几何\",\"KPTotoalScore\":10,\"KPAvarageScore\":1,\"KPScoreRate\":0.1}", r[6]);
            Assert.Equal("{\"ok\":true,\"path\":\"/temp/" + exam + "_score.docx\"}", r[7]);
            // The exported document's first table lists each knowledge point with its score,
            // average and rate as a percent, to two decimals.
            using (var doc = new NPOI.XWPF.UserModel.XWPFDocument(File.OpenRead(Path.Combine(SiteHost.Root, "temp", exam + "_score.docx"))))
                Assert.Contains("代数|10.00|7.50|75.00", string.Join("|", doc.Tables[0].Rows.SelectMany(x => x.GetTableCells()).Select(c => c.GetText())));
        }
    }
}
