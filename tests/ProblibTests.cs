/*
 * Drives the problem library as an administrator, through its handlers and pages: the
 * knowledge-point tree, problems with uploaded images, Word import and export, extension
 * attributes and fixed papers. SiteHost.Instance.Run takes a session and a batch of calls and
 * returns one response per call, so the index of each response matches the call's place in the
 * batch. New rows are found with max(Id), or predicted from a sequence value, so each test assumes
 * nothing else inserts into those tables while it runs. Permission checks repeat one call with the
 * roleless session that Teacher builds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;
using static Tests.JudgeTests;
using static Tests.LoginTests;

namespace Tests
{
    public class ProblibTests
    {
        /// <summary>A teacher with no role, logged in.</summary>
        private static object[] Teacher()
        {
            // The session is a flat key/value array. The Guid suffix keeps the user name unique
            // however often the tests run.
            return new object[] { "userId", Scalar("INSERT INTO \"UserInfo\" (\"UserName\") VALUES ('t" + Guid.NewGuid().ToString("N") + "') RETURNING \"Id\"") };
        }

        private static string[] Upload(string query, string name, byte[] data)
        {
            // The multipart body is built by hand with boundary "b". Code page 28591 maps each
            // byte to exactly one char, so binary file bytes survive being carried in a string.
            var body = "--b\r\nContent-Disposition: form-data; name=\"f\"; filename=\"" + name + "\"\r\nContent-Type: application/octet-stream\r\n\r\n"
                + Encoding.GetEncoding(28591).GetString(data) + "\r\n--b--\r\n";
            // The query chooses the probSave action. "type=file" stores an upload, and
            // "extract=true" also unpacks an archive.
            return Handler("Web.probSave?" + query, body, "multipart/form-data; boundary=b");
        }

        private static int NewProblem(string content, string more = "")
        {
            // The problem is a type 1 problem with difficulty 0.5 and answer A. `more` is appended
            // unescaped, so callers pass it already encoded and starting with "&". Only the
            // content is escaped here.
            Assert.Contains("\"ok\":true", SiteHost.Instance.Run(Admin, Handler("Web.probSave?type=form", "diff=0.5&probTypeId=1&kpids=&objectAnswer=A" + more + "&probContent=" + Uri.EscapeDataString(content)))[0]);
            // The newest Problem id is taken to be the one just saved, which holds only while no
            // other test inserts problems at the same time.
            return Scalar("SELECT max(\"Id\") FROM \"Problem\"");
        }

        [Fact]
        public void KpTreeIsBuiltRenamedAndGuarded()
        {
            // k is a value taken from the KP id sequence, so the next three nodes get k+1, k+2 and
            // k+3 in call order. For example, with k = 40 the ids are 代数 41, 方程 42 and 函数 43. The
            // calls and asserts below depend on that numbering.
            int s = Scalar("INSERT INTO \"SubjectInfo\" (\"SubjectName\") VALUES ('数学') RETURNING \"Id\""), k = Scalar("SELECT nextval('\"KP_Id_seq\"')");
            // Only the root is given the subject. The next two nodes hang under it through
            // ParentKPID k+1.
            var r = SiteHost.Instance.Run(Admin, Call("Problib.UpdateKpNode", new { kp = new { Id = 0, ParentKPID = 0, KPCode = "A", KPName = "代数", SubjectID = s } }),
                Call("Problib.UpdateKpNode", new { kp = new { Id = 0, ParentKPID = k + 1, KPCode = "A1", KPName = "方程" } }), Call("Problib.UpdateKpNode", new { kp = new { Id = 0, ParentKPID = k + 1, KPCode = "A2", KPName = "函数" } }),
                Call("Problib.UpdateKpNode", new { kp = new { Id = k + 3, KPName = "方程" } }), Call("Problib.GetKpTree", new { subjectId = s }), Call("Problib.DeleteKpNode", new { kpid = k + 1 }),
                Call("Problib.DeleteKpNode", new { kpid = k + 3 }), Call("Problib.GetKpNodes"), Call("Problib.GetAllSubjects"));
            // UpdateKpNode answers with the new node's id in "data".
            Assert.Contains("\"data\":" + (k + 1), r[0]);
            Assert.Contains("\"data\":" + (k + 2), r[1]);
            Assert.Contains("\"ok\":false,\"msg\":\"已经存在相同名称的知识点\"", r[3]);
            // "path" lists ids from the root down to the node, and "pathtext" lists the matching
            // names.
            Assert.Contains("\"path\":\"" + (k + 1) + "," + (k + 2) + "\",\"pathtext\":\"代数,方程\"", r[4]);
            Assert.Contains("\"ok\":false", r[5]);
            Assert.Contains("\"ok\":true", r[6]);
            // After k+3 is deleted, the node list still holds k+2 under the name 方程.
            Assert.Contains("\"text\":\"方程\"", r[7]);
            Assert.Contains("\"SubjectName\":\"数学\"", r[8]);
            // Teacher has no role, so even this minimal node is refused with a permission message.
            Assert.Contains("\"ok\":false,\"msg\":\"没有权限：维护知识点与试题属性\"", SiteHost.Instance.Run(Teacher(), Call("Problib.UpdateKpNode", new { kp = new { Id = 0, KPName = "x" } }))[0]);
        }

        [Fact]
        public void ProblemWithUploadedImageIsSavedFoundAuditedAndKept()
        {
            // The upload's answer carries the stored file key in its "msg" field.
            var key = SiteHost.Instance.Run(Admin, Upload("type=file", "a.png", Encoding.ASCII.GetBytes("PNG")))[0];
            // The key is taken as the 36 characters that follow the `"msg":"` marker.
            key = key.Substring(key.IndexOf("\"msg\":\"") + 7, 36);
            // An empty session array means no user, so creating a problem is refused.
            Assert.Contains("\"ok\":false,\"msg\":\"没有权限：新建题目\"", SiteHost.Instance.Run(new object[0], Handler("Web.probSave?type=form", "diff=0.5&probTypeId=1&probContent=x"))[0]);
            // The content points at the uploaded file under /temp/, and the same key is passed
            // again as the problem's attachment.
            var id = NewProblem("<p>勾股定理<img src=\"/temp/" + key + "\"></p>", "&attachFileName=a.png&attachFilePath=" + key);
            // The batch returns r[0] to r[9] in call order. The asserts below pick out the
            // responses they need.
            var r = SiteHost.Instance.Run(Admin, Call("Problib.GetProblem", new { problemId = id }), Call("Problib.GetProblemList", new { kpid = 0, type = 1, diff = 2, sk = "勾股", pagesize = 10, pageindex = 1 }),
                Call("Problib.AuditProblem", new { probIds = new[] { id }, pass = true }), Call("Problib.AddToLib", new { probId = id, category = 1 }),
                Call("Problib.GetLibProblemList", new { kpid = 0, type = -1, diff = 0, sk = "", category = 1, pagesize = 10, pageindex = 1 }),
                Call("Problib.GetTypesAndDifficultCount", new { kpids = new int[0] }), Call("Problib.GetCounter", new { type = "ptype" }), Handler("Web.probSave?type=GetMaxSimilarity&probTypeId=1&probId=0&content=勾股定理", ""),
                Handler("Web.AddToMyProbLib", "probids=" + id), Handler("Web.Handlers.GetProblemAttachment?pid=" + id, null));
            // In the JSON the HTML quotes are escaped as \", so the src value runs up to the next
            // backslash. The file it names must still hold the uploaded bytes.
            var src = r[0].Substring(r[0].IndexOf("src=\\\"/temp/") + 12).Split('\\')[0];
            Assert.Equal("PNG", File.ReadAllText(Path.Combine(SiteHost.Root, "temp", src)));
            Assert.Contains("\"isSubject\":false", r[0]);
            // The list is filtered on difficulty 2 and keyword 勾股. It finds the problem saved with
            // diff 0.5, shown with the difficulty text 一般.
            Assert.Contains("\"difficultyText\":\"一般\"", r[1]);
            Assert.Contains("\"count\":1", r[4]);
            // Per-type counts are arrays that begin with the type id and its name. Type 1 is 单选题.
            Assert.Contains("[1,\"单选题\",0,", r[5]);
            Assert.Contains("\"ProblemId\":" + id, r[7]);
            Assert.Equal("OK", r[8]);
            // The attachment handler returns the stored bytes raw, not JSON.
            Assert.Equal("PNG", r[9]);
            Assert.Contains("未答", SiteHost.Instance.Get("ProblemDetail.aspx", "probid=" + id + "&id=99"));
        }

        [Fact]
        public void ArchiveOfWordProblemsImportsThenCommitsOrCancels()
        {
            // A fresh folder under the system temp path keeps the generated files apart between
            // runs.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // The HTML follows the marked-up problem format the importer reads: a header paragraph
            // with type, knowledge point and difficulty, then the content, then the answer.
            File.WriteAllText(Path.Combine(dir, "p.html"), "<html><body><p>[试题] 题型:判断题 知识点: 难度:0.2</p><p>地球是圆的</p><p>[答案] 对</p></body></html>");
            // The soffice command converts the HTML to a .doc in the same folder. The test waits
            // for it to exit, and it needs that command on the PATH.
            Process.Start(new ProcessStartInfo("soffice", "--headless --convert-to \"doc:MS Word 97\" --outdir " + dir + " " + dir + "/p.html") { UseShellExecute = false }).WaitForExit();
            // The document sits in a subfolder inside the zip, so the extraction has to handle
            // nested paths.
            using (var zip = ZipFile.Open(Path.Combine(dir, "p.zip"), ZipArchiveMode.Create)) zip.CreateEntryFromFile(Path.Combine(dir, "p.doc"), "题/p.doc");
            // The count is taken before both passes, so the final check measures only their net
            // effect.
            var count = Scalar("SELECT count(*) FROM \"Problem\"");
            // The first pass commits the import and the second cancels it, so exactly one problem
            // should remain added.
            foreach (var commit in new[] { true, false })
            {
                var up = SiteHost.Instance.Run(Admin, Upload("type=file&extract=true", "p.zip", File.ReadAllBytes(Path.Combine(dir, "p.zip"))))[0];
                // With extract=true the answer lists the extracted paths in "data". The first path
                // is taken, and its JSON-doubled backslashes are undone in the next call.
                var file = up.Substring(up.IndexOf("\"data\":[\"") + 9).Split('"')[0];
                var r = SiteHost.Instance.Run(Admin, Call("Problib.AnalyzeProbFile", new { filePath = file.Replace("\\\\", "\\"), type = 1 }), Call("Problib.GetImportedProblems"));
                Assert.Contains("\"ok\":true", r[0]);
                Assert.Contains("地球是圆的", r[1]);
                // The newest ImportInfo row identifies this pass's import, which
                // CancelImportedProblems needs.
                var info = Scalar("SELECT max(\"Id\") FROM \"ImportInfo\"");
                Assert.Contains("\"ok\":true", SiteHost.Instance.Run(Admin, commit ? Call("Problib.EnsureImportedProblems") : Call("Problib.CancelImportedProblems", new { importInfoId = info }))[0]);
            }
            // Only the committed pass adds a row: for example, 10 before gives 11 after.
            Assert.Equal(count + 1, Scalar("SELECT count(*) FROM \"Problem\""));
            // A path climbing out of the upload folder is refused with the invalid-path message.
            Assert.Contains("文件路径无效", SiteHost.Instance.Run(Admin, Call("Problib.AnalyzeProbFile", new { filePath = "../Web.config", type = 1 }))[0]);
            // The log entry of the committed pass reports one problem added.
            Assert.Contains("新增1题", SiteHost.Instance.Run(Admin, Call("Problib.GetImportLog", new { type = 1, maxLogNum = 5 }))[0]);
        }

        /// <summary>A 1×1 PNG picture.</summary>
        internal static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        [Fact]
        public void ProblemsExportToWordAndImportBackAsChanges()
        {
            var key = SiteHost.Instance.Run(Admin, Upload("type=file", "p.png", Png))[0];
            var id = NewProblem("<p>导出题<img src=\"/temp/" + key.Substring(key.IndexOf("\"msg\":\"") + 7, 36) + "\"></p>");
            var kp = SiteHost.Instance.Run(Admin, Call("Problib.UpdateKpNode", new { kp = new { Id = 0, ParentKPID = 0, KPCode = "E", KPName = "导出" } }))[0];
            // The new node's id is cut from `"data":N}`. WebForm2 then writes the problem as Word
            // files under wordFiles/<node name>/<type name>, which the next line reads.
            SiteHost.Instance.Get("WebForm2.aspx", "kpids=" + kp.Substring(kp.IndexOf("\"data\":") + 7).TrimEnd('}') + "&probTypeIds=1&ids=" + id);
            // The export is copied into temp, so AnalyzeProbFile can be given only the file name
            // "e.docx".
            File.Copy(Path.Combine(SiteHost.Root, "wordFiles", "导出", "单选题", "单选题1.docx"), Path.Combine(SiteHost.Root, "temp", "e.docx"), true);
            using (var docx = ZipFile.OpenRead(Path.Combine(SiteHost.Root, "temp", "e.docx")))
                Assert.Contains(docx.Entries, e => e.FullName.StartsWith("word/media/"));
            var r = SiteHost.Instance.Run(Admin, Call("Problib.AnalyzeProbFile", new { filePath = "e.docx", type = 0 }), Call("Problib.GetImportedProblems"));
            Assert.Contains("导出题", r[1]);
            // Importing a problem that already exists is marked with ImprotChangeType 2, written
            // with that spelling.
            Assert.Contains("\"ImprotChangeType\":2", r[1]);
            // Cancelling leaves the library as it was before the re-import.
            SiteHost.Instance.Run(Admin, Call("Problib.CancelImportedProblems", new { importInfoId = Scalar("SELECT max(\"Id\") FROM \"ImportInfo\"") }));
        }

        [Fact]
        public void ExtendTypesKeepTheirNamesApart()
        {
            // Both calls in one batch use the same name, so the second must be refused.
            var r = SiteHost.Instance.Run(Admin, Call("Problib.CreateExtendType", new { name = "来源", description = "" }), Call("Problib.CreateExtendType", new { name = "来源", description = "" }));
            Assert.Contains("\"ok\":false,\"msg\":\"已经存在同名的扩展属性\"", r[1]);
            var id = Scalar("SELECT max(\"Id\") FROM \"ProblemExtendPropertyType\"");
            // UpateExtendType is called under that spelling. The paged GetAllExtendTypes and the
            // unpaged GetAllExtendType are two separate calls.
            r = SiteHost.Instance.Run(Admin, Call("Problib.UpateExtendType", new { id, name = "年份", description = "" }), Call("Problib.GetAllExtendTypes", new { pageindex = 1, pagesize = 10 }),
                Call("Problib.DeleteExtendType", new { id }), Call("Problib.GetAllExtendType"));
            Assert.Contains("\"ExtendPropertyName\":\"年份\"", r[1]);
            // After the delete the unpaged list is empty, so this test assumes no other extension
            // types exist.
            Assert.Contains("\"exts\":[]", r[3]);
        }

        [Fact]
        public void FixedPaperIsComposedChangedAuditedAndDeleted()
        {
            int a = NewProblem("甲"), b = NewProblem("乙"), c = NewProblem("丙");
            // scores holds comma-separated "problemId:score" pairs, here a for 4 points and b for
            // 6.
            SiteHost.Instance.Run(Admin, Call("Problib.CreatePaper", new { scores = a + ":4," + b + ":6", paperName = "期中", difficulty = 0.5, discrimination = 0.3 }));
            var paper = Scalar("SELECT max(\"Id\") FROM \"Paper\"");
            // Index 2 names the second problem, b, which c replaces. After that a is removed, and
            // the paper is read, audited and listed in the same batch.
            var r = SiteHost.Instance.Run(Admin, Call("Problib.UpdatePaper", new { paper = new { Id = paper, PaperName = "期末" } }), Call("Problib.ReplacePaperProblem", new { paperId = paper, index = 2, id = c }),
                Call("Problib.DelPaperProblem", new { paperId = paper, probId = a }), Call("Problib.GetPaperInfo", new { paperId = paper }),
                Call("Problib.AuditPaper", new { ids = new[] { paper }, pass = true }), Call("Problib.GetUnAuditPaperList", new { pageindex = 1, pagesize = 10, sk = "" }),
                Call("Problib.GetPaperList", new { ph = "期末", pa = "", pt = "", pe = "", pagesize = 10, pageindex = 1, pns = "" }),
                Call("Problib.UpdateKpNode", new { kp = new { Id = 0, ParentKPID = 0, KPCode = "J", KPName = "卷" } }), Handler("Web.showPaperProbems?method=ShowAllProblems&paperId=" + paper, null));
            Assert.Contains("丙", r[1]);
            // After a's removal the database row with InnerIndex 1 holds c.
            Assert.Equal(c, Scalar("SELECT \"ProblemId\" FROM \"PaperDetails\" WHERE \"InnerIndex\" = 1 AND \"PaperID\" = " + paper));
            Assert.Contains("\"PaperName\":\"期末\",\"Author\":\"系统管理员\"", r[3]);
            // The paper score counts only what remains: c holds b's 6 points, and a's 4 are gone.
            Assert.Contains("\"PaperScore\":6", r[3]);
            // Once audited, the paper no longer appears in the unaudited list.
            Assert.DoesNotContain("期末", r[5]);
            Assert.Contains("\"name\":\"期末\"", r[6]);
            // The paper's problems have no knowledge points, so both fields come back empty.
            Assert.Contains("\"kpids\":\"\",\"kpath\":\"\"", r[8]);
            // c can't be deleted while the paper uses it. Once the paper is deleted, the same call
            // succeeds.
            r = SiteHost.Instance.Run(Admin, Call("Problib.DeleteProblems", new { problemIds = new[] { c } }), Call("Problib.DeletePaper", new { ids = new[] { paper } }), Call("Problib.DeleteProblems", new { problemIds = new[] { c } }));
            Assert.Contains("\"ok\":false,\"msg\":\"试题已被试卷使用，不能删除\"", r[0]);
            // Both successful deletes answer with the bare object {"ok":true}.
            Assert.Equal("{\"ok\":true}{\"ok\":true}", r[1] + r[2]);
            Assert.Equal(0, Scalar("SELECT count(*) FROM \"Paper\" WHERE \"Id\" = " + paper));
            // The roleless teacher is refused deletion even of a problem that exists.
            Assert.Contains("没有权限：删除试题", SiteHost.Instance.Run(Teacher(), Call("Problib.DeleteProblems", new { problemIds = new[] { a } }))[0]);
        }
    }
}
