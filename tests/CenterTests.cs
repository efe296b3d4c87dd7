/*
 * Drives the center-exam workflow end to end through SiteHost, which runs web-method Calls and
 * handler posts under a given session, usually Admin. The fixtures build on each other.
 * ExamWithExaminees creates an exam and two schools, then imports three examinees from a zip.
 * ExamWithCenters adds two exam centers, and ArrangedExam binds, schedules and seats the
 * examinees. Each test takes the deepest fixture it needs, then checks substrings of the JSON
 * replies, database rows through Scalar, and files under SiteHost.Root, with random tags keeping
 * codes apart between runs.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static Tests.JudgeTests;
using static Tests.LoginTests;

namespace Tests
{
    /// <summary>A center exam set up through Center.asmx and its upload handlers.</summary>
    public class CenterTests
    {
        /// <summary>
        /// Every call here runs with the Admin session, and the replies come back as one JSON
        /// string per call, in call order, which the tests then index.
        /// </summary>
        private static string[] Run(params string[][] calls) { return SiteHost.Instance.Run(Admin, calls); }

        /// <summary>
        /// Code page 28591 is ISO-8859-1, which maps each byte 0–255 to the character of the same
        /// value, so any file bytes survive being carried as a string body.
        /// </summary>
        private static string Latin1(byte[] b) { return Encoding.GetEncoding(28591).GetString(b); }

        private static string Upload(string handler, string name, byte[] file, object[] session = null, params string[] fields)
        {
            // The body is built by ImportTests.Multipart, turned into a Latin-1 string and posted
            // with a content type that declares boundary B. Extra fields come as name, value pairs
            // such as "exid", "12". A null session falls back to Admin, and only the first reply
            // is returned.
            return SiteHost.Instance.Run(session ?? Admin, Handler(handler, Latin1(ImportTests.Multipart("file", name, file, fields)), "multipart/form-data; boundary=B"))[0];
        }

        /// <summary>A school with a computer room of two seats: its id.</summary>
        private static int School(string code, string area)
        {
            // Inserts the school and returns its Id; the name is built from the code, so code
            // A1b2c3 gives the name 学校A1b2c3.
            var id = Scalar("INSERT INTO \"ComGroup\" (\"Name\", \"Code\", \"AreaCode\", \"Group_Flag\") VALUES ('学校" + code + "', '" + code + "', '" + area + "', 1) RETURNING \"Id\"");
            // The classroom's own Id is dropped; only its two computers matter, as the school's
            // seats.
            Scalar("INSERT INTO \"ClassRoom\" (\"SchoolID\", \"RoomName\", \"ComputerCount\") VALUES (" + id + ", '机房" + code + "', 2) RETURNING \"Id\"");
            return id;
        }

        internal static int NewExam(object[] session = null)
        {
            // The exam runs from today to tomorrow with registration open; with id 0 the save
            // creates a new exam, whose Id comes back in the data field.
            var entity = new { id = 0, name = "中心考试", start = DateTime.Today.ToString("yyyy-MM-dd"), end = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), handin = 0, late = 10, length = 60, schemeType = 2, schemeId = "1", registerIsOpen = true };
            var r = SiteHost.Instance.Run(session ?? Admin, Call("Center.SaveBaseinfo", new { entity }))[0];
            // Reads the Id from "data":N; a reply without it leaves an empty group, and int.Parse
            // throws, failing the test here.
            return int.Parse(Regex.Match(r, "\"data\":(\\d+)").Groups[1].Value);
        }

        /// <summary>
        /// Six hex characters of a fresh GUID, enough to keep codes and user names from different
        /// tests apart.
        /// </summary>
        private static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 6); }

        /// <summary>An exam whose three examinees (two of school A, one of B, S1 with a photo) came in a zip: [exam, A, B].</summary>
        private static int[] ExamWithExaminees()
        {
            // t ties the identity numbers and school codes to this call, so the sheet's rows and
            // the photo match only this exam's data.
            string t = Tag(), a = "A" + t, b = "B" + t;
            // Callers index this array: 0 is the exam, 1 is school A, 2 is school B, and the two
            // schools get different area codes.
            int[] ids = { NewExam(), School(a, "110101"), School(b, "110102") };
            var book = new NPOI.XSSF.UserModel.XSSFWorkbook();
            var sheet = book.CreateSheet();
            // A header row plus three examinees, two at school A and one at school B; the last
            // column links each row to a ComGroup Code.
            var rows = new[] { new[] { "准考证号", "姓名", "证件号", "学校代码" }, new[] { "K1", "张一", "S1" + t, a }, new[] { "K2", "张二", "S2" + t, a }, new[] { "K3", "张三", "S3" + t, b } };
            for (int i = 0; i < rows.Length; i++) { var row = sheet.CreateRow(i); for (int c = 0; c < 4; c++) row.CreateCell(c).SetCellValue(rows[i][c]); }
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                // The zip holds the workbook and a one-byte photo under 考生照片, named by S1's
                // identity number; ZipOfExamineesBringsTheirPhotos finds that number again in the
                // pic path.
                using (var s = archive.CreateEntry("examinees.xlsx").Open()) book.Write(s);
                using (var s = archive.CreateEntry("考生照片/S1" + t + ".jpg").Open()) s.WriteByte(1);
            }
            Assert.Contains("\"ok\":true", Upload("Web.Handlers.Examinee", "e.zip", zip.ToArray(), null, "exid", ids[0].ToString()));
            // LoginTests writes an examinee of no school straight into exam 7, which may be this one
            SiteHost.Scalar("DELETE FROM \"ExamStudent\" WHERE \"ExamID\" = " + ids[0] + " AND \"SchoolID\" IS NULL");
            // The import finishes in the background. This loop polls every 100 ms, up to 600 tries
            // (one minute), until three examinees exist. If they never arrive the loop simply
            // ends, and the later assertions fail.
            for (int i = 0; i < 600 && Scalar("SELECT count(*) FROM \"ExamStudent\" WHERE \"ExamID\" = " + ids[0]) < 3; i++) Thread.Sleep(100);
            return ids;
        }

        /// <summary>Exam centers: school A's by hand, one more by the room import (one room of two seats).</summary>
        private static int[] ExamWithCenters()
        {
            var ids = ExamWithExaminees();
            // School A becomes a center by hand.
            Assert.Contains("\"ok\":true", Run(Call("Center.CreateExSchool", new { entity = new { ExamID = ids[0], SchoolID = ids[1] } }))[0]);
            // The room import runs under a session whose userId is school B's Id.
            var session = new object[] { "userId", ids[2] };
            // The CSV has one row: a center named 第二考点, coded K plus the exam Id, with room 101 of
            // 2 seats. Together with school A this gives two centers.
            Assert.Contains("\"ok\":true", Upload("Web.ExamRoomImport", "r.csv", Encoding.UTF8.GetBytes("考点名称,考点代码,考场名称,机位数\n第二考点,K" + ids[0] + ",101,2\n"), session, "examId", ids[0].ToString()));
            return ids;
        }

        private static int[] ArrangedExam()
        {
            var ids = ExamWithCenters();
            // Binding, one quick time set starting 09:00 with interval 10, then seating, run in
            // this order in one batch.
            var r = Run(Call("Center.AutoBind", new { exid = ids[0] }), Call("Center.QuickAddTimeSet", new { exid = ids[0], timeset = new { date = DateTime.Today.ToString("yyyy-MM-dd"), start = "09:00", interval = "10" } }),
                Call("Center.AutoArrangeStudents", new { exid = ids[0] }));
            // The seating reply must carry data 8; the tests that need an arranged exam all start
            // from this state.
            Assert.Contains("\"data\":8", r[2]);
            return ids;
        }

        [Fact]
        public void ExamIsSavedListedChangedGivenAdminsAndDeleted()
        {
            var exam = NewExam();
            // A fresh exam has no examinees and no open centers, so both overviews report zero
            // maxima.
            var overview = Run(Call("Center.AllCitiesStudentsOverview", new { examId = exam }), Call("Center.ExamCentersOpenOverview", new { examId = exam }));
            Assert.Contains("\"max\":0", overview[0]);
            Assert.Contains("\"maxCount\":0", overview[1]);
            var teacher = Scalar("INSERT INTO \"UserInfo\" (\"UserName\", \"RealName\", \"Type\") VALUES ('t" + Tag() + "', '王老师', 0) RETURNING \"Id\"");
            // One batch lists exams, changes the state, sets and reads the admins, reads the base
            // info, deletes the exam and lists again. r[i] answers the i-th call, so r[6] is the
            // list taken after the delete.
            var r = Run(Call("Center.GetExamList", new { pageindex = 1, pagesize = 100, exType = 0, order = 0, paperType = 0, status = -1, skey = "" }), Call("Center.ChangeExState", new { exid = exam }),
                Call("Center.SetExamAdmins", new { userIdsString = teacher.ToString(), examId = exam }), Call("Center.GetExamAdmins", new { examId = exam }), Call("Center.GetBaseinfo", new { exid = exam }),
                Call("Center.DeleteExam", new { exid = exam }), Call("Center.GetExamList", new { pageindex = 1, pagesize = 100, exType = 0, order = 0, paperType = 0, status = -1, skey = "" }));
            Assert.Contains("\"id\":" + exam + ",\"name\":\"中心考试\"", r[0]);
            Assert.Contains("\"data\":4", r[1]);
            // The admin list carries Id 1 as a disabled entry, next to the teacher just added as
            // an enabled one.
            Assert.Contains("{\"Id\":1,\"Name\":\"系统管理员\",\"Disabled\":true}", r[3]);
            Assert.Contains("{\"Id\":" + teacher + ",\"Name\":\"王老师\",\"Disabled\":false}", r[3]);
            Assert.Contains("\"schemeId\":\"1\"", r[4]);
            Assert.Contains("\"ok\":true", r[5]);
            Assert.DoesNotContain("\"id\":" + exam + ",", r[6]);
        }

        [Fact]
        public void ChecksRefuseWithoutSessionOrRightsAndUnsupportedFiles()
        {
            // A teacher session whose userId 99999 matches no inserted user.
            var teacher = new object[] { "userName", "王老师", "userId", 99999, "userNo.", "", "userType", "教师" };
            // With an empty session the service answers with its login-timeout message instead of
            // data.
            var none = SiteHost.Instance.Run(new object[0], Call("Center.GetExamPreview", new { exid = 1 }))[0];
            var r = SiteHost.Instance.Run(teacher, Call("Center.SaveBaseinfo", new { entity = new { name = "x" } }), Call("Center.GetExamList", new { pageindex = 1, pagesize = 10, exType = 0, order = 0, paperType = 0, status = -1, skey = "" }),
                Call("Center.GetSchoolTree", new { exid = 1, id = 0 }));
            Assert.Contains("\"msg\":\"登录超时", none);
            Assert.Contains("\"resCode\":\"AccessDeny\"", r[0]);
            // Listing is not refused outright: the list comes back empty, and the school tree
            // falls back to a root with id 0.
            Assert.Contains("\"count\":0", r[1]);
            Assert.Contains("\"id\":0", r[2]);
            // A plain .txt upload is refused by the examinee handler.
            Assert.Contains("\"ok\":false", Upload("Web.Handlers.Examinee", "e.txt", new byte[] { 1 }, null, "exid", "1"));
            var zip = new MemoryStream();
            // The zip holds only an empty e.csv entry, which studentsImport also refuses.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true)) archive.CreateEntry("e.csv");
            Assert.Contains("\"ok\":false", Upload("Web.studentsImport", "e.zip", zip.ToArray(), null, "examId", "1"));
        }

        [Fact]
        public void ZipOfExamineesBringsTheirPhotos()
        {
            var ids = ExamWithExaminees();
            // Filtering by school A returns 2 of the 3 examinees. Only S1 has a photo, served
            // under examStudentsPics/<exam>/ with its identity number as the file name.
            var r = Run(Call("Center.GetStudents", new { pagesize = 10, pageindex = 1, schoolId = ids[1], query = "", exid = ids[0], area = 0 }), Call("Center.GetSchoolTree", new { exid = ids[0], id = 110100 }));
            Assert.Contains("\"count\":2", r[0]);
            Assert.Matches("\"pic\":\"/examStudentsPics/" + ids[0] + "/S1\\w+\\.jpg\"", r[0]);
            Assert.Contains("\"extra\":\"(2)\"", r[1]);
        }

        [Fact]
        public void CentersAreMadeByHandAndByImport()
        {
            var ids = ExamWithCenters();
            var r = Run(Call("Center.GetExSchoolList", new { exid = ids[0], area = "0", pagesize = 100, pageindex = 1 }), Call("Center.GetExamCenters", new { examId = ids[0] }));
            // One center made by hand and one by import make the count 2; the imported center
            // takes its 2 seats from the CSV.
            Assert.Contains("\"count\":2", r[0]);
            Assert.Contains("\"name\":\"第二考点\"", r[0]);
            Assert.Contains("\"computersCount\":2", r[0]);
            Assert.Contains("学校A", r[1]);
        }

        [Fact]
        public void AutoBindLeavesNoExamineeUnbound()
        {
            var ids = ExamWithCenters();
            // The unbound counts are read both before and after AutoBind, in one batch.
            var r = Run(Call("Center.GetBinderList", new { area = 0, exid = ids[0], pagesize = 10, pageindex = 1 }), Call("Center.AutoBind", new { exid = ids[0] }),
                Call("Center.GetUnbindExaminee", new { exid = ids[0], area = 0 }), Call("Center.GetBinderList", new { area = 0, exid = ids[0], pagesize = 10, pageindex = 1 }));
            // Before binding, msg equals the examinee count 3 over 2 binder rows; after AutoBind
            // both the unbound list and msg are 0.
            Assert.Contains("\"msg\":3", r[0]);
            Assert.Contains("\"count\":2", r[0]);
            Assert.Contains("\"ok\":true", r[1]);
            Assert.Contains("\"count\":0", r[2]);
            Assert.Contains("\"msg\":0", r[3]);
        }

        [Fact]
        public void QuickTimeSetsThenArrangementSeatsEveryExaminee()
        {
            var ids = ArrangedExam();
            var r = Run(Call("Center.GetExTimeset", new { exid = ids[0] }));
            // The one quick time set added by ArrangedExam is counted in the summary text.
            Assert.Contains("已设定 1 个", r[0]);
            // Seating leaves no examinee of this exam with ExamSessionID 0.
            Assert.Equal(0, Scalar("SELECT count(*) FROM \"ExamStudent\" WHERE \"ExamID\" = " + ids[0] + " AND \"ExamSessionID\" = 0"));
            // After seating the exam has exactly two ExamSession rows.
            Assert.Equal(2, Scalar("SELECT count(*) FROM \"ExamSession\" WHERE \"ExamId\" = " + ids[0]));
        }

        [Fact]
        public void PackagesAreGeneratedListedAndCounted()
        {
            var ids = ArrangedExam();
            // Creates a UniPaper row and sets its Id as the exam's PaperSolution before the
            // packages are generated.
            SiteHost.Scalar("UPDATE \"Exams\" SET \"PaperSolution\" = " + Scalar("INSERT INTO \"UniPaper\" (\"PapersCollection\") VALUES ('1,2') RETURNING \"Id\"") + " WHERE \"Id\" = " + ids[0]);
            var r = Run(Call("Center.GenerateExamAllPackages", new { exid = ids[0] }), Call("Center.GetDataList", new { exid = ids[0], pagesize = 10, pageindex = 1, areaCode = "0", schoolId = 0, transState = 0, openState = -1 }),
                Call("Center.GetOverViewInfo", new { examId = ids[0] }));
            Assert.Contains("\"count\":2", r[1]);
            // Package file names are the exam Id, a dash, digits and .beldario, such as
            // 42-7.beldario. The first match is kept to open that package and to name the result
            // file.
            var file = Regex.Match(r[1], "\"fileName\":\"(" + ids[0] + "-\\d+\\.beldario)\"").Groups[1].Value;
            Assert.Contains("\"download\":\"未传输\",\"upload\":\"未传输\"", r[1]);
            // The package is a zip under packages/exam/<exam>, and its UniPaper.json holds an
            // empty array.
            using (var zip = ZipFile.OpenRead(Path.Combine(SiteHost.Root, "packages", "exam", ids[0].ToString(), file)))
            using (var s = new StreamReader(zip.GetEntry("UniPaper.json").Open())) Assert.Equal("[]", s.ReadToEnd());
            // After generation the overview shows 2 centers, 2 sessions, 1 time, 2 rooms, 3
            // examinees and 2 packages. All 3 examinees count as absent, since no result has come
            // in yet.
            Assert.Contains("\"examCenterCount\":2,\"sessionCount\":2,\"sessionTimeCount\":1,\"examRoomCount\":2,\"examStudentCount\":3,\"generated\":2", r[2]);
            Assert.Contains("\"absentCount\":3", r[2]);
            var dir = Path.Combine(SiteHost.Root, "packages", "result", ids[0].ToString());
            // Clears results left from an earlier run, so the import sees only the package written
            // next.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            // A result package with the same file name holds one answer sheet, for K1. Importing
            // it moves one of the three examinees from absent to imported, giving 1 imported and 2
            // absent.
            using (var zip = ZipFile.Open(Path.Combine(dir, file), ZipArchiveMode.Create))
            using (var w = new StreamWriter(zip.CreateEntry("AnswerSheet.json").Open())) w.Write("[{\"TestCardNum\":\"K1\",\"ExamState\":4}]");
            r = Run(Call("Center.ImportAllResltPackages", new { exid = ids[0] }), Call("Center.GetOverViewInfo", new { examId = ids[0] }));
            Assert.Contains("\"importedCount\":1,\"absentCount\":2", r[1]);
        }

        [Fact]
        public void ExportsWriteTheirFiles()
        {
            var ids = ArrangedExam();
            var r = Run(Call("Center.exportAllExamInfo", new { exid = ids[0] }), Call("Center.ExportAllExamPassword", new { exid = ids[0] }), Call("Center.exportAdmins", new { exid = ids[0] }),
                Call("Center.ExportStuExamInfo", new { examId = ids[0], examCenterId = -1, onlyAbsent = true, keyWords = "", examState = 0, handInState = 0 }));
            // The first three replies give site-relative Urls, which are checked under
            // SiteHost.Root.
            foreach (var url in r.Take(3).Select(x => Regex.Match(x, "\"Url\":\"([^\"]+)\"").Groups[1].Value))
                Assert.True(File.Exists(SiteHost.Root + url), url);
            // The fourth reply gives an absolute path inside JSON; each escaped pair of
            // backslashes is turned back into one before the file is checked.
            Assert.True(File.Exists(Regex.Match(r[3], "\"data\":\"([^\"]+)\"").Groups[1].Value.Replace("\\\\", "\\")));
            // Gives school A's room a mail address, so SendExamInfo has a recipient.
            SiteHost.Scalar("UPDATE \"ClassRoom\" SET \"Email\" = 'room@example.org' WHERE \"SchoolID\" = " + ids[1]);
            Assert.Contains("\"ok\":true", Run(Call("Center.SendExamInfo", new { exid = ids[0] }))[0]);
            // Mail is written as files into /tmp/exam-mail. A file from the last minute that names
            // the address shows that this send produced it.
            Assert.Contains(Directory.GetFiles("/tmp/exam-mail"), f => File.ReadAllText(f).Contains("room@example.org") && File.GetLastWriteTime(f) > DateTime.Now.AddMinutes(-1));
            // Exporting again after the mail has been sent still succeeds.
            Assert.Contains("\"ok\":true", Run(Call("Center.exportAllExamInfo", new { exid = ids[0] }))[0]);
        }

        [Fact]
        public void TestCardsArePrintedFromThePageServedAtCurrentUrl()
        {
            var ids = ArrangedExam();
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8089/");
            listener.Start();
            // Answers every request with testCard.html from the site root. The loop ends when
            // listener.Stop makes GetContext throw, and the empty catch swallows that.
            new Thread(() => { try { while (true) { var c = listener.GetContext(); var b = File.ReadAllBytes(Path.Combine(SiteHost.Root, "testCard.html")); c.Response.OutputStream.Write(b, 0, b.Length); c.Response.Close(); } } catch { } }).Start();
            try
            {
                // Points CurrentUrl at the local listener, so the card pages are fetched from it;
                // the finally block resets the setting and stops the listener whatever the
                // outcome.
                SiteHost.Instance.Setting("Web.asmx", "CurrentUrl", "http://127.0.0.1:8089");
                var r = Run(Call("Center.CreateExamTestCard", new { examId = ids[0] }), Call("Center.GetExamTestCardState", new { examId = ids[0] }));
                Assert.Contains("\"ok\":true", r[0]);
                Assert.Contains("\"creating\":true", r[1]);
                // One PDF per examinee, so three files under testcards/<exam>.
                Assert.Equal(3, Directory.GetFiles(Path.Combine(SiteHost.Root, "testcards", ids[0].ToString()), "*.pdf").Length);
            }
            finally { SiteHost.Instance.Setting("Web.asmx", "CurrentUrl", "http://127.0.0.1:8080"); listener.Stop(); }
        }

        [Fact]
        public void ExamFeeImportMarksTheOrganisationUnpaid()
        {
            var exam = NewExam();
            var code = "O" + Tag();
            var org = Scalar("INSERT INTO \"ComGroup\" (\"Name\", \"Code\") VALUES ('单位', '" + code + "') RETURNING \"Id\"");
            // The organisation has an audited submission and a fee row for student P1 that is
            // already marked paid.
            Scalar("INSERT INTO \"OrgSubmitInfo\" (\"ExamID\", \"OrgId\", \"CenterAudit\") VALUES (" + exam + ", " + org + ", 1) RETURNING \"Id\"");
            Scalar("INSERT INTO \"ExamFees\" (\"ExamID\", \"OrgId\", \"StudentNum\", \"Payed\") VALUES (" + exam + ", " + org + ", 'P1', true) RETURNING \"Id\"");
            // Read before the import, so the change from paid to unpaid can be shown.
            var before = Run(Call("Center.GetOrgSubmitInfo", new { exid = exam }))[0];
            var book = new NPOI.XSSF.UserModel.XSSFWorkbook();
            var sheet = book.CreateSheet();
            // A header row, then one row of organisation code, student number P1 and a name, which
            // matches the existing fee row.
            sheet.CreateRow(0).CreateCell(0).SetCellValue("单位代码");
            var row = sheet.CreateRow(1);
            row.CreateCell(0).SetCellValue(code);
            row.CreateCell(1).SetCellValue("P1");
            row.CreateCell(2).SetCellValue("李四");
            var xlsx = new MemoryStream();
            book.Write(xlsx);
            Assert.Contains("导入成功", Upload("Web.Handlers.ExamFee", "f.xlsx", xlsx.ToArray(), null, "exid", exam.ToString()));
            Assert.Contains("\"payed\":true", before);
            // After the fee import, the same organisation reads as unpaid.
            Assert.Contains("\"payed\":false", Run(Call("Center.GetOrgSubmitInfo", new { exid = exam }))[0]);
        }
    }
}
