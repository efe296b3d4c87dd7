/*
 * Manages fixed papers: listing and filtering them, editing properties, and swapping, deleting and
 * renumbering problems. Each problem in a paper is a PaperDetails row with PaperID, ProblemId, a
 * 1-based InnerIndex and a Score. The scheme-based CreatePaper turns a PaperParamBasic into Slots
 * (type, difficulty, count, score per problem, pool of audited problems), fills each slot by
 * random choice and writes one Paper plus its details per copy. The import confirm and cancel
 * steps work on the user's newest open ImportInfo. ConvertToWord and ProblemImportTool build one
 * HTML document, with images inlined by Body, and hand it to OfficeConverter for conversion to
 * Word.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.BLL.WordProcess;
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

        /// <summary>
        /// Shared by both fixed-paper listings. An explicit state overrides the filter's state, and
        /// the CreatedTime bounds are left null when no CreateTimeRange was given.
        /// </summary>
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
            // Newest first, with Id as tiebreaker so that papers with equal timestamps keep a
            // stable order across pages.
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
            // Only papers with UsedTimes above 0 are protected. Details go before the paper row,
            // so no detail is left pointing at a deleted paper.
            if (paper != null && paper.UsedTimes > 0) throw new ApplicationException("试卷已被考试使用，不能删除");
            details.Delete(new { PaperID = paperId });
            dal.Delete(paperId);
        }

        public void AuditFixedPaper(int[] ids, bool pass)
        {
            // Rejecting a paper puts it back to NotAudited; there is no separate rejected state.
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

        /// <summary>
        /// Copies the paper header and all its detail rows under a new Id owned by the current
        /// user, with UsedTimes reset to 0 and a new CreatedTime. InnerIndex and Score are kept, so
        /// the copy numbers its problems exactly as the source does.
        /// </summary>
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
            // A used paper must keep the problems it was examined with, so the change goes to a
            // new copy and the caller gets the copy's Id through the ref parameter. An unused
            // paper is changed in place.
            if (paper.UsedTimes > 0) paperId = Copy(paper);
            var detail = details.Retrieve(new { PaperID = paperId, InnerIndex = change.ProblemIndex }).FirstOrDefault();
            // ProblemIndex is matched against the 1-based InnerIndex, not a list position.
            if (detail == null) throw new ApplicationException("试卷中没有第" + change.ProblemIndex + "题");
            details.Update(new PaperDetails { Id = detail.Id, ProblemId = change.NewProblemId });
            // The in-memory row is updated to match, so the returned detail shows the new problem
            // without a second read. Its Score is unchanged, so PaperScore stays the same.
            detail.ProblemId = change.NewProblemId;
            return detail;
        }

        /// <summary>删除试卷中的一题，其后的题号前移，总分随之改变</summary>
        public void DeletePaperProblem(int paperId, int problemId)
        {
            // Every detail row with that ProblemId goes, and the rest are renumbered 1..n in their
            // old order. For example, removing index 2 from 1,2,3,4 turns 3 and 4 into 2 and 3.
            details.Delete(new { PaperID = paperId, ProblemId = problemId });
            var rest = details.Retrieve(new { PaperID = paperId }, null, "\"InnerIndex\"");
            for (int i = 0; i < rest.Count; i++) details.Update(new PaperDetails { Id = rest[i].Id, InnerIndex = i + 1 });
            // The total is recomputed from the remaining rows, with a missing Score counting as 0.
            dal.Update(new Paper { Id = paperId, PaperScore = rest.Sum(x => x.Score ?? 0) });
        }

        /// <summary>手工组卷：按给出的顺序与分值</summary>
        public void CreatePaper(string name, Dictionary<int, double> scores, double difficulty, double discrimination)
        {
            // Problem numbers follow the dictionary's enumeration order, starting at 1, and
            // PaperScore is the sum of the scores.
            var id = dal.Create(new Paper { PaperName = name, Author = ProblemBLL.NameOf(CurrentUserId), CreatedTime = DateTime.Now, UsedTimes = 0, PaperType = Enum_UniPaperType.FixedPaper,
                PaperScore = scores.Values.Sum(), CreaterID = CurrentUserId, State = Enum_State.NotAudited, Difficulty = difficulty, Discrimination = discrimination });
            int index = 0;
            foreach (var s in scores) details.Create(new PaperDetails { PaperID = id, ProblemId = s.Key, InnerIndex = ++index, Score = s.Value });
        }

        /// <summary>按类型、状态、名称关键字分页，新的在前；ownOnly 为真时只取当前用户建的</summary>
        public void Retrieve(Filter_Paper f, int pageSize, int pageIndex, out DataList<Paper> list, bool ownOnly = false)
        {
            int count;
            list = new DataList<Paper>();
            // CreaterID stays null unless ownOnly is set. The name keyword goes in the second
            // object, apart from the other filters.
            list.data.rows = dal.Retrieve(new { f.PaperType, f.State, f.Id, CreaterID = ownOnly ? CurrentUserId : (int?)null }, new { PaperName_MM = f.TitleKeyWords },
                pageSize, pageIndex, out count, "\"CreatedTime\" DESC, \"Id\" DESC");
            list.count = count;
        }

        /// <summary>试卷中的试题（按题号）</summary>
        public void RetrieveProblemsInPaper(int paperId, out DataList<PaperDetails> list)
        {
            list = DataList.FromList(details.Retrieve(new { PaperID = paperId }, null, "\"InnerIndex\""));
        }

        /// <summary>方案中要选的一类试题：题型、难度（null 为不限）、题数、每题分值与从中选题的试题</summary>
        private class Slot
        {
            /// <summary>
            /// Type is a ProbTypeID, Count is how many problems to pick, and Value is the score
            /// each chosen problem gets.
            /// </summary>
            public int Type, Count, Value;
            public Enum_HardDegree? Degree;
            /// <summary>
            /// One pool can be shared by several slots. Chosen problems stay in it, and CreatePaper
            /// skips them instead of removing them.
            /// </summary>
            public List<Problem> Pool;
        }

        /// <summary>一个题型的题数按难度比例分为容易、一般、困难（vague 时不分难度）</summary>
        private static IEnumerable<Slot> ByShares(List<Problem> pool, ProblemTypeAndValue t, DifficultyProportion d, bool vague)
        {
            // A vague scheme gives one slot with no Degree, so any difficulty fits.
            if (vague) return new[] { new Slot { Type = t.ProblemTypeID, Count = t.ProblemsCount, Value = t.Value, Pool = pool } };
            // Easy and hard counts are rounded from percentages and general takes the remainder,
            // so the three always add up to ProblemsCount. For example, 10 problems at 25% easy
            // and 15% hard give Math.Round(2.5)=2 easy (round half to even), Math.Round(1.5)=2
            // hard and 6 general.
            int easy = (int)Math.Round(t.ProblemsCount * d.Easy / 100.0), hard = (int)Math.Round(t.ProblemsCount * d.Hard / 100.0);
            return new[] { Tuple.Create(Enum_HardDegree.容易, easy), Tuple.Create(Enum_HardDegree.一般, t.ProblemsCount - easy - hard), Tuple.Create(Enum_HardDegree.困难, hard) }
                .Select(x => new Slot { Type = t.ProblemTypeID, Degree = x.Item1, Count = x.Item2, Value = t.Value, Pool = pool });
        }

        private static List<Slot> SlotsOf(PaperParamBasic param)
        {
            var slots = new List<Slot>();
            // Any type other than Professional and Normal is read as a Quick scheme.
            switch (param.ParamType.Value)
            {
                case Enum_PaperParamType.Professional:
                    var pro = new PaperParam<PaperParam_Professional>(param).PaperParamConfigObj;
                    foreach (var t in pro.ProblemTypeAndValue)
                        slots.AddRange(ByShares(ProblemBLL.AuditedInKPs(pro.KPAndProblemTypeRange.Where(r => r.ProblemTypeId.Contains(t.ProblemTypeID)).Select(r => r.KPId)), t, pro.DifficultyProportion, false));
                    break;
                case Enum_PaperParamType.Normal:
                    var normal = new PaperParam<PaperParam_Normal>(param).PaperParamConfigObj;
                    // A Normal scheme gives explicit easy, general and hard counts per type, and
                    // one pool is shared by all types.
                    var pool = ProblemBLL.AuditedInKPs(normal.KPs);
                    foreach (var t in normal.ProblemTypeAndDifficulty)
                        slots.AddRange(new[] { Tuple.Create(Enum_HardDegree.容易, t.EasyProblemCount), Tuple.Create(Enum_HardDegree.一般, t.GeneralProblemCount), Tuple.Create(Enum_HardDegree.困难, t.HardProblemsCount) }
                            .Select(x => new Slot { Type = t.ProblemTypeId, Degree = x.Item1, Count = x.Item2, Value = t.Value, Pool = pool }));
                    break;
                default:
                    var quick = new PaperParam<PaperParam_Quick>(param);
                    var all = ProblemBLL.AuditedInKPs(quick.PaperParamConfigObj.KPs);
                    foreach (var t in quick.PaperParamConfigObj.ProblemTypeAndValue)
                        slots.AddRange(ByShares(all, t, quick.PaperParamConfigObj.DifficultyProportion, quick.IsVague == true));
                    break;
            }
            return slots;
        }

        /// <summary>
        /// A single static instance, so calls in quick succession do not start from the same
        /// time-based seed.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// 按组卷方案生成 count 套试卷（方案生成）：每套从方案的知识点中审核通过的试题里，按题型、题数、难度随机选题
        /// （方案要求错误率优先时错误率高的在先），题号按方案中题型的顺序，分值为方案所定；试题不够时抛出说明缺什么的异常。
        /// 方案的使用次数加 count。
        /// </summary>
        public void CreatePaper(int paperParamId, string name, int count, out List<int> paperIds)
        {
            var param = new EntityDAL<PaperParamBasic>().Retrieve(paperParamId);
            if (param == null) throw new ApplicationException("组卷方案不存在");
            // Slots are built once and reused for every copy. Each copy draws again from the same
            // pools, so copies may share problems, but a problem appears at most once within a
            // copy.
            var slots = SlotsOf(param);
            // Type names are needed only for the shortage message.
            var types = new EntityDAL<ProblemType>().Retrieve(null).ToDictionary(t => t.Id.Value, t => t.Name);
            paperIds = new List<int>();
            for (int i = 1; i <= count; i++)
            {
                var chosen = new List<Tuple<Problem, int>>();
                // Slots with a count of zero or less are skipped.
                foreach (var s in slots.Where(x => x.Count > 0))
                {
                    // A problem fits when its type matches, its Difficulty (null as 0) maps
                    // through GetDegreeEnum to the slot's degree, and no earlier slot has chosen
                    // it for this copy. With UseWrongRatePriority, higher
                    // WrongCount/(WrongCount+RightCount) comes first, so 3 wrong and 1 right
                    // (0.75) beats 1 wrong and 4 right (0.2), and problems never answered wrong
                    // rank 0. Ties, or everything when the flag is off, are ordered by a random
                    // key.
                    var fits = s.Pool.Where(p => p.ProbTypeID == s.Type && (s.Degree == null || SystemSettingsBLL.GetDegreeEnum(p.Difficulty ?? 0).Equals(s.Degree.Value)) && chosen.All(c => c.Item1.Id != p.Id))
                        .OrderByDescending(p => param.UseWrongRatePriority == true && p.WrongCount > 0 ? (double)p.WrongCount / (p.WrongCount + (p.RightCount ?? 0)) : 0)
                        .ThenBy(p => random.Next()).Take(s.Count).ToList();
                    // The first short slot ends the whole call before this copy is written. Copies
                    // already created stay, and the scheme's usage count is not raised.
                    if (fits.Count < s.Count)
                        throw new ApplicationException("符合方案的" + (s.Degree == null ? "" : s.Degree.Value.ToDescription()) + (types.ContainsKey(s.Type) ? types[s.Type] : "") + "只有" + fits.Count + "道，不足" + s.Count + "道");
                    chosen.AddRange(fits.Select(p => Tuple.Create(p, s.Value)));
                }
                // With several copies the names get a 1-based suffix (name1, name2, ...).
                // PaperScore is the sum of slot values, and Difficulty is the mean of the chosen
                // problems' difficulty (0 when nothing was chosen).
                var id = dal.Create(new Paper { PaperName = count > 1 ? name + i : name, Author = ProblemBLL.NameOf(CurrentUserId), CreatedTime = DateTime.Now, UsedTimes = 0, PaperType = Enum_UniPaperType.caseStudy,
                    PaperScore = chosen.Sum(x => x.Item2), PaperParamID = paperParamId, CreaterID = CurrentUserId, State = Enum_State.Using, Difficulty = chosen.Count == 0 ? 0 : chosen.Average(x => x.Item1.Difficulty ?? 0) });
                // Numbering follows slot order: the scheme's type order, and within a type easy,
                // general, then hard.
                for (int j = 0; j < chosen.Count; j++) details.Create(new PaperDetails { PaperID = id, ProblemId = chosen[j].Item1.Id, InnerIndex = j + 1, Score = chosen[j].Item2 });
                paperIds.Add(id);
            }
            // The usage count rises by count only after every copy is written.
            new PaperParamBLL(CurrentUserId).AddUsedTimes(param, count);
        }

        /// <summary>htm 内容的 body，其中 dir 里的图片改为内嵌的 data URI（LibreOffice 只把内嵌的图片写进 Word 文件）</summary>
        internal static string Body(byte[] content, string dir)
        {
            // Missing content yields an empty string.
            if (content == null) return "";
            // Everything up to and including the body tag, and from the closing body tag on, is
            // cut, leaving the inner HTML decoded with Encoding.Default.
            var body = Regex.Replace(Encoding.Default.GetString(content), "^.*?<body[^>]*>|</body>.*$", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            // Only src values without a colon are considered, so URLs and data URIs are left
            // alone. A found file such as a.png becomes data:image/png;base64,..., and a missing
            // file keeps its original attribute.
            return Regex.Replace(body, "src=\"([^\":]+)\"", m => File.Exists(Path.Combine(dir, m.Groups[1].Value))
                ? "src=\"data:image/" + Path.GetExtension(m.Groups[1].Value).TrimStart('.') + ";base64," + Convert.ToBase64String(File.ReadAllBytes(Path.Combine(dir, m.Groups[1].Value))) + "\"" : m.Value);
        }

        /// <summary>
        /// 把试卷写成 Word 文件：卷名，各题按题号带分值，PrintStyle 为 WithAnswer 时题后附答案与解析。
        /// 试题内容解到 tempDir 下的新目录，HTML 由 LibreOffice 转为 format 的文件，放在 fullPath 的目录，文件名随格式的扩展名改在 fullPath 中。
        /// </summary>
        public void ConvertToWord(int paperId, ref string fullPath, string tempDir, string title, WordFormat format, PrintStyle style)
        {
            var paper = dal.Retrieve(paperId);
            if (paper == null) throw new ApplicationException("试卷不存在");
            // A new GUID-named folder per call keeps simultaneous exports from mixing images.
            // RetrieveDetail is given this folder, and Body looks for images in it.
            var dir = Path.Combine(tempDir, Guid.NewGuid().ToString("N"));
            // The paper name is HTML-encoded, while problem content from Body is inserted as raw
            // HTML.
            var html = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body><h2>" + WebUtility.HtmlEncode(paper.PaperName) + "</h2>");
            var bll = new ProblemBLL(CurrentUserId);
            foreach (var d in details.Retrieve(new { PaperID = paperId }, null, "\"InnerIndex\""))
            {
                Problem p;
                bll.RetrieveDetail(d.ProblemId.Value, out p, dir);
                // For example, problem 3 worth 5 points gets the heading 3.（5分）.
                html.Append("<p>" + d.InnerIndex + ".（" + d.Score + "分）</p>" + Body(p.ProContent, dir));
                if (style == PrintStyle.WithAnswer) html.Append("<p>答案：" + WebUtility.HtmlEncode(p.Answer) + "</p>" + Body(p.ProDetail, dir));
            }
            Directory.CreateDirectory(dir);
            // The HTML takes fullPath's base name, so the converted file keeps that name with the
            // format's extension.
            var htmlFile = Path.Combine(dir, Path.GetFileNameWithoutExtension(fullPath) + ".html");
            File.WriteAllText(htmlFile, html.Append("</body></html>").ToString(), new UTF8Encoding(false));
            // The filter string selects docx or doc output, and the converted file's path returned
            // by OfficeConverter replaces fullPath.
            fullPath = OfficeConverter.Convert(htmlFile, format == WordFormat.Docx ? "docx:MS Word 2007 XML" : "doc:MS Word 97", Path.GetDirectoryName(fullPath));
            // The temporary folder is removed together with its HTML and images.
            Directory.Delete(dir, true);
        }

        private ImportInfo OpenImport()
        {
            // If several matching imports are open, the newest (highest Id) is used.
            return new EntityDAL<ImportInfo>().Retrieve(new { UserID = CurrentUserId, Type = 2, Closed = false }, null, "\"Id\" DESC").FirstOrDefault();
        }

        /// <summary>当前用户未关闭的试卷导入：试卷、其中的试题与导入信息（没有时为 null）</summary>
        public void RetrieveImportedPapers(out Paper paper, out DataList<Problem> problems, out ImportInfo info)
        {
            info = OpenImport();
            paper = info == null || info.PaperID == null ? null : dal.Retrieve(info.PaperID.Value);
            problems = null;
            // problems stays null when there is no open import or it has no paper. Otherwise the
            // problems come in question order.
            if (paper != null)
                new ProblemBLL(CurrentUserId).RetrieveDetail(details.Retrieve(new { PaperID = paper.Id }, null, "\"InnerIndex\"").Select(x => x.ProblemId.Value).ToArray(), out problems);
        }

        /// <summary>确认导入的试卷：名称、区分度、难度、作者与各题分值（“试题Id:分值,...”）</summary>
        public void EnsureImportedPapers(string name, double discrimination, double difficulty, string author, string scores)
        {
            var info = OpenImport();
            if (info == null || info.PaperID == null) throw new ApplicationException("没有待确认的试卷");
            double total = 0;
            // For example, "12:5,13:10" sets problem 12 to 5 points and problem 13 to 10, for a
            // total of 15. Empty entries are skipped, while a pair without a colon or with a
            // non-number throws.
            foreach (var s in scores.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split(':')))
            {
                total += double.Parse(s[1]);
                foreach (var d in details.Retrieve(new { PaperID = info.PaperID, ProblemId = int.Parse(s[0]) })) details.Update(new PaperDetails { Id = d.Id, Score = double.Parse(s[1]) });
            }
            // PaperScore is the total parsed from the scores string, not re-read from the rows.
            dal.Update(new Paper { Id = info.PaperID, PaperName = name, Discrimination = discrimination, Difficulty = difficulty, Author = author, PaperScore = total });
            // Once the import is closed, OpenImport no longer finds it.
            ImportInfoBLL.Close(info.Id.Value);
        }

        /// <summary>取消试卷导入：删除导入的试卷</summary>
        public void CancelImportedPapers(int importInfoId)
        {
            var info = new EntityDAL<ImportInfo>().Retrieve(importInfoId);
            // The paper goes through Delete, so one already used in an exam throws, and the import
            // is then left open.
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
            // DBHelper's connection string is static and is set only when still null, so an
            // existing value is kept.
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
                var body = PaperBLL.Body(p.ProContent, outputDir);
                // These header and [答案] markers are what the import side reads, so changing their
                // text breaks re-importing.
                html.Append("<p>[试题] 编号:" + p.Id + " 题型:" + p.ProbTypeName + " 知识点:" + p.KPIDs + " 难度:" + p.Difficulty + "</p>" + body + "<p>[答案] " + p.Answer + "</p>");
            }
            var htmlFile = filePathWithoutExtension + ".html";
            File.WriteAllText(htmlFile, html.Append("</body></html>").ToString(), new UTF8Encoding(false));
            // The .docx lands next to the HTML as filePathWithoutExtension.docx. Only the HTML is
            // deleted afterwards, and images in outputDir remain.
            OfficeConverter.Convert(htmlFile, "docx:MS Word 2007 XML", Path.GetDirectoryName(htmlFile));
            File.Delete(htmlFile);
        }
    }
}

namespace BELDARIO.Exam.BLL.WordProcess
{
    /// <summary>下载试卷的 Word 格式</summary>
    public enum WordFormat
    {
        Doc = 0,
        Docx = 1,
    }

    /// <summary>试卷打印时是否带答案</summary>
    public enum PrintStyle
    {
        PaperOnly = 0,
        WithAnswer = 1,
    }
}
