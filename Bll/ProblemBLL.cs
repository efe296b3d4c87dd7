/*
 * Manages the problem bank. It queries problems by knowledge point (optionally with descendant
 * points), type, difficulty, keyword and state, then pages and counts them. It creates, updates,
 * deletes and audits problems, and imports problems from Word files into a staged import that is
 * later confirmed or cancelled. Content is stored as packed binaries that Unpack extracts to a
 * directory, and every create, update and delete bumps a shared table version kept in
 * SystemSetting. A problem's knowledge points live in a comma or semicolon separated KPIDs string,
 * which KPIdsOf parses for all in-memory filtering, while authorship, personal libraries, audits
 * and imports use CurrentUserId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using BELDARIO.Exam.Common;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using BELDARIO.Exam.Model.InterfaceModel;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    /// <summary>导入中的试题</summary>
    public class ImportedProblems
    {
        /// <summary>
        /// Newest import of the current user that is not yet closed.
        /// </summary>
        public ImportInfo ImportInfo { get; set; }
        /// <summary>
        /// Problems staged in that import, each loaded with its content unpacked.
        /// </summary>
        public IEnumerable<Problem> Problems { get; set; }
    }

    /// <summary>
    /// CurrentUserId, set by the userId constructor, supplies the author, auditor, personal-library
    /// owner and import owner used below.
    /// </summary>
    public class ProblemBLL : BLL_Root
    {
        /// <summary>各题型的试题数（题型Id - 数量）</summary>
        private static Dictionary<int, int> problemCountInType = new Dictionary<int, int>();

        private readonly EntityDAL<Problem> dal = new EntityDAL<Problem>();
        /// <summary>
        /// Rows tying an import to each problem it added or modified; modified ones carry a JSON
        /// backup of the old row so the change can be undone.
        /// </summary>
        private readonly EntityDAL<ImportProblem> staged = new EntityDAL<ImportProblem>();

        public ProblemBLL() { }
        public ProblemBLL(int userId) { CurrentUserId = userId; }

        /// <summary>
        /// Recomputes the per-type count from all problems and replaces the static dictionary
        /// shared by every instance; problems with no type are left out.
        /// </summary>
        public void RefreshProblemCountInfo()
        {
            problemCountInType = new EntityDAL<Problem>().Retrieve(null)
                .Where(p => p.ProbTypeID.HasValue)
                .GroupBy(p => p.ProbTypeID.Value)
                .ToDictionary(g => g.Key, g => g.Count());
        }

        /// <summary>删除临时目录里缓存的试题文件</summary>
        public static void ClearCachedProblemFiles()
        {
            // Empties the temp directory but keeps the directory itself; Unpack called with
            // GlobleVariable.TempPath writes its files here.
            var dir = new DirectoryInfo(GlobleVariable.TempPath);
            if (!dir.Exists) return;
            foreach (var f in dir.GetFiles()) f.Delete();
            foreach (var d in dir.GetDirectories()) d.Delete(true);
        }

        internal static List<int> KPIdsOf(Problem p)
        {
            // Splits on commas and semicolons and drops empty entries, so null gives an empty list
            // and "3, 5;" gives [3, 5]; a non-numeric entry makes int.Parse throw.
            return (p.KPIDs ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x.Trim())).ToList();
        }

        /// <summary>这些知识点及其下级知识点</summary>
        private static HashSet<int> WithSubKPs(IEnumerable<int> kpIds)
        {
            var kps = new EntityDAL<KP>().Retrieve(null);
            // A KP is included when one of kpIds is a whole comma-separated entry of its FullPath;
            // wrapping both sides in commas keeps id 4 from matching 14 or 41, so FullPath "1,4,9"
            // matches kpIds [4]. The input ids are added as well, so they count even without a KP
            // row.
            return new HashSet<int>(kps.Where(k => kpIds.Any(id => ("," + k.FullPath + ",").Contains("," + id + ","))).Select(k => k.Id.Value).Concat(kpIds));
        }

        /// <summary>直接属于这些知识点的试题Id</summary>
        internal static IEnumerable<int> IdsInKPs(IEnumerable<int> kpIds)
        {
            // Direct membership only, without descendant points; all problems are read here, and
            // the KPIDs filter runs lazily each time the result is enumerated.
            return new EntityDAL<Problem>().Retrieve(null).Where(p => KPIdsOf(p).Intersect(kpIds).Any()).Select(p => p.Id.Value);
        }

        /// <summary>这些知识点（含下级）中审核通过的试题</summary>
        internal static List<Problem> AuditedInKPs(IEnumerable<int> kpIds)
        {
            var kps = WithSubKPs(kpIds);
            // Includes descendant points; a problem qualifies when any of its KPIDs falls in that
            // set.
            return new EntityDAL<Problem>().Retrieve(new { State = Enum_State.Audited }).Where(p => KPIdsOf(p).Any(kps.Contains)).ToList();
        }

        private static Problem WithTypeName(Problem p, Dictionary<int, string> types)
        {
            // Leaves ProbTypeName as it was when the problem has no type or its type Id is not in
            // the map.
            if (p.ProbTypeID.HasValue && types.ContainsKey(p.ProbTypeID.Value)) p.ProbTypeName = types[p.ProbTypeID.Value];
            return p;
        }

        private static Dictionary<int, string> TypeNames()
        {
            return new EntityDAL<ProblemType>().Retrieve(null).ToDictionary(t => t.Id.Value, t => t.Name);
        }

        /// <summary>按知识点（含下级）、题型、难度、关键字、Id 与状态筛选的试题，新的在前</summary>
        private List<Problem> Query(Filter_Problem f, Enum_State? state, bool exactKP)
        {
            // kps stays null when KpId is 0 or less, which turns off the KP filter below; exactKP
            // keeps only the given point, otherwise descendants are included.
            var kps = f.KpId > 0 ? (exactKP ? new HashSet<int> { f.KpId } : WithSubKPs(new[] { f.KpId })) : null;
            var types = TypeNames();
            // State, type and the Id list go to the data layer as conditions, the keyword as a
            // ProContentText condition, and rows come back newest Id first. The KP and difficulty
            // filters then run in memory, because KPIDs is a delimited string and difficulty is
            // grouped into levels by SystemSettingsBLL.GetDegreeEnum, with a missing difficulty
            // read as 0.
            return dal.Retrieve(new { State = state, ProbTypeID = f.ProblemType, Id_IN = f.ProblemIds == null ? null : f.ProblemIds.ToArray() }, new { ProContentText_MM = f.ProblemKeywords }, "\"Id\" DESC")
                .Where(p => kps == null || KPIdsOf(p).Any(kps.Contains))
                .Where(p => f.Difficulty == null || SystemSettingsBLL.GetDegreeEnum(p.Difficulty ?? 0).Equals(f.Difficulty.Value))
                .Select(p => WithTypeName(p, types)).ToList();
        }

        private static void Page(List<Problem> all, int pageSize, int pageIndex, out DataList<Problem> list)
        {
            // count is the total before paging.
            list = new DataList<Problem> { count = all.Count };
            // pageIndex is 1-based and values below 1 act as 1; with pageSize 10 and pageIndex 3,
            // items 20 to 29 are taken, and a page past the end yields no rows.
            list.data.rows = all.Skip((Math.Max(pageIndex, 1) - 1) * pageSize).Take(pageSize).ToList();
        }

        public void Retrieve(Filter_Problem filter, int pageSize, int pageIndex, out DataList<Problem> list, Enum_State? state = null)
        {
            // Includes descendant points and every state unless one is given.
            Page(Query(filter, state, false), pageSize, pageIndex, out list);
        }

        /// <summary>当前用户个人题库（类别为 null 时所有类别）中的试题；onlyOwn 只取自己出的题，exactKP 不含下级知识点</summary>
        public void Retrieve(Filter_Problem filter, int pageSize, int pageIndex, out DataList<Problem> list, Enum_State state, bool onlyOwn, bool exactKP, Enum_PersonalProblemLibCategory? libCategory)
        {
            // Ids of problems in the current user's personal library; this filter and onlyOwn run
            // on the full query result before paging, so count reflects them.
            var lib = new HashSet<int>(new EntityDAL<PersonalProblemLib>().Retrieve(new { UserID = CurrentUserId, Category = libCategory }).Select(x => x.ProblemID.Value));
            Page(Query(filter, state, exactKP).Where(p => lib.Contains(p.Id.Value) && (!onlyOwn || p.AuthorID == CurrentUserId)).ToList(), pageSize, pageIndex, out list);
        }

        public void Retrieve(Filter_Problem filter, out DataList<Problem> list)
        {
            // No paging and no state filter; every match is returned.
            list = DataList.FromList(Query(filter, null, false));
        }

        /// <summary>取出内容包：ProContent、ProDetail、JudgeStandard 成为 htm 内容，文件解到 dir</summary>
        private static Problem Unpack(Problem p, string dir)
        {
            // TransferToFiles.Unpack writes the extracted files into dir, so it must exist first.
            Directory.CreateDirectory(dir);
            if (p.ProContent != null)
            {
                // Unpack returns the main file's name inside dir; the package is replaced by that
                // file's bytes, so afterwards ProContent holds the htm content and ProblemFileName
                // says where it lies.
                p.ProblemFileName = TransferToFiles.Unpack(p.ProContent, dir);
                p.ProContent = File.ReadAllBytes(Path.Combine(dir, p.ProblemFileName));
            }
            // ProDetail and JudgeStandard are unpacked the same way but keep no file name.
            if (p.ProDetail != null) p.ProDetail = File.ReadAllBytes(Path.Combine(dir, TransferToFiles.Unpack(p.ProDetail, dir)));
            if (p.JudgeStandard != null) p.JudgeStandard = File.ReadAllBytes(Path.Combine(dir, TransferToFiles.Unpack(p.JudgeStandard, dir)));
            return p;
        }

        public void RetrieveDetail(int[] ids, out DataList<Problem> list)
        {
            var types = TypeNames();
            // All problems unpack into the one shared temp directory, which
            // ClearCachedProblemFiles empties.
            list = DataList.FromList(dal.Retrieve(new { Id_IN = ids }).ConvertAll(p => Unpack(WithTypeName(p, types), GlobleVariable.TempPath)));
        }

        /// <summary>一道试题；unpackDir 不为 null 时内容解到该目录</summary>
        public void RetrieveDetail(int id, out Problem p, string unpackDir)
        {
            p = dal.Retrieve(id);
            if (p == null) throw new ApplicationException("试题不存在");
            WithTypeName(p, TypeNames());
            // Extend properties are loaded only here, not by the list queries.
            p.ExtendProperties = new EntityDAL<ProblemExtendProperties>().Retrieve(new { ProblemID = id });
            if (unpackDir != null) Unpack(p, unpackDir);
        }

        /// <summary>试题表的版本：每次增删改加一</summary>
        private static int NextTableVersion()
        {
            var settings = new EntityDAL<SystemSetting>();
            // The counter row is created with value 0 on first use, so the first call returns 1; a
            // non-numeric Value makes int.Parse throw.
            var v = settings.Retrieve(new { Name = "ProblemTableVersion" }).FirstOrDefault();
            if (v == null) v = new SystemSetting { Id = settings.Create(new SystemSetting { Name = "ProblemTableVersion", Value = "0" }), Value = "0" };
            var next = int.Parse(v.Value) + 1;
            settings.Update(new SystemSetting { Id = v.Id, Value = next.ToString() });
            return next;
        }

        private void SaveExtendProperties(Problem p)
        {
            // A null list leaves stored properties untouched; an empty list deletes them all,
            // since existing rows are always replaced as a whole.
            if (p.ExtendProperties == null) return;
            var props = new EntityDAL<ProblemExtendProperties>();
            props.Delete(new { ProblemID = p.Id });
            foreach (var x in p.ExtendProperties) props.Create(new ProblemExtendProperties { ProblemID = p.Id, ExtendPropertyTypeId = x.ExtendPropertyTypeId, Value = x.Value });
        }

        /// <summary>用户的姓名（没有时为用户名）</summary>
        internal static string NameOf(int userId)
        {
            // Null when the user does not exist; otherwise RealName, falling back to UserName when
            // RealName is null.
            var user = new EntityDAL<Model.Entity.UserInfo>().Retrieve(userId);
            return user == null ? null : user.RealName ?? user.UserName;
        }

        /// <summary>新增试题，作者为当前用户；返回试题表版本</summary>
        public int Create(Problem p, Enum_State state)
        {
            p.State = state;
            p.AuthorID = CurrentUserId;
            p.Author = NameOf(CurrentUserId);
            p.CreatedTime = DateTime.Now;
            p.Version = 1;
            // The new Id is written back before saving extend properties, which need it as
            // ProblemID.
            p.Id = dal.Create(p);
            SaveExtendProperties(p);
            // Each create bumps the table version once, so importing n new problems raises it by
            // n.
            return NextTableVersion();
        }

        /// <summary>改试题中不为 null 的属性</summary>
        public void Update(Problem p, out int tableVersion)
        {
            // An update that touches no row is reported as a missing problem, before any extend
            // properties or version change.
            if (dal.Update(p) == 0) throw new ApplicationException("试题不存在");
            SaveExtendProperties(p);
            tableVersion = NextTableVersion();
        }

        /// <summary>删除试题；试卷中用到的不能删除</summary>
        public void Delete(int[] ids)
        {
            // Checked before anything is deleted, so if even one id is used by a paper nothing is
            // removed; child rows in extend properties and personal libraries go before the
            // problem rows.
            if (new EntityDAL<PaperDetails>().Count(new { ProblemId_IN = ids }) > 0) throw new ApplicationException("试题已被试卷使用，不能删除");
            new EntityDAL<ProblemExtendProperties>().Delete(new { ProblemID_IN = ids });
            new EntityDAL<PersonalProblemLib>().Delete(new { ProblemID_IN = ids });
            dal.Delete(ids);
            NextTableVersion();
        }

        public void DeleteAllUnAuditProblems()
        {
            // Covers every problem not in Audited state; one of them used by a paper makes the
            // whole call throw.
            Delete(dal.Retrieve(new { State_NE = Enum_State.Audited }).Select(p => p.Id.Value).ToArray());
        }

        /// <summary>审核：通过为 Audited，不通过为 NotAudited；记下审核人与时间</summary>
        public void AuditProbs(int[] ids, bool pass)
        {
            // One statement for all ids, matching with ANY over the id array; it sets state,
            // auditor name and time but leaves the table version unchanged.
            DBHelper.Execute("UPDATE \"Problem\" SET \"State\" = @p0, \"Auditor\" = @p1, \"AuditTime\" = @p2 WHERE \"Id\" = ANY(@p3)",
                pass ? Enum_State.Audited : Enum_State.NotAudited, NameOf(CurrentUserId), DateTime.Now, ids);
        }

        public void AuditAllProbs(bool pass)
        {
            // Re-audits every problem not yet Audited; pass false sets them all to NotAudited.
            AuditProbs(dal.Retrieve(new { State_NE = Enum_State.Audited }).Select(p => p.Id.Value).ToArray(), pass);
        }

        private static List<ProblemTypeCount> CountInType(IEnumerable<Problem> problems)
        {
            // Every problem type appears in the result, with 0 when no problem has it; problems
            // without a type are not counted.
            var counts = problems.Where(p => p.ProbTypeID.HasValue).GroupBy(p => p.ProbTypeID.Value).ToDictionary(g => g.Key, g => g.Count());
            return new EntityDAL<ProblemType>().Retrieve(null).ConvertAll(t => new ProblemTypeCount { ProblemTypeID = t.Id.Value, ProblemTypeName = t.Name, ProblemsCount = counts.ContainsKey(t.Id.Value) ? counts[t.Id.Value] : 0 });
        }

        /// <summary>各题型的试题数；kpIds 不为 null 时只数这些知识点（含下级）中的</summary>
        public void RetrieveProblemCountInType(out DataList<ProblemTypeCount> counts, int[] kpIds = null)
        {
            // A null kpIds counts all problems; a given list also includes descendant points.
            var kps = kpIds == null ? null : WithSubKPs(kpIds);
            counts = DataList.FromList(CountInType(dal.Retrieve(null).Where(p => kps == null || KPIdsOf(p).Any(kps.Contains))));
        }

        /// <summary>每个知识点中各题型的试题数</summary>
        public void RetrieveProblemCountInKP(out DataList<KPTypeProblemCount> counts)
        {
            // All problems are read once and reused for every KP; each KP counts only problems
            // tagged with it directly, not those of its descendant points.
            var problems = dal.Retrieve(null);
            counts = DataList.FromList(new EntityDAL<KP>().Retrieve(null).ConvertAll(k => new KPTypeProblemCount
            {
                KPID = k.Id.Value,
                KPName = k.KPName,
                ProblemTypeCountList = CountInType(problems.Where(p => KPIdsOf(p).Contains(k.Id.Value)))
            }));
        }

        /// <summary>这些知识点（含下级）中各题型容易、一般、困难的试题数</summary>
        public static List<ProblemTypeDifficultyCount> GetProbCountWithProbTypeAndDiffByKPIds(List<int> kpIds)
        {
            var kps = WithSubKPs(kpIds);
            var problems = new EntityDAL<Problem>().Retrieve(null).Where(p => KPIdsOf(p).Any(kps.Contains)).ToList();
            // Difficulty is mapped to a level by GetDegreeEnum, with a missing value read as 0;
            // problems whose level is none of the three are not counted.
            Func<ProblemType, Enum_HardDegree, int> count = (t, d) => problems.Count(p => p.ProbTypeID == t.Id && SystemSettingsBLL.GetDegreeEnum(p.Difficulty ?? 0).Equals(d));
            return new EntityDAL<ProblemType>().Retrieve(null).ConvertAll(t => new ProblemTypeDifficultyCount
            {
                ProblemTypeID = t.Id.Value,
                ProblemTypeName = t.Name,
                EasyProblemsCount = count(t, Enum_HardDegree.容易),
                GeneralProblemsCount = count(t, Enum_HardDegree.一般),
                HardProblemsCount = count(t, Enum_HardDegree.困难)
            });
        }

        public IEnumerable<int> RetrieveProblemIdsByKPIdAndProblemTypeId(int kpId, int problemTypeId)
        {
            // Direct KP match only; descendants of kpId are not included.
            return dal.Retrieve(new { ProbTypeID = problemTypeId }).Where(p => KPIdsOf(p).Contains(kpId)).Select(p => p.Id.Value).ToList();
        }

        /// <summary>同题型中纯文本与 p 最相近的 top 道题（按两字组的 Dice 系数）</summary>
        public IEnumerable<SimilarProblem> GetMaxSimilarity(Problem p, int top)
        {
            // Character bigrams of the plain text: "abcd" gives {ab, bc, cd}. Null or
            // one-character text gives an empty set, because the range is empty and Substring is
            // never called.
            Func<string, HashSet<string>> grams = s => new HashSet<string>(Enumerable.Range(0, Math.Max((s ?? "").Length - 1, 0)).Select(i => s.Substring(i, 2)));
            var mine = grams(p.ProContentText);
            return dal.Retrieve(new { ProbTypeID = p.ProbTypeID, Id_NE = p.Id }).Select(x =>
            {
                var other = grams(x.ProContentText);
                // Dice coefficient 2·common / (size A + size B): "abc" {ab, bc} against "abd" {ab,
                // bd} gives 2·1/4 = 0.5; two empty sets give 0 instead of dividing by zero.
                return new SimilarProblem { ProblemId = x.Id.Value, Content = x.ProContentText, Similarity = mine.Count + other.Count == 0 ? 0 : 2.0 * mine.Intersect(other).Count() / (mine.Count + other.Count) };
            }).OrderByDescending(x => x.Similarity).Take(top).ToList();
        }

        private ImportInfo OpenImport(int type)
        {
            // Newest unclosed import of the given type for the current user, or null; problem
            // imports use type 1.
            return new EntityDAL<ImportInfo>().Retrieve(new { UserID = CurrentUserId, Type = type, Closed = false }, null, "\"Id\" DESC").FirstOrDefault();
        }

        internal static DataList<Log> ImportHistory(Enum_AllOperaion operation, int maxCount)
        {
            int count;
            // Reads one page of at most maxCount logs, newest first; the returned count is the
            // number of rows read, not the total placed in count.
            var logs = new EntityDAL<Log>().Retrieve(new { Operation = operation }, null, maxCount, 1, out count, "\"Id\" DESC");
            return new DataList<Log> { count = logs.Count, data = new DataList<Log>.DataTable { rows = logs } };
        }

        public DataList<Log> RetrieveImportHistory(int maxCount)
        {
            return ImportHistory(Enum_AllOperaion.ImportProblemsToInsert, maxCount);
        }

        /// <summary>
        /// 导入 Word 试题文件。每题以一段“[试题] 编号:Id 题型:名称 知识点:1,2 难度:0.5”开始（编号只用于更新），
        /// 随后的段落为题干，“[答案] ...”一段为答案。update 为真时编号已有的试题被修改，否则都新增；
        /// 导入的试题待当前用户确认或取消。
        /// </summary>
        public void ImportProblems(string siteRoot, string importFile, string clientIp, bool update)
        {
            // Backslashes become the platform separator before the path is made absolute.
            importFile = Path.GetFullPath(importFile.Replace('\\', Path.DirectorySeparatorChar));
            // A fresh subdirectory beside the file receives the converted HTML and its image
            // files, so image sources in the HTML resolve relative to dir.
            var dir = Path.Combine(Path.GetDirectoryName(importFile), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var html = File.ReadAllText(OfficeConverter.Convert(importFile, "html", dir), Encoding.UTF8);
            var types = new EntityDAL<ProblemType>().Retrieve(null);
            var infos = new EntityDAL<ImportInfo>();
            // The import record is created before parsing so its Id can tag each staged change.
            var info = new ImportInfo { UserID = CurrentUserId, Type = 1, Closed = false, CreatedTime = DateTime.Now, Result = Enum_ImportResult.Succeed };
            info.Id = infos.Create(info);
            int added = 0, modified = 0;
            Problem current = null;
            StringBuilder content = null;
            // Flushes the problem being built: it packs the collected paragraphs and images, then
            // updates or creates the problem and stages the change; before the first heading it
            // does nothing.
            Action finish = () =>
            {
                if (current == null) return;
                var name = Guid.NewGuid().ToString("N");
                var body = "<body>" + content + "</body>";
                // Only image sources that exist as files under dir are packed; each is repointed
                // to name.files/ plus its file name, so the package holds everything the htm
                // refers to.
                var images = ProblemContentHtmlHelper.GetHtmlImageUrlList(body).Distinct().Where(src => File.Exists(Path.Combine(dir, src))).ToList();
                foreach (var src in images) body = body.Replace(src, name + ".files/" + Path.GetFileName(src));
                current.ProContent = new TransferToFiles().ToBinary(body, name + ".htm", images.Select(src => new FileInfo(Path.Combine(dir, src))).ToArray());
                current.ProContentText = ProblemContentHtmlHelper.GetPrueText(body, false);
                // An existing row is updated only when update is true and the heading's Id is
                // found; otherwise the problem is created, even if it carried an Id.
                var old = update && current.Id.HasValue ? dal.Retrieve(current.Id.Value) : null;
                if (old != null)
                {
                    // Goes straight to dal.Update, so unlike Update(Problem) the table version and
                    // extend properties are not touched; the old row, serialized with no JSON
                    // length limit, is kept so cancelling can restore it.
                    dal.Update(current);
                    staged.Create(new ImportProblem { ImportInfoID = info.Id, ProblemId = old.Id, ChangeType = Enum_ImportChangeType.Modified, Backup = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(old) });
                    modified++;
                }
                else
                {
                    // The Id is cleared so an Id from the file that was ignored or not found
                    // cannot reach Create; new problems start NotAudited.
                    current.Id = null;
                    Create(current, Enum_State.NotAudited);
                    staged.Create(new ImportProblem { ImportInfoID = info.Id, ProblemId = current.Id, ChangeType = Enum_ImportChangeType.Added });
                    added++;
                }
            };
            // Each non-greedy match is one p element, even across line breaks; paragraphs before
            // the first heading are ignored.
            foreach (Match m in Regex.Matches(html, "<p\\b[^>]*>.*?</p>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                var text = ProblemContentHtmlHelper.GetPrueText(m.Value, false).Trim();
                if (text.StartsWith("[试题]"))
                {
                    finish();
                    // Takes key:value pairs with an ASCII or full-width colon, so "[试题] 编号:12 题型:X
                    // 知识点:3,5 难度:0.3" gives 编号=12, 题型=X, 知识点=3,5 and 难度=0.3; a repeated key makes
                    // ToDictionary throw.
                    var fields = Regex.Matches(text, "(\\S+?)[:：](\\S*)").Cast<Match>().ToDictionary(x => x.Groups[1].Value, x => x.Groups[2].Value);
                    var type = types.FirstOrDefault(t => fields.ContainsKey("题型") && t.Name == fields["题型"]);
                    // An unknown or missing type stops the import; problems flushed earlier stay
                    // created or updated and staged.
                    if (type == null) throw new ApplicationException("未知的题型：" + text);
                    int id;
                    // A missing or non-numeric 编号 leaves Id null, a missing 知识点 gives no points
                    // and a missing 难度 gives 0.5, while a non-numeric 难度 makes double.Parse throw.
                    current = new Problem
                    {
                        Id = fields.ContainsKey("编号") && int.TryParse(fields["编号"], out id) ? id : (int?)null,
                        ProbTypeID = type.Id,
                        KPIDs = fields.ContainsKey("知识点") ? fields["知识点"] : "",
                        Difficulty = fields.ContainsKey("难度") ? double.Parse(fields["难度"]) : 0.5
                    };
                    // Later paragraphs are appended as raw HTML until the next heading. The
                    // exception is a paragraph starting with [答案]: its text after the
                    // four-character tag becomes the answer, and a later one overwrites it.
                    content = new StringBuilder();
                }
                else if (current != null && text.StartsWith("[答案]")) current.Answer = text.Substring(4).Trim();
                else if (current != null) content.Append(m.Value);
            }
            // Flushes the last problem, which has no following heading to trigger it.
            finish();
            infos.Update(new ImportInfo { Id = info.Id, Result = added + modified > 0 ? Enum_ImportResult.SucceedAndModified : Enum_ImportResult.Succeed });
            // Logged under ImportProblemsToInsert, which RetrieveImportHistory reads back.
            new EntityDAL<Log>().Create(new Log { Operation = Enum_AllOperaion.ImportProblemsToInsert, UserID = CurrentUserId.ToString(), ClientIP = clientIp, LogTime = DateTime.Now, LogInfo = "导入" + Path.GetFileName(importFile) + "：新增" + added + "题，修改" + modified + "题" });
        }

        /// <summary>当前用户未关闭的试题导入及其中的试题（内容解到 tempDir）</summary>
        public ImportedProblems RetrieveImportedProblems(string tempDir)
        {
            // Null when the current user has no open problem import.
            var info = OpenImport(1);
            if (info == null) return null;
            return new ImportedProblems
            {
                ImportInfo = info,
                Problems = staged.Retrieve(new { ImportInfoID = info.Id }).ConvertAll(x => { Problem p; RetrieveDetail(x.ProblemId.Value, out p, tempDir); return p; })
            };
        }

        /// <summary>确认当前用户的导入：修改过的试题版本加一，导入关闭</summary>
        public bool EnSureImportProblems()
        {
            var info = OpenImport(1);
            if (info == null) return false;
            // Only modified problems get a version bump; a null Version counts as 1 and so becomes
            // 2, while added problems keep the Version 1 set by Create.
            foreach (var x in staged.Retrieve(new { ImportInfoID = info.Id, ChangeType = Enum_ImportChangeType.Modified }))
                DBHelper.Execute("UPDATE \"Problem\" SET \"Version\" = COALESCE(\"Version\", 1) + 1 WHERE \"Id\" = @p0", x.ProblemId);
            // Once closed, the import is no longer found by OpenImport.
            ImportInfoBLL.Close(info.Id.Value);
            return true;
        }

        /// <summary>撤销导入（problemIds 为 null 时全部）：新增的删除，修改的还原；全部撤销后导入关闭</summary>
        public void CancelImportProblems(int importInfoId, int[] problemIds)
        {
            // Problem rows are changed through dal directly, so Delete's paper-use check and the
            // table version bump do not run; each staged row is removed after its change is
            // undone.
            foreach (var x in staged.Retrieve(new { ImportInfoID = importInfoId, ProblemId_IN = problemIds }))
            {
                if (x.ChangeType == Enum_ImportChangeType.Added) dal.Delete(x.ProblemId.Value);
                else dal.Update(new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Problem>(x.Backup));
                staged.Delete(x.Id.Value);
            }
            // The import closes only when no staged rows remain, so a partial cancel leaves it
            // open for the rest to be confirmed or cancelled.
            if (staged.Count(new { ImportInfoID = importInfoId }) == 0) ImportInfoBLL.Close(importInfoId);
        }
    }
}
