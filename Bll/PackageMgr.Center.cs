/*
 * Packages exams on the center side. For each exam room it gathers the exam, room, center,
 * sessions, students, papers and paper details, writes them as JSON entries into a zip named
 * {exam}-{room}.beldario under packageDir/{exam}, and creates or updates the Package record with
 * the file's hash and size. Uploaded result packages are read back: their answer sheets replace
 * earlier ones with the same admission ticket number, and the room's packages are flagged
 * imported. Rooms can also be reopened, and packages deleted together with their files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Writers;

namespace BELDARIO.Exam.BLL
{
    /// <summary>
    /// 中心一侧：每个考场一个考试包 {考试}-{考场}.beldario（zip，内有各表行的 JSON），
    /// 考点上传的结果包 {考试}-{考场}.beldario（zip，内有 AnswerSheet.json）导回中心
    /// </summary>
    public partial class PackageMgr
    {
        private static readonly EntityDAL<Package> packages = new EntityDAL<Package>();

        public void ExportExamPackage(int examId)
        {
            // Without a room list, every room of the exam gets a package.
            ExportExamPackage(examId, new EntityDAL<ExamRoom>().Retrieve(new { ExamID = examId }).Select(x => x.Id.Value).ToList());
        }

        public void ExportExamPackage(int examId, List<int> roomIds)
        {
            var dir = Path.Combine(packageDir, examId.ToString());
            Directory.CreateDirectory(dir);
            var exam = new EntityDAL<Exams>().Retrieve(examId);
            foreach (var roomId in roomIds)
            {
                var room = new EntityDAL<ExamRoom>().Retrieve(roomId);
                var students = new EntityDAL<ExamStudent>().Retrieve(new { ExamID = examId, ExamRoomID = roomId });
                // Paper ids come from ExamBLL.PaperIds for the exam, so every room receives the
                // same set.
                var paperIds = ExamBLL.PaperIds(exam).ToArray();
                var tables = new Dictionary<string, object>
                {
                    { "Exams", new[] { exam } }, { "ExamRoom", new[] { room } }, { "ExamCenter", new[] { new EntityDAL<ExamCenter>().Retrieve(room.ExamCenterID.GetValueOrDefault()) } },
                    { "ExamSession", new EntityDAL<ExamSession>().Retrieve(new { ExamId = examId, ExamRoomID = roomId }) }, { "ExamStudent", students },
                    { "UniPaper", exam.PaperType == Enum_PaperType.UniPaper && exam.PaperSolution.HasValue ? new[] { new EntityDAL<UniPaper>().Retrieve(exam.PaperSolution.Value) } : new UniPaper[0] },
                    { "Paper", new EntityDAL<Paper>().Retrieve(new { Id_IN = paperIds }) }, { "PaperDetails", new EntityDAL<PaperDetails>().Retrieve(new { PaperID_IN = paperIds }) },
                };
                var name = examId + "-" + roomId + ".beldario";
                var file = Path.Combine(dir, name);
                var hash = WriteTables(file, tables);
                var p = new Package { ExamID = examId, ExamRoomID = roomId, ExamPackageName = name, ExamPackageHashCode = hash, ExamPackageSize = new FileInfo(file).Length, GenerateState = Enum_DataPackageState.已生成 };
                var old = packages.Retrieve(new { ExamID = examId, ExamRoomID = roomId }).FirstOrDefault();
                // Upsert by exam and room: regenerating overwrites the existing record instead of
                // adding a second one.
                if (old == null) packages.Create(p); else { p.Id = old.Id; packages.Update(p); }
            }
        }

        /// <summary>各表的行写成 {表}.json 压进 zip 文件 file，返回文件的 MD5</summary>
        private static string WriteTables(string file, IDictionary<string, object> tables)
        {
            // Each table becomes one Deflate entry named after it, e.g. Exams.json.
            using (var fs = File.Create(file))
            using (var zip = WriterFactory.Open(fs, ArchiveType.Zip, new WriterOptions(CompressionType.Deflate)))
                foreach (var t in tables)
                    zip.Write(t.Key + ".json", new MemoryStream(Encoding.UTF8.GetBytes(JsonProvider.ToJsonString(t.Value))));
            // The hash is taken after the zip writer and the file are disposed, so it covers the
            // complete archive.
            using (var fs = File.OpenRead(file)) return Security.MD5.Encrypt(fs);
        }

        /// <summary>删除包文件与记录</summary>
        public Enum_Result Delete(int packageId)
        {
            var p = packages.Retrieve(packageId);
            // A missing record returns failure; a record without a name resolves to the exam
            // folder, which File.Exists does not treat as a file.
            if (p == null) return Enum_Result.失败;
            var file = Path.Combine(packageDir, p.ExamID.ToString(), p.ExamPackageName ?? "");
            if (File.Exists(file)) File.Delete(file);
            packages.Delete(packageId);
            return Enum_Result.成功;
        }

        /// <summary>考场可再次开启；changeMachine 时也解除绑定的机器</summary>
        public void ReopenExamRoom(int examRoomId, bool changeMachine)
        {
            // An empty MachineCode makes CheckCanOpenExam accept any machine again.
            new EntityDAL<ExamRoom>().Update(new ExamRoom { Id = examRoomId, Opened = false, MachineCode = changeMachine ? "" : null });
        }

        public void ImportExamResultPackage(int examId)
        {
            var dir = Path.Combine(packageDir, examId.ToString());
            if (!Directory.Exists(dir)) throw new ApplicationException("没有上传的结果包");
            // Every .beldario file in the exam folder is imported.
            foreach (var file in Directory.GetFiles(dir, "*.beldario")) ImportResult(examId, file);
        }

        public void ImportExamResultPackage(int examId, int roomId)
        {
            var p = packages.Retrieve(new { ExamID = examId, ExamRoomID = roomId }).FirstOrDefault();
            // The stored name has no extension, so it is added back.
            if (p == null || p.ExamResultPackageName == null) throw new ApplicationException("该考场没有上传结果包");
            ImportResult(examId, Path.Combine(packageDir, examId.ToString(), p.ExamResultPackageName + ".beldario"));
        }

        /// <summary>结果包中的答卷写入中心（同一准考证号的答卷替换），考场的包标为已导入</summary>
        private static void ImportResult(int examId, string file)
        {
            var sheets = new EntityDAL<AnswerSheet>();
            List<AnswerSheet> rows;
            using (var archive = ArchiveFactory.Open(file))
            using (var reader = new StreamReader(archive.Entries.First(x => x.Key == "AnswerSheet.json").OpenEntryStream()))
                rows = JsonProvider.GetObjectFromJson<List<AnswerSheet>>(reader.ReadToEnd());
            foreach (var a in rows)
            {
                // Deleting by exam and TestCardNum before creating means a re-import replaces
                // sheets instead of duplicating them; Id is cleared so a new row is inserted, and
                // ExamID is forced to this exam.
                sheets.Delete(new { ExamID = examId, a.TestCardNum });
                a.Id = null;
                a.ExamID = examId;
                sheets.Create(a);
            }
            // The room id is the part after the dash, e.g. "12-3.beldario" gives 3.
            var roomId = int.Parse(Path.GetFileNameWithoutExtension(file).Split('-')[1]);
            foreach (var p in packages.Retrieve(new { ExamID = examId, ExamRoomID = roomId }))
                packages.Update(new Package { Id = p.Id, Imported = true });
        }
    }
}
