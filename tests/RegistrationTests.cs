/*
 * Covers exam registration: exam centers kept by units, units importing registrants who are then
 * audited, bound to centers and submitted for the parent unit's audit, people registering
 * themselves through pages and fetching tickets, and students exchanging exam attachments. Units
 * are ComGroup rows, and a unit session pairs its id under "userId" with its code. Exams are
 * created through Center.SaveBaseinfo and then given their state by direct SQL. Tag makes every
 * name unique per run, so tests neither clash with one another nor with rows left behind.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.JudgeTests;
using static Tests.LoginTests;
using BELDARIO.Exam.Enum;

namespace Tests
{
    public class RegistrationTests
    {
        /// <summary>
        /// The first six hex digits of a new Guid.
        /// </summary>
        private static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 6); }

        /// <summary>A unit under parent (0: none): its id; its code is "G" + name.</summary>
        private static int Group(string name, int parent)
        {
            // Path starts at ">0>" and adds the parent id and ">" when there is one: parent 12
            // gives ">0>12>". The name goes into the SQL unquoted, so it must not contain a quote.
            return Scalar("INSERT INTO \"ComGroup\" (\"Name\", \"Code\", \"Parent_ID\", \"Group_Flag\", \"Path\") VALUES ('" + name + "', 'G" + name + "', " + parent + ", 0, '>0>" + (parent > 0 ? parent + ">" : "") + "') RETURNING \"Id\"");
        }

        private static int Exam(string name, Enum_ExamState state)
        {
            // The exam ran a week ago for one day, with registration open and scheme type 2.
            var entity = new { id = 0, name, start = DateTime.Today.AddDays(-7).ToString("yyyy-MM-dd"), end = DateTime.Today.AddDays(-6).ToString("yyyy-MM-dd"), handin = 0, late = 10, length = 60, schemeType = 2, schemeId = "1", registerIsOpen = true };
            // The new exam's id is read from `"data":N` in the reply.
            var id = int.Parse(Regex.Match(SiteHost.Instance.Run(Admin, Call("Center.SaveBaseinfo", new { entity }))[0], "\"data\":(\\d+)").Groups[1].Value);
            // The state is set by SQL, and submissions stay open until tomorrow. Currency and
            // Position 0 match the filter that GetExams is called with further down.
            return Scalar("UPDATE \"Exams\" SET \"ExamState\" = " + (int)state + ", \"AllowSubmitEndTime\" = now() + interval '1 day', \"Currency\" = 0, \"Position\" = 0 WHERE \"Id\" = " + id + " RETURNING \"Id\"");
        }

        private static string Center(string name, int seats)
        {
            // One center with one room "101" of the given seats. Its admin name "王"+name is what
            // the lists later return as Contact or Admin.
            return new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(new { Name = name, Admin = "王" + name, Rooms = new[] { new { Name = "101", ComputersCount = seats } } });
        }

        private static string Upload(string handler, object[] session, byte[] file, int exam)
        {
            // ImportTests.Multipart uses boundary B, the one named in the content type. Code page
            // 28591 keeps the zip's bytes one char each.
            var body = Encoding.GetEncoding(28591).GetString(ImportTests.Multipart("file", "r.zip", file, "examId", exam.ToString()));
            return SiteHost.Instance.Run(session, Handler(handler, body, "multipart/form-data; boundary=B"))[0];
        }

        /// <summary>A zip of 考生.xlsx (rows: name, sex, ID card, phone, mail, QQ, unit code) and 照片/{ID card}.jpg, or of a.txt only.</summary>
        private static byte[] Archive(string code, bool withSheet, params string[] ids)
        {
            // The archive leaves the MemoryStream open, so ToArray still reads it after disposal
            // has written the zip's directory.
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                // A zip without 考生.xlsx drives the missing-sheet error.
                if (!withSheet) archive.CreateEntry("a.txt");
                else
                {
                    var book = new NPOI.XSSF.UserModel.XSSFWorkbook();
                    var sheet = book.CreateSheet();
                    // Row 0 is a header, so registrants start at row 1.
                    sheet.CreateRow(0).CreateCell(0).SetCellValue("姓名");
                    for (int i = 0; i < ids.Length; i++)
                    {
                        var row = sheet.CreateRow(i + 1);
                        // Name, sex and ID card come first, contact fields stay empty, and the
                        // unit code is the seventh column.
                        var cells = new[] { "人" + ids[i], "女", ids[i], "", "", "", code };
                        for (int c = 0; c < cells.Length; c++) row.CreateCell(c).SetCellValue(cells[c]);
                        // Every registrant gets a one-byte photo named by ID card.
                        using (var s = archive.CreateEntry("照片/" + ids[i] + ".jpg").Open()) s.WriteByte(1);
                    }
                    using (var s = archive.CreateEntry("考生.xlsx").Open()) book.Write(s);
                }
            }
            return zip.ToArray();
        }

        [Fact]
        public void UnitKeepsItsExamCentersAndRooms()
        {
            var t = Tag();
            var unit = new object[] { "userId", Group("U" + t, 0), "Code", "GU" + t };
            // The batch gives, in order: a name with "/", a center whose only room has 0 seats, a
            // valid center, the same name again, and the list.
            var r = SiteHost.Instance.Run(unit, Call("company.SaveExamCenterOrg", new { examCenterOrg = Center("a/" + t, 3) }), Call("company.SaveExamCenterOrg", new { examCenterOrg = Center("C" + t, 0) }),
                Call("company.SaveExamCenterOrg", new { examCenterOrg = Center("C" + t, 3) }), Call("company.SaveExamCenterOrg", new { examCenterOrg = Center("C" + t, 3) }), Call("company.GetExamCenterOrgs"));
            Assert.Contains("考点名称不能包含 “/”", r[0]);
            Assert.Contains("考点至少要有一个机位数大于0的考场", r[1]);
            Assert.Contains("\"ok\":true", r[2]);
            Assert.Contains("系统中已经存在名为C" + t + "的考点", r[3]);
            Assert.Contains("\"RoomsCount\":1,\"ComputerCount\":3,\"Contact\":\"王C" + t + "\"", r[4]);
            var center = Scalar("SELECT \"Id\" FROM \"ComGroup\" WHERE \"Name\" = 'C" + t + "'");
            // An ExamCenter row now refers to the center. It is removed again at the end of the
            // test.
            Scalar("INSERT INTO \"ExamCenter\" (\"SchoolID\", \"Name\") VALUES (" + center + ", 'x') RETURNING \"Id\"");
            r = SiteHost.Instance.Run(unit, Call("company.GetExamCenterOrg", new { id = center }), Call("SystemMgr.GetRoomList", new { page = 1, limit = 10, schoolId = center }),
                Call("company.DeleteExamCenterOrg", new { id = center }), Call("company.GetExamCenterOrgs"));
            Assert.Contains("\"Admin\":\"王C" + t + "\"", r[0]);
            Assert.Contains("\"name\":\"101\"", r[1]);
            Assert.Contains("\"ok\":true", r[2]);
            Assert.Contains("\"Count\":0", r[3]);
            // Deletion doesn't remove the row: the center stays with Status 1 and drops out of the
            // list, as the count of 0 shows.
            Assert.Equal(1, Scalar("SELECT \"Status\" FROM \"ComGroup\" WHERE \"Id\" = " + center));
            Scalar("DELETE FROM \"ExamCenter\" WHERE \"SchoolID\" = " + center);
        }

        [Fact]
        public void RegistrantsGoFromImportThroughAuditToTheCenter()
        {
            var t = Tag();
            // The unit is created under the parent, which gets its own session below.
            int parentId = Group("P" + t, 0), unitId = Group("U" + t, parentId), exam = Exam("E" + t, Enum_ExamState.Created);
            object[] unit = { "userId", unitId, "Code", "GU" + t }, parent = { "userId", parentId, "Code", "GP" + t };
            Assert.Contains("未找到 考生.xlsx 文件", Upload("Web.CompanyImportRegisters", unit, Archive("", false), exam));
            // Here the unit code column is empty, since the uploading unit's own session is used.
            Assert.Contains("导入成功", Upload("Web.CompanyImportRegisters", unit, Archive("", true, "1" + t, "2" + t), exam));
            // The parent imports the second ID card again under the unit's code, and the reply
            // reports it as already registered.
            Assert.Contains("已在本场考试报名", Upload("Web.ImportRegisters", parent, Archive("GU" + t, true, "2" + t), exam));
            // Photos are stored as Register/<exam id>/<ID card>.jpg.
            Assert.True(File.Exists(Path.Combine(SiteHost.Root, "Register", exam.ToString(), "1" + t + ".jpg")));
            // The lowest and highest Register ids of this exam are the two imported rows, joined
            // as "min,max" for AuditStudents.
            var ids = Scalar("SELECT min(\"Id\") FROM \"Register\" WHERE \"ExamId\" = " + exam) + "," + Scalar("SELECT max(\"Id\") FROM \"Register\" WHERE \"ExamId\" = " + exam);
            var r = SiteHost.Instance.Run(unit, Call("company.GetCompanyStudents", new { auditState = 1, examId = exam }), Call("company.ExportStudents", new { auditState = 1, examId = exam }),
                Call("company.AuditStudents", new { ids, pass = true }), Call("company.SaveExamCenterOrg", new { examCenterOrg = Center("C" + t, 3) }), Call("company.GetUnBindStudentsCount", new { examId = exam }));
            Assert.Contains("\"imageUrl\":\"/Register/" + exam + "/1" + t + ".jpg\"", r[0]);
            Assert.Contains("\"StudentsCount\":2", r[0]);
            // The export answers with a path under temp. The file it names must exist.
            Assert.True(File.Exists(Path.Combine(SiteHost.Root, Regex.Match(r[1], "/(temp/[^\"]+)").Groups[1].Value)));
            // After the audit, both registrants count as not yet bound to a center.
            Assert.Contains("\"count\":2", r[4]);
            var center = Scalar("SELECT \"Id\" FROM \"ComGroup\" WHERE \"Name\" = 'C" + t + "'");
            var time = Scalar("INSERT INTO \"SessionTime\" (\"ExamID\", \"StartTime\") VALUES (" + exam + ", '2030-01-02 09:00') RETURNING \"Id\"");
            Scalar("INSERT INTO \"ClassRoom\" (\"SchoolID\", \"RoomName\") VALUES (" + center + ", '102') RETURNING \"Id\"");
            // Binding 3 exceeds the 2 unbound registrants and is refused, while binding 2
            // succeeds. Deleting the center is refused while the exam is unfinished, and the
            // submission leaves the unit's state at 1.
            r = SiteHost.Instance.Run(unit, Call("company.GetExamCenters", new { examId = exam }), Call("company.BindStudents", new { examId = exam, examCenterId = center, studentsCount = 3, sessionTimeId = time }),
                Call("company.BindStudents", new { examId = exam, examCenterId = center, studentsCount = 2, sessionTimeId = time }), Call("company.GetBindStudents", new { examId = exam }),
                Call("company.DeleteExamCenterOrg", new { id = center }), Call("company.SubmitToParentAudit", new { examId = exam }), Call("company.GetParentAuditState", new { examId = exam }));
            Assert.Contains("\"name\":\"C" + t + "\",\"checked\":true,\"computersCount\":3", r[0]);
            Assert.Contains("不超过未绑定的人数", r[1]);
            // The session time is shown as month-day and hour:minute, so '2030-01-02 09:00'
            // becomes "01-02 09:00".
            Assert.Contains("\"studentsCount\":2,\"roundsCount\":1,\"sessionTime\":\"01-02 09:00\"", r[3]);
            Assert.Contains("本考点还有未结束的考试", r[4]);
            Assert.Contains("\"state\":1", r[6]);
            // The parent's first Submit fails because the unit is still unaudited. After the audit
            // and the session binding, Submit succeeds and the state becomes 2, and Reback returns
            // it to 0.
            r = SiteHost.Instance.Run(parent, Call("audit.Submit", new { examId = exam, sessionTimes = "" }), Call("audit.GetCompanyStudentsInfo", new { examId = exam, auditState = 1 }),
                Call("audit.Audit", new { schoolIds = unitId.ToString(), examId = exam, pass = true }), Call("audit.BindExamCenterSessionTime", new { examId = exam, examCenterId = center, sessionId = time }),
                Call("audit.GetExamCentersBindInfo", new { examId = exam }), Call("audit.Submit", new { examId = exam, sessionTimes = "" }), Call("audit.GetSubmitInfo", new { examId = exam }), Call("audit.GetCreatingExams"),
                Call("audit.Reback", new { examId = exam }), Call("audit.GetSubmitInfo", new { examId = exam }));
            Assert.Contains("还有未审核单位报名信息", r[0]);
            Assert.Contains("\"companyCode\":\"GU" + t + "\",\"studentsCount\":2,\"examCenterInfos\":[\"C" + t + "(2)\"]", r[1]);
            Assert.Contains("\"schoolNames\":[\"U" + t + "(2)\"],\"studentCount\":2,\"sessionTime\":\"2030-01-02 09:00\"", r[4]);
            Assert.Contains("\"ok\":true", r[5]);
            Assert.Contains("\"state\":2", r[6]);
            Assert.Contains("\"examName\":\"E" + t + "\"", r[7]);
            Assert.Contains("\"ok\":true", r[8]);
            Assert.Contains("\"state\":0", r[9]);
            // The parent has already sent the submission back, so the unit has nothing pending to
            // take back.
            Assert.Contains("没有待审核的提交", SiteHost.Instance.Run(unit, Call("company.Reback", new { examId = exam }))[0]);
        }

        [Fact]
        public void ImportedCentersAndStudentsOfTheUnits()
        {
            var t = Tag();
            int parentId = Group("P" + t, 0), unitId = Group("U" + t, parentId), exam = Exam("E" + t, Enum_ExamState.Created);
            // The center and the student are inserted as data already imported for the unit, with
            // no handler involved.
            Scalar("INSERT INTO \"ExamCenter\" (\"ExamID\", \"SchoolID\", \"Name\") VALUES (" + exam + ", " + unitId + ", 'K" + t + "') RETURNING \"Id\"");
            Scalar("INSERT INTO \"ExamStudent\" (\"ExamID\", \"SchoolID\", \"RealName\", \"StudentNum\", \"Gender\") VALUES (" + exam + ", " + unitId + ", 'S" + t + "', 'N" + t + "', 2) RETURNING \"Id\"");
            var r = SiteHost.Instance.Run(new object[] { "userId", parentId }, Call("audit.GetImportedExamCenters", new { examId = exam }), Call("audit.GetImportedStudents", new { examId = exam }));
            Assert.Contains("\"examName\":\"E" + t + "\",\"examCenterName\":\"K" + t + "\",\"roomCount\":0", r[0]);
            // Gender 2 is shown as 女.
            Assert.Contains("\"name\":\"S" + t + "\",\"studentNum\":\"N" + t + "\",\"gender\":\"女\"", r[1]);
        }

        /// <summary>Opens the page in the browser's session and posts it back with these fields.</summary>
        private static string Post(string path, params string[] fields)
        {
            // The page is fetched first, so Form can fill the fields into its current hidden state
            // before the same browser posts it back.
            return SiteHost.Instance.Browse(path, "", Encoding.UTF8.GetBytes(SiteHost.Form(SiteHost.Instance.Browse(path), fields)));
        }

        [Fact]
        public void PersonRegistersEditsAndFetchesTheTicket()
        {
            var t = Tag();
            int unitId = Group("U" + t, 0), exam = Exam("E" + t, Enum_ExamState.RegOpened);
            Assert.Contains("\"name\":\"E" + t + "\"", SiteHost.Instance.Run(new object[0], Call("Register1.GetExams", new { position = 0, currency = 0 }))[0]);
            // A new browser starts a session of its own, so photo and form state from other tests
            // don't carry over.
            SiteHost.Instance.NewBrowser();
            // Field/value pairs. The exam id sits at index 7, which the third post blanks out.
            string[] form = { "Name", "李" + t, "Sex", "2", "IDCard", "I" + t, "ExamSelector", exam.ToString(), "CompanyCodeBox", "GU" + t, "Save", "报名" };
            Assert.Contains("注册失败！没有照片", Post("Register.aspx", form));
            // Only the unit code is swapped for "X", so the unit lookup is the check that fails.
            Assert.Contains("alert('未找到对应的单位')", Post("Register.aspx", form.Select(f => f == "GU" + t ? "X" : f).ToArray()));
            Assert.Contains("alert('请选择考试')", Post("Register.aspx", form.Select((f, i) => i == 7 ? "" : f).ToArray()));
            var page = SiteHost.Instance.Browse("Register.aspx");
            // An upload with no file name and no bytes still answers 200.
            Assert.StartsWith("200", SiteHost.Instance.Browse("Register.aspx", "", ImportTests.Multipart("FileUpload1", "", new byte[0], SiteHost.Hidden(page, "ImageUploadBtn", "上传照片")), "multipart/form-data; boundary=B"));
            // Bytes that aren't a picture are refused, even under a .jpg name.
            Assert.Contains("alert('请上传图片')", SiteHost.Instance.Browse("Register.aspx", "", ImportTests.Multipart("FileUpload1", "p.jpg", Encoding.UTF8.GetBytes("text"), SiteHost.Hidden(page, "ImageUploadBtn", "上传照片")), "multipart/form-data; boundary=B"));
            // The page returned after a good upload carries the photo in its state, so the
            // registration is posted from that page and not from a fresh one.
            page = SiteHost.Instance.Browse("Register.aspx", "", ImportTests.Multipart("FileUpload1", "p.jpg", ProblibTests.Png, SiteHost.Hidden(page, "ImageUploadBtn", "上传照片")), "multipart/form-data; boundary=B");
            Assert.Contains("注册成功", SiteHost.Instance.Browse("Register.aspx", "", Encoding.UTF8.GetBytes(SiteHost.Form(page, form))));
            // Registering the same ID card for the same exam again is refused.
            Assert.Contains("身份证号I" + t + "已在本场考试报名", Post("Register.aspx", form));
            Assert.Contains("身份证号与姓名不匹配", Post("Signup.aspx", "TestCardNumber", "I" + t, "RealName", "X", "ExamSelector", exam.ToString(), "Button1", "x"));
            // A matching ID card and name is answered with a redirect.
            Assert.StartsWith("302", Post("Signup.aspx", "TestCardNumber", "I" + t, "RealName", "李" + t, "ExamSelector", exam.ToString(), "Button1", "x"));
            // The redirect leaves the session holding the registration, so Register.aspx now
            // preselects the exam and sex 2.
            page = SiteHost.Instance.Browse("Register.aspx");
            Assert.Contains("<option selected=\"selected\" value=\"" + exam + "\">", page);
            Assert.Contains("<option selected=\"selected\" value=\"2\">", page);

            // The student row uses the ID card as StudentNum, which the ticket lookup matches on.
            Scalar("INSERT INTO \"ExamStudent\" (\"ExamID\", \"RealName\", \"StudentNum\") VALUES (" + exam + ", '李" + t + "', 'I" + t + "') RETURNING \"Id\"");
            string[] ticket = { "TestCardNumber", "I" + t, "RealName", "李" + t, "ExamSelector", exam.ToString(), "Button3", "x" };
            // Button3 asks for the ticket, which is refused while the exam is unpublished.
            Assert.Contains("考试还未发布", Post("Signup.aspx", ticket));
            Scalar("UPDATE \"Exams\" SET \"ExamState\" = " + (int)Enum_ExamState.Published + " WHERE \"Id\" = " + exam + " RETURNING \"Id\"");
            Directory.CreateDirectory(Path.Combine(SiteHost.Root, "testcards", exam.ToString()));
            // The ticket is looked up as testcards/<exam id>/<ID card>.pdf and sent back as the
            // body as it stands.
            File.WriteAllText(Path.Combine(SiteHost.Root, "testcards", exam.ToString(), "I" + t + ".pdf"), "%PDF-1");
            Assert.Equal("200\n%PDF-1", Post("Signup.aspx", ticket));
        }

        [Fact]
        public void StudentFetchesAndHandsInAnAttachment()
        {
            var t = Tag();
            // AttachFileName holds a full Windows path, and AttachData holds the file content.
            var problem = Scalar("INSERT INTO \"Problem\" (\"AttachFileName\", \"AttachData\") VALUES ('C:\\d\\附" + t + ".txt', 'XY') RETURNING \"Id\"");
            var exam = Scalar("INSERT INTO \"Exams\" (\"ExamName\", \"ExamTime\") VALUES ('A" + t + "', 60) RETURNING \"Id\"");
            var es = Scalar("INSERT INTO \"ExamSession\" (\"ExamId\", \"EndTime\") VALUES (" + exam + ", now() + interval '1 hour') RETURNING \"Id\"");
            // The user id is "99" followed by the exam id, so each run gets its own user. The
            // session below parses the same string.
            var sheet = Scalar("INSERT INTO \"AnswerSheet\" (\"ExamID\", \"ExamSessionID\", \"UserID\", \"ExamStartTime\", \"ExamState\") VALUES (" + exam + ", " + es + ", 99" + exam + ", now(), 0) RETURNING \"Id\"");
            Scalar("INSERT INTO \"AnswerSheetDetail\" (\"AnswerSheetID\", \"ProblemIndex\", \"ProblemID\") VALUES (" + sheet + ", 1, " + problem + ") RETURNING \"Id\"");
            // The session names the user and the answer sheet as ASID. Index 1 refers to the sheet
            // detail with ProblemIndex 1.
            var r = SiteHost.Instance.Run(new object[] { "userId", int.Parse("99" + exam), "ASID", sheet }, Handler("Web.Handlers.GetExAttachment?index=1", null),
                Handler("Web.Handlers.SaveExAttachment", Encoding.UTF8.GetString(ImportTests.Multipart("answer", "a.txt", new byte[] { 65, 66 }, "index", "1")), "multipart/form-data; boundary=B"),
                Handler("Web.Handlers.GetExAttachment?index=1&arxd=true", null));
            Assert.Equal("XY", r[0]);
            Assert.Contains("\"ok\":true", r[1]);
            Assert.Equal("AB", r[2]);
            // Rows are deleted children first, so no row is left pointing at one already gone.
            Scalar("DELETE FROM \"AnswerSheetDetail\" WHERE \"AnswerSheetID\" = " + sheet + "; DELETE FROM \"AnswerSheet\" WHERE \"Id\" = " + sheet + "; DELETE FROM \"ExamSession\" WHERE \"Id\" = " + es
                + "; DELETE FROM \"Exams\" WHERE \"Id\" = " + exam + "; DELETE FROM \"Problem\" WHERE \"Id\" = " + problem);
        }

        [Fact]
        public void AttachmentsNeedALogin()
        {
            var r = SiteHost.Instance.Run(new object[0], Handler("Web.Handlers.GetExAttachment?index=1", null),
                Handler("Web.Handlers.SaveExAttachment", Encoding.UTF8.GetString(ImportTests.Multipart("answer", "a.txt", new byte[] { 65 }, "index", "1")), "multipart/form-data; boundary=B"));
            // Without a login the attachment fetch returns an empty body and the save answers
            // ok:false.
            Assert.Equal("", r[0]);
            Assert.Contains("\"ok\":false", r[1]);
        }
    }
}
