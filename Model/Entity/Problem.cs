/*
 * Defines the problem bank's data shapes. A Problem has packed content, an answer and usage
 * counters, plus typed extra properties. The subject and knowledge point tree it is filed under,
 * personal problem libraries, import records and papers with their per-problem rows are modelled
 * here too, along with count rows grouped by problem type, knowledge point or difficulty. Most
 * properties are nullable, so null stays distinct from 0 or false. SimilarProblem, in a separate
 * namespace, pairs a problem Id and its content with a similarity score.
 */
using System;
using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>试题；ProContent、ProDetail、JudgeStandard 存为 htm 与图片的压缩包，取出时为 htm 内容</summary>
    public class Problem
    {
        public Problem() { }
        /// <summary>
        /// Sets only Id; every other field stays null, so the object can stand for a problem known
        /// only by its Id.
        /// </summary>
        public Problem(int id) { Id = id; }

        public int? Id { get; set; }
        public int? ProbTypeID { get; set; }
        public string ProbTypeName { get; set; }
        /// <summary>以“,”分隔的知识点Id</summary>
        public string KPIDs { get; set; }
        public double? Difficulty { get; set; }
        /// <summary>
        /// ProContent holds the packed bytes and ProContentText holds text; these are separate
        /// properties, and nothing in this class keeps them in step (the same holds for ProDetail
        /// and ProDetailText).
        /// </summary>
        public byte[] ProContent { get; set; }
        public string ProContentText { get; set; }
        public byte[] ProDetail { get; set; }
        public string ProDetailText { get; set; }
        public byte[] JudgeStandard { get; set; }
        public string Answer { get; set; }
        public string AttachFileName { get; set; }
        public byte[] AttachData { get; set; }
        public bool? IsUploadFileSameWithDownloadFile { get; set; }
        public string UploadFileExtensionName { get; set; }
        public string DownLoadFileExtensionName { get; set; }
        public int? FiledCount { get; set; }
        public int? JudgeStandardCount { get; set; }
        public int? AuthorID { get; set; }
        public string Author { get; set; }
        public string Auditor { get; set; }
        public DateTime? AuditTime { get; set; }
        public Enum_State? State { get; set; }
        public DateTime? CreatedTime { get; set; }
        public DateTime? ExposalDate { get; set; }
        public int? UsedCount { get; set; }
        public int? GenerateTimes { get; set; }
        public int? RightCount { get; set; }
        public int? WrongCount { get; set; }
        public int? Version { get; set; }
        /// <summary>取出时 htm 解包后的文件名</summary>
        public string ProblemFileName { get; set; }
        /// <summary>
        /// Extra properties, one entry per type; each entry's ExtendPropertyTypeId refers to a
        /// ProblemExtendPropertyType.Id.
        /// </summary>
        public List<ProblemExtendProperties> ExtendProperties { get; set; }
    }

    public class ProblemExtendProperties
    {
        public int? Id { get; set; }
        public int? ProblemID { get; set; }
        /// <summary>
        /// This is a plain int, unlike the nullable Ids around it, so an unset entry reads 0 rather
        /// than null.
        /// </summary>
        public int ExtendPropertyTypeId { get; set; }
        public string Value { get; set; }
    }

    public class ProblemExtendPropertyType
    {
        public int? Id { get; set; }
        public string ExtendPropertyName { get; set; }
        public string Description { get; set; }
    }

    /// <summary>专业（科目）</summary>
    public class SubjectInfo
    {
        public int? Id { get; set; }
        public string SubjectName { get; set; }
    }

    /// <summary>知识点：FullPath 为“0,祖先Id,...,Id”，FullPathWithName 为“根知识点,祖先名称,...,名称”</summary>
    public class KP
    {
        public int? Id { get; set; }
        public int? SubjectID { get; set; }
        /// <summary>
        /// ParentKPID links a point to its parent, while FullPath spells out the whole chain: point
        /// 12 whose parent is 3 would read "0,3,12", and FullPathWithName lists the names in the
        /// same order.
        /// </summary>
        public int? ParentKPID { get; set; }
        public string KPCode { get; set; }
        public string KPName { get; set; }
        public string FullPath { get; set; }
        public string FullPathWithName { get; set; }
    }

    /// <summary>个人题库</summary>
    public class PersonalProblemLib
    {
        public int? Id { get; set; }
        public int? UserID { get; set; }
        public int? ProblemID { get; set; }
        /// <summary>
        /// Category separates common problems, done problems and a collection, with the values 1 to
        /// 3.
        /// </summary>
        public Enum_PersonalProblemLibCategory? Category { get; set; }
    }

    /// <summary>一次导入（Type 1 为试题，2 为试卷）</summary>
    public class ImportInfo
    {
        public int? Id { get; set; }
        public int? UserID { get; set; }
        public int? Type { get; set; }
        public Enum_ImportResult? Result { get; set; }
        /// <summary>导入的试卷（试卷导入）</summary>
        public int? PaperID { get; set; }
        public bool? Closed { get; set; }
        public DateTime? CreatedTime { get; set; }
    }

    /// <summary>导入中新增或修改的试题；Backup 为修改前试题的 JSON</summary>
    public class ImportProblem
    {
        public int? Id { get; set; }
        public int? ImportInfoID { get; set; }
        public int? ProblemId { get; set; }
        public Enum_ImportChangeType? ChangeType { get; set; }
        public string Backup { get; set; }
    }

    public class Paper
    {
        public int? Id { get; set; }
        public string PaperName { get; set; }
        public string Author { get; set; }
        public DateTime? CreatedTime { get; set; }
        public int? UsedTimes { get; set; }
        /// <summary>
        /// PaperType tells fixed papers (0) from plan-generated ones (1), and PaperParamID names
        /// the plan a generated paper came from.
        /// </summary>
        public Enum_UniPaperType? PaperType { get; set; }
        public double? PaperScore { get; set; }
        public int? PaperParamID { get; set; }
        public int? CreaterID { get; set; }
        public Enum_State? State { get; set; }
        public double? Difficulty { get; set; }
        public double? Discrimination { get; set; }
    }

    public class PaperDetails
    {
        /// <summary>
        /// One row per problem on a paper: PaperID and ProblemId link the two, and InnerIndex and
        /// Score are stored per row.
        /// </summary>
        public int? Id { get; set; }
        public int? PaperID { get; set; }
        public int? ProblemId { get; set; }
        public int? InnerIndex { get; set; }
        public double? Score { get; set; }
    }

    public class ProblemTypeCount
    {
        /// <summary>
        /// The count rows use plain ints, so a missing count reads 0.
        /// </summary>
        public int ProblemTypeID { get; set; }
        public string ProblemTypeName { get; set; }
        public int ProblemsCount { get; set; }
    }

    public class KPTypeProblemCount
    {
        public int KPID { get; set; }
        public string KPName { get; set; }
        /// <summary>
        /// Holds one list of per-type counts for each knowledge point.
        /// </summary>
        public List<ProblemTypeCount> ProblemTypeCountList { get; set; }
    }

    public class ProblemTypeDifficultyCount
    {
        /// <summary>
        /// Mirrors ProblemTypeAndDifficulty from the Normal plan, with a count for each difficulty
        /// band of one problem type.
        /// </summary>
        public int ProblemTypeID { get; set; }
        public string ProblemTypeName { get; set; }
        public int EasyProblemsCount { get; set; }
        public int GeneralProblemsCount { get; set; }
        public int HardProblemsCount { get; set; }
    }
}

namespace BELDARIO.Exam.Model.InterfaceModel
{
    /// <summary>相似的试题</summary>
    public class SimilarProblem
    {
        public int ProblemId { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// The similarity is a double whose range is not fixed by this class.
        /// </summary>
        public double Similarity { get; set; }
    }
}
