using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>试卷（固定试卷：手工组卷或导入的）</summary>
    public partial class PaperBLL : BLL_Root
    {
        public enum SortOrder { CreateTimeDesc }

        public class ProblemChangeContainer
        {
            public int ProblemIndex { get; set; }
            public int NewProblemId { get; set; }
        }

        private readonly EntityDAL<Paper> dal = new EntityDAL<Paper>();
        private readonly EntityDAL<PaperDetails> details = new EntityDAL<PaperDetails>();

        public PaperBLL() { }
        public PaperBLL(int userId) { CurrentUserId = userId; }

        private void RetrieveFixed(Filter_Paper f, Enum_State? state, int pageSize, int pageIndex, out DataList<Paper> list)
        {
            var range = f.CreateTimeRange ?? new Framework.Model.Range<DateTime>();
            var filter = new
            {
                PaperType = Enum_UniPaperType.FixedPaper, State = state ?? f.State, f.Id, PaperName_MM = f.TitleKeyWords, Author_MM = f.Author,
                CreatedTime_GE = f.CreateTimeRange == null ? (DateTime?)null : range.Min, CreatedTime_LE = f.CreateTimeRange == null ? (DateTime?)null : range.Max
            };
            int count;
            list = new DataList<Paper>();
            list.data.rows = dal.Retrieve(filter, null, pageSize, pageIndex, out count, "\"CreatedTime\" DESC, \"Id\" DESC");
            list.count = count;
        }

        public void RetrieveFixedPaper(Filter_Paper f, int pageSize, int pageIndex, out DataList<Paper> list, SortOrder order)
        {
            RetrieveFixed(f, null, pageSize, pageIndex, out list);
        }

        public void RetrieveUnAuditFixedPaper(Filter_Paper f, int pageSize, int pageIndex, out DataList<Paper> list, SortOrder order)
        {
            RetrieveFixed(f, Enum_State.NotAudited, pageSize, pageIndex, out list);
        }

        public void RetrieveDetails(int paperId, out Paper paper)
        {
            paper = dal.Retrieve(paperId);
        }

        /// <summary>改试卷的名称、作者、难度、区分度</summary>
        public void UpdateProperty(Paper paper)
        {
            dal.Update(new Paper { Id = paper.Id, PaperName = paper.PaperName, Author = paper.Author, Difficulty = paper.Difficulty, Discrimination = paper.Discrimination });
        }

        /// <summary>删除试卷；考试用过的不能删除</summary>
        public void Delete(int paperId)
        {
            var paper = dal.Retrieve(paperId);
            if (paper != null && paper.UsedTimes > 0) throw new ApplicationException("试卷已被考试使用，不能删除");
            details.Delete(new { PaperID = paperId });
            dal.Delete(paperId);
        }

        public void AuditFixedPaper(int[] ids, bool pass)
        {
            foreach (var id in ids) dal.Update(new Paper { Id = id, State = pass ? Enum_State.Audited : Enum_State.NotAudited });
        }

        public DataList<Log> RetrieveImportHistory(int maxCount)
        {
            return ProblemBLL.ImportHistory(Enum_AllOperaion.FixedPaperAdmin, maxCount);
        }

        public int GetCreaterID(int paperId)
        {
            return dal.Retrieve(paperId).CreaterID ?? 0;
        }

        private int Copy(Paper paper)
        {
            var id = dal.Create(new Paper { PaperName = paper.PaperName, Author = paper.Author, CreatedTime = DateTime.Now, UsedTimes = 0, PaperType = paper.PaperType, PaperScore = paper.PaperScore,
                PaperParamID = paper.PaperParamID, CreaterID = CurrentUserId, State = paper.State, Difficulty = paper.Difficulty, Discrimination = paper.Discrimination });
            foreach (var d in details.Retrieve(new { PaperID = paper.Id }))
                details.Create(new PaperDetails { PaperID = id, ProblemId = d.ProblemId, InnerIndex = d.InnerIndex, Score = d.Score });
            return id;
        }

        /// <summary>把第 ProblemIndex 题换成 NewProblemId；考试用过的试卷先复制一份，paperId 改为新试卷</summary>
        public object ChangeProb(ref int paperId, ProblemChangeContainer change)
        {
            var paper = dal.Retrieve(paperId);
            if (paper.UsedTimes > 0) paperId = Copy(paper);
            var detail = details.Retrieve(new { PaperID = paperId, InnerIndex = change.ProblemIndex }).FirstOrDefault();
            if (detail == null) throw new ApplicationException("试卷中没有第" + change.ProblemIndex + "题");
            details.Update(new PaperDetails { Id = detail.Id, ProblemId = change.NewProblemId });
            detail.ProblemId = change.NewProblemId;
            return detail;
        }

        /// <summary>删除试卷中的一题，其后的题号前移，总分随之改变</summary>
        public void DeletePaperProblem(int paperId, int problemId)
        {
            details.Delete(new { PaperID = paperId, ProblemId = problemId });
            var rest = details.Retrieve(new { PaperID = paperId }, null, "\"InnerIndex\"");
            for (int i = 0; i < rest.Count; i++) details.Update(new PaperDetails { Id = rest[i].Id, InnerIndex = i + 1 });
            dal.Update(new Paper { Id = paperId, PaperScore = rest.Sum(x => x.Score ?? 0) });
        }

        /// <summary>手工组卷：按给出的顺序与分值</summary>
        public void CreatePaper(string name, Dictionary<int, double> scores, double difficulty, double discrimination)
        {
            var id = dal.Create(new Paper { PaperName = name, Author = ProblemBLL.NameOf(CurrentUserId), CreatedTime = DateTime.Now, UsedTimes = 0, PaperType = Enum_UniPaperType.FixedPaper,
                PaperScore = scores.Values.Sum(), CreaterID = CurrentUserId, State = Enum_State.NotAudited, Difficulty = difficulty, Discrimination = discrimination });
            int index = 0;
            foreach (var s in scores) details.Create(new PaperDetails { PaperID = id, ProblemId = s.Key, InnerIndex = ++index, Score = s.Value });
        }

        private ImportInfo OpenImport()
        {
            return new EntityDAL<ImportInfo>().Retrieve(new { UserID = CurrentUserId, Type = 2, Closed = false }, null, "\"Id\" DESC").FirstOrDefault();
        }

        /// <summary>当前用户未关闭的试卷导入：试卷、其中的试题与导入信息（没有时为 null）</summary>
        public void RetrieveImportedPapers(out Paper paper, out DataList<Problem> problems, out ImportInfo info)
        {
            info = OpenImport();
            paper = info == null || info.PaperID == null ? null : dal.Retrieve(info.PaperID.Value);
            problems = null;
            if (paper != null)
                new ProblemBLL(CurrentUserId).RetrieveDetail(details.Retrieve(new { PaperID = paper.Id }, null, "\"InnerIndex\"").Select(x => x.ProblemId.Value).ToArray(), out problems);
        }

        /// <summary>确认导入的试卷：名称、区分度、难度、作者与各题分值（“试题Id:分值,...”）</summary>
        public void EnsureImportedPapers(string name, double discrimination, double difficulty, string author, string scores)
        {
            var info = OpenImport();
            if (info == null || info.PaperID == null) throw new ApplicationException("没有待确认的试卷");
            double total = 0;
            foreach (var s in scores.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split(':')))
            {
                total += double.Parse(s[1]);
                foreach (var d in details.Retrieve(new { PaperID = info.PaperID, ProblemId = int.Parse(s[0]) })) details.Update(new PaperDetails { Id = d.Id, Score = double.Parse(s[1]) });
            }
            dal.Update(new Paper { Id = info.PaperID, PaperName = name, Discrimination = discrimination, Difficulty = difficulty, Author = author, PaperScore = total });
            ImportInfoBLL.Close(info.Id.Value);
        }

        /// <summary>取消试卷导入：删除导入的试卷</summary>
        public void CancelImportedPapers(int importInfoId)
        {
            var info = new EntityDAL<ImportInfo>().Retrieve(importInfoId);
            if (info != null && info.PaperID.HasValue) Delete(info.PaperID.Value);
            ImportInfoBLL.Close(importInfoId);
        }
    }

    /// <summary>把试题导出为 Word（.docx），格式与 ProblemBLL.ImportProblems 读的相同</summary>
    public class ProblemImportTool
    {
        private readonly string outputDir;

        public ProblemImportTool(string outputDir, string connectionString)
        {
            this.outputDir = outputDir;
            if (DBHelper.ConnectionString == null) DBHelper.ConnectionString = connectionString;
        }

        public void ExportProblemsToWord(List<int> problemIds, string filePathWithoutExtension)
        {
            var html = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body>");
            var bll = new ProblemBLL();
            foreach (var id in problemIds)
            {
                Problem p;
                bll.RetrieveDetail(id, out p, outputDir);
                var body = Encoding.Default.GetString(p.ProContent ?? new byte[0]);
                body = System.Text.RegularExpressions.Regex.Replace(body, "^.*?<body[^>]*>|</body>.*$", "", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                html.Append("<p>[试题] 编号:" + p.Id + " 题型:" + p.ProbTypeName + " 知识点:" + p.KPIDs + " 难度:" + p.Difficulty + "</p>" + body + "<p>[答案] " + p.Answer + "</p>");
            }
            var htmlFile = filePathWithoutExtension + ".html";
            File.WriteAllText(htmlFile, html.Append("</body></html>").ToString(), new UTF8Encoding(false));
            OfficeConverter.Convert(htmlFile, "docx:MS Word 2007 XML", Path.GetDirectoryName(htmlFile));
            File.Delete(htmlFile);
        }
    }
}
