/*
 * Implements the exam-site side of package exchange. ImportExamPackage checks a downloaded archive
 * against its expected MD5 and backs up the database. It then reads each archive entry as a JSON
 * list of the entity type named after the entry, rewrites every row under its own Id, and
 * registers the exam creator as room admin. ExportExamResultPakcageFile packs the answer sheets
 * into a .beldario file and records its name, hash and size on the Package row, which
 * CheckResultPackage, CheckUploadResultPackage and GetGenerateProgress read later. The other
 * partial classes list room admins and write admin and student lists to .xls files through
 * ExportExcel.Write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using SharpCompress.Archives;

namespace BELDARIO.Exam.BLL
{
    /// <summary>考点一侧：导入下载的考试包，生成上传给中心的结果包</summary>
    public partial class PackageMgr
    {
        /// <summary>核对 MD5，备份本地库，再按 Id 载入包中各表的行；考试的创建者成为考场管理员</summary>
        public void ImportExamPackage(int examId, string fileName, string hashCode)
        {
            // The archive is read from packageDir/{examId}/{fileName}, the same per-exam folder
            // that ExportExamResultPakcageFile writes into.
            var file = Path.Combine(packageDir, examId.ToString(), fileName);
            // The file is hashed and closed before anything touches the database, so a damaged
            // download throws before any backup is made or any row is changed.
            using (var fs = File.OpenRead(file))
                if (Security.MD5.Encrypt(fs) != hashCode) throw new ApplicationException("数据包校验失败，请重新下载");
            // BackupDirectory is static, so it is set just before the backup. The backup runs
            // before the loop below, which deletes existing rows.
            DBBackUPBLL.BackupDirectory = backupDir;
            new DBBackUPBLL().CreateBackUp();
            // These are filled while rows load: exam holds the last Exams row seen and roomId the
            // Id of the last ExamRoom row, both used for the admin record at the end.
            Exams exam = null;
            int roomId = 0;
            using (var archive = ArchiveFactory.Open(file))
                foreach (var entry in archive.Entries)
                {
                    // An entry key such as Exams.json resolves to the class Exams in the namespace
                    // and assembly of Exams, so every entry must be named after an entity class.
                    var type = typeof(Exams).Assembly.GetType(typeof(Exams).Namespace + "." + Path.GetFileNameWithoutExtension(entry.Key));
                    string json;
                    using (var reader = new StreamReader(entry.OpenEntryStream())) json = reader.ReadToEnd();
                    // The row type is known only at run time, so GetObjectFromJson is invoked by
                    // reflection with T = List<type>, and the result is handled as a plain IList.
                    var rows = (IList)typeof(JsonProvider).GetMethod("GetObjectFromJson").MakeGenericMethod(typeof(List<>).MakeGenericType(type)).Invoke(null, new object[] { json });
                    var dalType = typeof(EntityDAL<>).MakeGenericType(type);
                    var dal = Activator.CreateInstance(dalType);
                    // Null elements of the JSON array are skipped.
                    foreach (var row in rows.Cast<object>().Where(x => x != null))
                    {
                        var id = (int)type.GetProperty("Id").GetValue(row, null);
                        // Deleting and then creating with the package's own Id means that
                        // importing the same package twice replaces rows instead of duplicating
                        // them, and Ids referenced between the imported tables still match.
                        dalType.GetMethod("Delete", new[] { typeof(int[]) }).Invoke(dal, new object[] { new[] { id } });
                        dalType.GetMethod("Create", new[] { type, typeof(int) }).Invoke(dal, new[] { row, id });
                        if (row is Exams) exam = (Exams)row;
                        if (row is ExamRoom) roomId = id;
                    }
                }
            // roomId stays 0 if the package held no ExamRoom row.
            new EntityDAL<BigExamAdmin>().Create(new BigExamAdmin { ExamID = examId, ExamRoomID = roomId, UserID = exam.CreaterID, AdminType = Enum_AdminType.EXAM_ROOM });
        }

        /// <summary>本考场的答卷打成结果包 {考试}-{考场}.beldario（zip，内有 AnswerSheet.json），记下名称、MD5 与大小</summary>
        public void ExportExamResultPakcageFile(int examId)
        {
            // The Package row supplies the room for the file name: for example, exam 12 with room
            // 3 gives packageDir/12/12-3.beldario.
            var p = new PackageBLL().RetrievePackageByExamIdAndExamRoomID(examId, null);
            var name = examId + "-" + p.ExamRoomID;
            var dir = Path.Combine(packageDir, examId.ToString());
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, name + ".beldario");
            // Every AnswerSheet row with this ExamID goes into the package, whatever its room.
            var rows = new EntityDAL<AnswerSheet>().Retrieve(new { ExamID = examId });
            // The dictionary key names the table inside the archive. WriteTables returns the hash
            // that is stored next to the name and size.
            var hash = WriteTables(file, new Dictionary<string, object> { { "AnswerSheet", rows } });
            // Update is given only the columns to change. The state becomes 已生成 only after the
            // file is complete, so GetGenerateProgress cannot report 100 for a half-written file.
            packages.Update(new Package { Id = p.Id, ExamResultPackageName = name, ExamResultPackageHashCode = hash, ResultPackageSize = new FileInfo(file).Length, GenerateState = Enum_DataPackageState.已生成 });
        }

        /// <summary>结果包生成的进度（百分数）：生成是同步的，生成了即为 100</summary>
        public static int GetGenerateProgress(int examId)
        {
            // Any Package of the exam in state 已生成 counts, whatever its room.
            return packages.Count(new { ExamID = examId, GenerateState = Enum_DataPackageState.已生成 }) > 0 ? 100 : 0;
        }
    }

    public partial class PackageBLL
    {
        public Package RetrievePackageByExamIdAndExamRoomID(int examId, int? examRoomId)
        {
            // This returns null when the exam has no package, and both checks below map that case
            // to their "not done" state.
            return dal.Retrieve(new { ExamID = examId, ExamRoomID = examRoomId }).FirstOrDefault();
        }

        /// <summary>结果包的生成状态（文件不在时为未生成）</summary>
        public Enum_DataPackageState CheckResultPackage(int examId, string dir)
        {
            var p = RetrievePackageByExamIdAndExamRoomID(examId, null);
            // The stored state is believed only while the file is still on disk under
            // dir/{examId}/{name}.beldario. A deleted file, or a package that never got a result
            // name, reads as 未生成 even if the row says 已生成.
            if (p == null || p.ExamResultPackageName == null || !File.Exists(Path.Combine(dir, examId.ToString(), p.ExamResultPackageName + ".beldario"))) return Enum_DataPackageState.未生成;
            // A null GenerateState also reads as 未生成.
            return p.GenerateState.GetValueOrDefault(Enum_DataPackageState.未生成);
        }

        public Enum_TransState CheckUploadResultPackage(int examId)
        {
            var p = RetrievePackageByExamIdAndExamRoomID(examId, null);
            // A missing package row and an unset UploadState both read as 未传输.
            return p == null ? Enum_TransState.未传输 : p.UploadState.GetValueOrDefault(Enum_TransState.未传输);
        }
    }

    public class BigExamAdminBLL : BLL_Root
    {
        /// <summary>随考试包导入的考场管理员，最近导入的在前</summary>
        public IList<BigExamAdmin> RetrieveRoomAdmin()
        {
            return new EntityDAL<BigExamAdmin>().Retrieve(new { AdminType = Enum_AdminType.EXAM_ROOM }, null, "\"Id\" DESC");
        }
    }

    public static partial class ExportExcel
    {
        public enum FileExtensionName { Excel2003, Excel2007 }
    }

    public partial class ExamBLL
    {
        /// <summary>考场的管理员账户（.xls）</summary>
        public IEnumerable<string> ExportExamRoomAdminInfo(int examRoomId, string tempDir)
        {
            var users = new EntityDAL<UserInfo>();
            // Each admin row is resolved to its UserInfo, and rows whose user is not found are
            // dropped.
            var rows = new EntityDAL<BigExamAdmin>().Retrieve(new { ExamRoomID = examRoomId }).Select(x => users.Retrieve(x.UserID.GetValueOrDefault())).Where(u => u != null).Select(u => new[] { u.UserName, u.RealName });
            // The sheet is named {examRoomId}_考场管理员.xls in tempDir, and the returned sequence
            // holds only what ExportExcel.Write returns.
            return new[] { ExportExcel.Write(Path.Combine(tempDir, examRoomId + "_考场管理员.xls"), new[] { "账号", "姓名" }, rows) };
        }

        /// <summary>考点各考场的管理员与考生（一个 .xls）</summary>
        public string ExportAllExamRoomAdminAndStudentsInfoByExamCenterId(int examCenterId, string tempDir, bool withAdmins, bool needPassword)
        {
            var users = new EntityDAL<UserInfo>();
            var rows = new List<string[]>();
            foreach (var r in rooms.Retrieve(new { ExamCenterID = examCenterId }))
            {
                // Rows are grouped by room in retrieval order: the room's admins first (only when
                // withAdmins is set), then its students. Admin rows leave the password column
                // empty.
                if (withAdmins)
                    rows.AddRange(new EntityDAL<BigExamAdmin>().Retrieve(new { ExamRoomID = r.Id }).Select(x => users.Retrieve(x.UserID.GetValueOrDefault())).Where(u => u != null).Select(u => new[] { r.RoomName, "管理员", u.UserName, u.RealName, "" }));
                // Student passwords appear only when needPassword is set. Otherwise the column
                // stays blank, but it is still present.
                rows.AddRange(examStudents.Retrieve(new { ExamRoomID = r.Id }).Select(s => new[] { r.RoomName, "考生", s.TestCardNum, s.RealName, needPassword ? s.Password : "" }));
            }
            return ExportExcel.Write(Path.Combine(tempDir, examCenterId + "_考点考务信息.xls"), new[] { "考场", "身份", "账号", "姓名", "密码" }, rows);
        }
    }

    public partial class StudentUserBLL
    {
        /// <summary>考场的考生分配（.xls）</summary>
        public IEnumerable<string> ExportExamStudent(int examId, string tempDir, bool needPassword, int? examSessionId, int examRoomId, ExportExcel.FileExtensionName ext)
        {
            // examSessionId is passed into the filter as given. The password column is blank
            // unless needPassword is set.
            var rows = new EntityDAL<ExamStudent>().Retrieve(new { ExamID = examId, ExamRoomID = examRoomId, ExamSessionID = examSessionId }).Select(s => new[] { s.TestCardNum, s.RealName, s.StudentNum, needPassword ? s.Password : "" });
            return new[] { ExportExcel.Write(Path.Combine(tempDir, examId + "_" + examRoomId + "_考生.xls"), new[] { "准考证号", "姓名", "证件号", "密码" }, rows) };
        }
    }
}
