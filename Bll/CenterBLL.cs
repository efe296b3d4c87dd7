/*
 * Collects partial business classes for exam-centre work: reading and writing spreadsheets,
 * sending mail, setting up exam centres and rooms, and importing exam students on a background
 * thread. Other classes count answer sheets and packages and handle org submissions, audits and
 * fees. Every import follows one path. ExportExcel.Read turns a CSV, XML or workbook file into
 * trimmed string rows, and each importer resolves schools or units by code through ComGroupBLL
 * before creating or updating rows. Area filtering goes through ExamBLL.InArea and
 * ExamBLL.SchoolIdsInArea.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using UserInfo = BELDARIO.Exam.Model.Entity.UserInfo;

namespace BELDARIO.Exam.BLL
{
    /// <summary>表格文件：读出各行（首行为表头，略过），写出 .xls</summary>
    public static partial class ExportExcel
    {
        /// <summary>
        /// CSV drops its first line and workbooks start at row index 1, so both skip the header.
        /// For XML, the rows of the DataSet's first table are returned as read.
        /// </summary>
        public static List<string[]> Read(string path, Enum_SpreadSheetExtension ext, Encoding encoding)
        {
            if (ext == Enum_SpreadSheetExtension.Csv)
                return File.ReadAllLines(path, encoding).Skip(1).Where(x => x.Trim() != "").Select(x => x.Split(',').Select(c => c.Trim()).ToArray()).ToList();
            if (ext == Enum_SpreadSheetExtension.Xml)
            {
                var ds = new DataSet();
                ds.ReadXml(path);
                return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(c => c.ToString().Trim()).ToArray()).ToList();
            }
            // Any other extension is opened through NPOI's WorkbookFactory, which accepts both
            // .xls and .xlsx; only the first sheet is read.
            var sheet = WorkbookFactory.Create(path).GetSheetAt(0);
            var rows = new List<string[]>();
            for (int i = 1; i <= sheet.LastRowNum; i++)
            {
                var row = sheet.GetRow(i);
                // Missing rows and rows with no cells are skipped. LastCellNum is one past the
                // last cell index, so Range(0, LastCellNum) covers every column.
                if (row == null || row.LastCellNum <= 0) continue;
                // Null cells become empty strings, which keeps later columns at their positions.
                var cells = Enumerable.Range(0, row.LastCellNum).Select(c => row.GetCell(c) == null ? "" : row.GetCell(c).ToString().Trim()).ToArray();
                // Rows whose cells are all empty after trimming are left out.
                if (cells.Any(c => c != "")) rows.Add(cells);
            }
            return rows;
        }

        public static string Write(string path, string[] header, IEnumerable<string[]> rows)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The format follows the extension: .xlsx gets an XSSF workbook, and any other name
            // gets the HSSF .xls format.
            var book = path.EndsWith(".xlsx") ? (IWorkbook)new NPOI.XSSF.UserModel.XSSFWorkbook() : new HSSFWorkbook();
            var sheet = book.CreateSheet();
            int i = 0;
            // The header becomes row 0 and the data rows follow it; null cells are written as
            // empty strings.
            foreach (var cells in new[] { header }.Concat(rows))
            {
                var row = sheet.CreateRow(i++);
                for (int c = 0; c < cells.Length; c++) row.CreateCell(c).SetCellValue(cells[c] ?? "");
            }
            // File.Create overwrites an existing file; the path is returned so callers can attach
            // or list it.
            using (var fs = File.Create(path)) book.Write(fs);
            return path;
        }
    }

    /// <summary>按 Web.config 的 system.net/mailSettings/smtp 发邮件（Mono 的 SmtpClient 不读其中的投递方式与拾取目录，这里取来）</summary>
    public static class Mail
    {
        public static void Send(string to, string subject, string body, string attachment)
        {
            // The smtp section is read on every call, and its From address is the sender.
            var cfg = (System.Net.Configuration.SmtpSection)System.Configuration.ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            // A using statement accepts a null resource, so with no attachment there is nothing to
            // dispose.
            using (var msg = new System.Net.Mail.MailMessage(cfg.From, to, subject, body))
            using (var smtp = new System.Net.Mail.SmtpClient { DeliveryMethod = cfg.DeliveryMethod, PickupDirectoryLocation = cfg.SpecifiedPickupDirectory.PickupDirectoryLocation })
            using (var file = attachment != null ? new System.Net.Mail.Attachment(attachment) : null)
            {
                // A configured pickup directory is created first, so pickup delivery finds the
                // folder.
                if (smtp.PickupDirectoryLocation != null) Directory.CreateDirectory(smtp.PickupDirectoryLocation);
                if (file != null) msg.Attachments.Add(file);
                smtp.Send(msg);
            }
        }
    }

    public partial class ExamCenterBLL
    {
        private readonly EntityDAL<ExamCenter> dal = new EntityDAL<ExamCenter>();
        private readonly EntityDAL<ExamRoom> rooms = new EntityDAL<ExamRoom>();

        /// <summary>areaCode 为地区代码时数其中（含下级）的考点，否则为考点所在学校的 Id</summary>
        public int RetrieveExamCentersCountByAreaCode(int examId, string areaCode)
        {
            // A six-character areaCode is treated as an area code and checked in memory against
            // every centre of the exam through ExamBLL.InArea. Any other value is parsed as a
            // school Id, and a non-numeric value makes int.Parse throw FormatException.
            return areaCode.Length == 6 ? dal.Retrieve(new { ExamID = examId }).Count(x => ExamBLL.InArea(x.AreaCode, areaCode, true)) : dal.Count(new { ExamID = examId, SchoolID = int.Parse(areaCode) });
        }

        /// <summary>地区内登记了机房的学校</summary>
        public List<int> RetrieveAllCanBeExamcenterSchoolIdsByAreaCode(string areaCode)
        {
            // Schools that own at least one classroom are collected in a set, so the area's school
            // list is filtered with constant-time lookups.
            var withRooms = new HashSet<int>(new EntityDAL<ClassRoom>().Retrieve(null).Where(x => x.SchoolID.HasValue).Select(x => x.SchoolID.Value));
            return ExamBLL.SchoolIdsInArea(areaCode).Where(withRooms.Contains).ToList();
        }

        public void RetrieveAddedExamCenterIDs(int examId, out List<int> ids)
        {
            // Centres without a school are left out, so the list holds school Ids, not centre Ids.
            ids = dal.Retrieve(new { ExamID = examId }).Where(x => x.SchoolID.HasValue).Select(x => x.SchoolID.Value).ToList();
        }

        /// <summary>新建考点：取学校的名称、代码、地区，学校的机房作为考场</summary>
        public Enum_Result CreateExamCenter(ExamCenter center, out int id)
        {
            var school = center.SchoolID.HasValue ? new EntityDAL<ComGroup>().Retrieve(center.SchoolID.Value) : null;
            // Name, code and area fall back to the school's values only where the caller left them
            // null.
            if (school != null)
            {
                center.Name = center.Name ?? school.Name;
                center.Code = center.Code ?? school.Code;
                center.AreaCode = center.AreaCode ?? school.AreaCode;
            }
            // Create returns the new Id, which links the rooms created below to this centre.
            id = dal.Create(center);
            if (school != null)
                foreach (var r in new EntityDAL<ClassRoom>().Retrieve(new { SchoolID = school.Id }))
                    rooms.Create(new ExamRoom { ExamID = center.ExamID, ExamCenterID = id, ClassRoomID = r.Id, RoomName = r.RoomName, ComputerCount = r.ComputerCount ?? 0 });
            return Enum_Result.成功;
        }

        public Enum_Result Update(ExamCenter center)
        {
            return dal.Update(center) > 0 ? Enum_Result.成功 : Enum_Result.失败;
        }

        public void DeleteExamCenter(int id)
        {
            // Rooms and centre binds that refer to the centre are removed before the centre
            // itself.
            rooms.Delete(new { ExamCenterID = id });
            new EntityDAL<ExamCenterBind>().Delete(new { ExamCenterID = id });
            dal.Delete(id);
        }

        public int RetrieveExamCenterCount(int examId)
        {
            return dal.Count(new { ExamID = examId });
        }

        public List<ExamCenter> RetrieveExamCentersByExamID(int examId)
        {
            return dal.Retrieve(new { ExamID = examId });
        }
    }

    public partial class ExamRoomBLL
    {
        public int RetrieveExamRoomCount(int examId)
        {
            return new EntityDAL<ExamRoom>().Count(new { ExamID = examId });
        }

        /// <summary>导入考点与考场：每行 考点名称、考点代码、考场名称、机位数；考点代码为学校代码时考点即该校</summary>
        public void ImportExamCentersAndRooms(int examId, string areaCode, int groupId, string path)
        {
            var centers = new EntityDAL<ExamCenter>();
            // Any name not ending in .csv (case ignored) is read as a workbook.
            var ext = path.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) ? Enum_SpreadSheetExtension.Csv : Enum_SpreadSheetExtension.Xlsx;
            foreach (var row in ExportExcel.Read(path, ext, Encoding.UTF8))
            {
                // An existing centre of this exam with the row's code is reused, so several rows
                // sharing a code add rooms to one centre.
                var center = centers.Retrieve(new { ExamID = examId, Code = row[1] }).FirstOrDefault();
                int centerId;
                if (center != null) centerId = center.Id.Value;
                else
                {
                    // Otherwise the code is looked up as a school. If none matches, the new centre
                    // is attached to the caller's groupId and areaCode.
                    var school = new ComGroupBLL().Retrieve(row[1]);
                    centerId = centers.Create(new ExamCenter { ExamID = examId, Name = row[0], Code = row[1], SchoolID = school == null ? groupId : school.Id, AreaCode = school == null ? areaCode : school.AreaCode });
                }
                // Each row needs at least four cells, and the fourth must parse as an integer, or
                // int.Parse throws.
                new EntityDAL<ExamRoom>().Create(new ExamRoom { ExamID = examId, ExamCenterID = centerId, RoomName = row[2], ComputerCount = int.Parse(row[3]) });
            }
        }
    }

    public partial class ExamStudentBLL
    {
        public void DeleteExamStudents(int examId, int[] ids)
        {
            dal.Delete(new { ExamID = examId, Id_IN = ids });
        }

        public void DeleteExamStudents(int examId, int schoolId)
        {
            dal.Delete(new { ExamID = examId, SchoolID = schoolId });
        }

        public int RetrieveExamStudentsCount(int examId, string areaCode)
        {
            // Counts the exam's students whose school lies in the area given by
            // ExamBLL.SchoolIdsInArea.
            return dal.Count(new { ExamID = examId, SchoolID_IN = ExamBLL.SchoolIdsInArea(areaCode).ToArray() });
        }

        public int RetrieveExamStudentsCount(int examId, int schoolId)
        {
            return dal.Count(new { ExamID = examId, SchoolID = schoolId });
        }

        public List<ExamStudent> Retrieve(Filter_ExamStudent filter, int pageSize, int pageIndex, ref int count, object sort)
        {
            // Only ExamID and SchoolID from the filter are applied; count receives the total row
            // count from the DAL.
            return dal.Retrieve(new { filter.ExamID, filter.SchoolID }, null, pageSize, pageIndex, out count);
        }

        public int RetrieveExamStudentCount(int examId)
        {
            return dal.Count(new { ExamID = examId });
        }

        public IEnumerable<ExamStudent> RetrieveStudentsByExamID(int examId)
        {
            return dal.Retrieve(new { ExamID = examId });
        }
    }

    public partial class StudentUserBLL
    {
        /// <summary>后台导入的进度</summary>
        public class ImportStudentsResult
        {
            /// <summary>
            /// The worker thread writes these fields and callers poll them. IsCompleted becomes
            /// true after both success and failure, and Message holds the error text on failure.
            /// </summary>
            public bool IsCompleted { get; set; }
            public int DonePercent { get; set; }
            public string Message { get; set; }
        }

        /// <summary>表格存到 tempPath 后在后台导入，返回可查看进度的对象</summary>
        public ImportStudentsResult ImportCenterStudentAsync(Stream file, Enum_SpreadSheetExtension ext, Encoding encoding, int examId, string tempPath)
        {
            Directory.CreateDirectory(tempPath);
            // The file is named by a new Guid with the enum's name as its extension, e.g. .Xlsx.
            var path = Path.Combine(tempPath, Guid.NewGuid().ToString("N") + "." + ext);
            // The stream is copied to disk before the thread starts, so the thread reads the file
            // rather than the caller's stream.
            using (var fs = File.Create(path)) file.CopyTo(fs);
            var result = new ImportStudentsResult();
            // The method returns at once with the shared result object while a separate thread
            // runs the import.
            new Thread(() =>
            {
                // Any exception stops the import at the current row and keeps its message;
                // IsCompleted is set in both cases.
                try { Import(ExportExcel.Read(path, ext, encoding), examId, result); }
                catch (Exception ex) { result.Message = ex.Message; }
                result.IsCompleted = true;
            }).Start();
            return result;
        }

        public void ImportCenterStudentNew(Stream file, int userId, Enum_SpreadSheetExtension ext, Encoding encoding, int examId, string tempPath)
        {
            var path = Path.GetTempFileName();
            using (var fs = File.Create(path)) file.CopyTo(fs);
            // Runs the same import synchronously with a throwaway progress object, so exceptions
            // reach the caller.
            Import(ExportExcel.Read(path, ext, encoding), examId, new ImportStudentsResult());
        }

        /// <summary>每行 准考证号、姓名、证件号、学校代码、性别、邮箱；同一证件号的考生改为新的信息</summary>
        private static void Import(List<string[]> rows, int examId, ImportStudentsResult result)
        {
            var students = new EntityDAL<ExamStudent>();
            var groups = new ComGroupBLL();
            for (int i = 0; i < rows.Count; i++)
            {
                // Each row is padded with six empty strings, so short rows can still be indexed
                // from 0 to 5.
                var r = rows[i].Concat(Enumerable.Repeat("", 6)).ToArray();
                var school = groups.Retrieve(r[3]);
                // The reported row number is i + 2 because the header is sheet row 1 and rows are
                // counted from 1; for example, i = 0 reports row 2.
                if (school == null) throw new ApplicationException("第" + (i + 2) + "行：学校代码" + r[3] + "不存在");
                // Gender is 女 only for that exact text; any other value, including an empty cell,
                // becomes 男.
                var s = new ExamStudent { ExamID = examId, TestCardNum = r[0], RealName = r[1], StudentNum = r[2], SchoolID = school.Id, SchoolName = school.Name, Gender = r[4] == "女" ? Enum_Sex.女 : Enum_Sex.男, Email = r[5] };
                // Students are matched by StudentNum within the exam. A match is updated under its
                // existing Id.
                var old = students.Retrieve(new { ExamID = examId, StudentNum = r[2] }).FirstOrDefault();
                if (old != null) { s.Id = old.Id; students.Update(s); }
                else
                {
                    // A new student gets a random password from 100000 to 999998, because Next
                    // excludes its upper bound. The generator is seeded from a new Guid's hash.
                    s.Password = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999).ToString();
                    students.Create(s);
                }
                // Integer percent after each row; for example, row 3 of 8 gives 300 / 8 = 37.
                result.DonePercent = (i + 1) * 100 / rows.Count;
            }
            // After all rows, the exam's StudentCount is recounted from the stored students rather
            // than taken from the file.
            new EntityDAL<Exams>().Update(new Exams { Id = examId, StudentCount = students.Count(new { ExamID = examId }) });
        }
    }

    public partial class ExamSessionBLL
    {
        public int RetrieveExamSessionCount(int examId)
        {
            return new EntityDAL<ExamSession>().Count(new { ExamId = examId });
        }
    }

    public partial class SessionTimeBLL : BLL_Root
    {
        public int RetrieveSessionTimeCount(int examId)
        {
            return new EntityDAL<SessionTime>().Count(new { ExamID = examId });
        }
    }

    public partial class CenterExamLogBLL
    {
        public CenterExamLogBLL() { }

        public class LogRow
        {
            public DateTime? OperateTime { get; set; }
            public string OperationInfo { get; set; }
            public Enum_CenterExamLogType OperationType { get; set; }
        }

        /// <summary>考生在考试各场次中的考生端日志</summary>
        public IEnumerable<LogRow> RetrieveStudentCenterExamLog(int examId, int userId)
        {
            // The exam's session Ids are gathered first, so the logs come from one query ordered
            // by Time. A null Type becomes the enum's default value.
            var esIds = new EntityDAL<ExamSession>().Retrieve(new { ExamId = examId }).Select(x => x.Id.Value).ToArray();
            return new EntityDAL<CenterExamLog>().Retrieve(new { ExamSessionID_IN = esIds, UserID = userId }, null, "\"Time\"")
                .Select(x => new LogRow { OperateTime = x.Time, OperationInfo = x.Content, OperationType = x.Type.GetValueOrDefault() }).ToList();
        }
    }

    public partial class ExamIdentityUserBindInfosBLL
    {
        public List<ExamIdentityUserBindInfos> Retrieve(Filter_ExamIdentityUserBindInfos filter, object fuzzy)
        {
            return dal.Retrieve(new { filter.ExamID });
        }
    }

    public partial class UserBLL
    {
        public List<UserInfo> Retrieve(List<int> ids, object fuzzy)
        {
            return new EntityDAL<UserInfo>().Retrieve(new { Id_IN = ids.ToArray() });
        }
    }

    public partial class ComGroupBLL
    {
        public IEnumerable<ComGroup> Retrieve(Filter_ComGroup filter)
        {
            // Ids_NotIn is applied in memory after the query. The other conditions go to the DAL,
            // with lists turned into arrays and nulls passed on.
            return dal.Retrieve(new { Id_IN = filter.Ids == null ? null : filter.Ids.ToArray(), filter.AreaCode, filter.Group_Flag, filter.Parent_ID,
                Parent_ID_IN = filter.Parent_IDs == null ? null : filter.Parent_IDs.ToArray(), Status_IsNull = filter.StatusIsNull })
                .Where(g => filter.Ids_NotIn == null || !filter.Ids_NotIn.Contains(g.Id.Value));
        }
    }

    public partial class AnswerSheetBLL
    {
        private static readonly EntityDAL<AnswerSheet> sheets = new EntityDAL<AnswerSheet>();

        /// <summary>考生中没有开考答卷的人数</summary>
        public int RetrieveAbsentCount(int examId)
        {
            // Absent is the number of exam students minus the sheets at OnExamination or a later
            // state; for example, 120 students and 110 such sheets give 10.
            return new EntityDAL<ExamStudent>().Count(new { ExamID = examId }) - sheets.Count(new { ExamID = examId, ExamState_GE = Enum_ExamState.OnExamination });
        }

        public int RetrieveCheatCount(int examId)
        {
            return sheets.Count(new { ExamID = examId, CenterStudentState = Enum_StudentState.Fraud });
        }

        public int RetrieveManualSubmitCount(int examId)
        {
            return sheets.Count(new { ExamID = examId, IsManulSubmit = true });
        }

        public int RetrieveTimeDelayCount(int examId)
        {
            return sheets.Count(new { ExamID = examId, TimeDelay_GT = 0 });
        }

        public int RetrieveAutoSubmitCount(int examId)
        {
            // Automatic submissions are sheets not handed in manually that still have a hand-in
            // time.
            return sheets.Count(new { ExamID = examId, IsManulSubmit = false, HandInTime_IsNull = false });
        }

        public void SetCenterState(int answerSheetId, bool isCheat)
        {
            // When isCheat is false the state is set to Normal, which also clears an earlier fraud
            // mark.
            sheets.Update(new AnswerSheet { Id = answerSheetId, CenterStudentState = isCheat ? Enum_StudentState.Fraud : Enum_StudentState.Normal });
        }

        /// <summary>学校（单位）考生的答卷</summary>
        public IEnumerable<AnswerSheet> RetrieveByExamIdAndCompanyId(int examId, int companyId, int pageIndex, int pageSize, out int total)
        {
            // Sheets are linked to the school through the TestCardNum values of its exam students
            // for this exam.
            var cards = new EntityDAL<ExamStudent>().Retrieve(new { ExamID = examId, SchoolID = companyId }).Select(x => x.TestCardNum).ToArray();
            return sheets.Retrieve(new { ExamID = examId, TestCardNum_IN = cards }, null, pageSize, pageIndex, out total);
        }
    }

    /// <summary>中心的考试包统计</summary>
    public partial class PackageBLL : BLL_Root<PackageBLL>
    {
        private readonly EntityDAL<Package> dal = new EntityDAL<Package>();

        public int RetrieveGeneratedCount(int examId)
        {
            return dal.Count(new { ExamID = examId, GenerateState = Enum_DataPackageState.已生成 });
        }

        public int RetrieveDownloadedCount(int examId)
        {
            return dal.Count(new { ExamID = examId, DownloadState = Enum_TransState.已传输 });
        }

        public int RetrieveUploadedCount(int examId)
        {
            return dal.Count(new { ExamID = examId, UploadState = Enum_TransState.已传输 });
        }

        public int RetrieveImportedCount(int examId)
        {
            return dal.Count(new { ExamID = examId, Imported = true });
        }
    }

    public partial class TeacherUserBLL
    {
        /// <summary>考试的管理员（有身份的教师）名单</summary>
        public void ExportInvigilationAndAdminTeacher(Filter_BigAdmin filter, string tempDir, out List<string> files)
        {
            var users = new EntityDAL<UserInfo>();
            // One user lookup is made per bind, and binds whose user no longer exists are skipped.
            // The rows stay lazy until Write walks them.
            var rows = new EntityDAL<ExamIdentityUserBindInfos>().Retrieve(new { filter.ExamID }).Select(x => new { x.Type, User = users.Retrieve(x.UserID.Value) })
                .Where(x => x.User != null).Select(x => new[] { x.User.UserName, x.User.RealName, x.Type.ToString() });
            // A single .xls file named after the exam Id is written to tempDir.
            files = new List<string> { ExportExcel.Write(Path.Combine(tempDir, filter.ExamID + "_管理员.xls"), new[] { "账号", "姓名", "身份" }, rows) };
        }
    }

    public partial class ExamRegisterConfigBLL : BLL_Root
    {
        public ExamRegisterConfig Retrieve(int examId)
        {
            return new EntityDAL<ExamRegisterConfig>().Retrieve(new { ExamID = examId }).FirstOrDefault();
        }
    }

    /// <summary>机构的报名上报与中心审核</summary>
    public partial class OrgSumitInfoBLL : BLL_Root
    {
        private readonly EntityDAL<OrgSubmitInfo> dal = new EntityDAL<OrgSubmitInfo>();

        /// <summary>正在推送到考试系统的上报（0 为没有）与等待推送的上报</summary>
        public static int CurrentOrgSubmitId { get; set; }
        public static readonly Queue<int> SubmitToExamSystemQueue = new Queue<int>();

        public IEnumerable<OrgSubmitInfo> Retrieve(int examId, int? orgId, Enum_SubmitState? state)
        {
            return dal.Retrieve(new { ExamID = examId, OrgId = orgId, CenterAudit = state });
        }

        public void CenterAuditOrgSubmit(int id, bool pass)
        {
            CenterAuditOrgSubmit(new[] { id }, pass);
        }

        public void CenterAuditOrgSubmit(IEnumerable<int> ids, bool pass)
        {
            // ToList takes a snapshot of the ids before updating. pass sets Passed, otherwise
            // Error, with one update per id.
            foreach (var id in ids.ToList())
                dal.Update(new OrgSubmitInfo { Id = id, CenterAudit = pass ? Enum_SubmitState.Passed : Enum_SubmitState.Error });
        }
    }

    public partial class RegisterExamCenterBindBLL : BLL_Root
    {
        public IEnumerable<RegisterExamCenterBind> RetrieveByExamId(int examId, int orgId, Enum_StudentAudit audit)
        {
            var state = new OrgStudentsAuditBLL().Retrieve(examId, orgId);
            // Bindings are returned only when the org's audit record exists and is in the
            // requested state; otherwise the result is an empty sequence.
            return state != null && state.AuditState == audit ? Retrieve(examId, orgId) : Enumerable.Empty<RegisterExamCenterBind>();
        }
    }

    public partial class RegisterBLL : BLL_Root
    {
        public IEnumerable<Register> Retrieve(int companyId, int examId)
        {
            // Registers are keyed by the org's code, so the org is fetched first. An unknown
            // companyId makes the .Code access throw NullReferenceException.
            return new EntityDAL<Register>().Retrieve(new { OrgCode = new ComGroupBLL().Retrieve(companyId).Code, ExamId = examId });
        }
    }

    public partial class OrgStudentsAuditBLL : BLL_Root
    {
        public IEnumerable<OrgStudentsAudit> RetrieveByState(int examId)
        {
            // Only audits in the Passed state are returned.
            return new EntityDAL<OrgStudentsAudit>().Retrieve(new { ExamID = examId, AuditState = Enum_StudentAudit.Passed });
        }

        /// <summary>各学校的审核结果写到临时目录，返回文件名</summary>
        public string Export(int examId)
        {
            var groups = new EntityDAL<ComGroup>();
            // One school lookup is made per audit row, and the audit state is written by its enum
            // name.
            var rows = new EntityDAL<OrgStudentsAudit>().Retrieve(new { ExamID = examId }).Select(x => new[] { groups.Retrieve(x.SchoolId.Value).Name, x.AuditState.ToString() });
            // Write returns the full path under GlobleVariable.TempPath, but only the file name is
            // given back.
            return Path.GetFileName(ExportExcel.Write(Path.Combine(GlobleVariable.TempPath, examId + "_审核.xls"), new[] { "学校", "审核" }, rows));
        }
    }

    /// <summary>考试费</summary>
    public class ExamFeesBLL : BLL_Root
    {
        private readonly EntityDAL<ExamFees> dal = new EntityDAL<ExamFees>();

        public IEnumerable<ExamFees> RetrieveByOrg(int examId, int orgId, object fuzzy = null)
        {
            return dal.Retrieve(new { ExamID = examId, OrgId = orgId });
        }

        /// <summary>导入未缴费的考生：每行 单位代码、证件号、姓名</summary>
        public void Import(int examId, string path)
        {
            var groups = new ComGroupBLL();
            // The file is always read as a workbook, whatever its extension.
            foreach (var r in ExportExcel.Read(path, Enum_SpreadSheetExtension.Xlsx, Encoding.UTF8))
            {
                var org = groups.Retrieve(r[0]);
                // An unknown unit code stops the import at that row.
                if (org == null) throw new ApplicationException("单位代码" + r[0] + "不存在");
                // Rows are matched by StudentNum within the exam. An update sets only Id, OrgId
                // and Payed; otherwise a new unpaid row is added with the name.
                var old = dal.Retrieve(new { ExamID = examId, StudentNum = r[1] }).FirstOrDefault();
                if (old != null) dal.Update(new ExamFees { Id = old.Id, OrgId = org.Id, Payed = false });
                else dal.Create(new ExamFees { ExamID = examId, OrgId = org.Id, StudentNum = r[1], RealName = r[2], Payed = false });
            }
        }
    }
}
