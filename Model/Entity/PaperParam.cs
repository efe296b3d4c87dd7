/*
 * Models paper-generation plans. PaperParamBasic keeps a plan with its type-specific settings as
 * JSON text in ParamConfig. PaperParam<T> turns such a row into a typed settings object T, such as
 * PaperParam_Professional, PaperParam_Normal or PaperParam_Quick. The smaller classes are the
 * building blocks of those settings: they pair problem types with counts and per-problem values,
 * and hold difficulty percentages.
 */
using System;
using System.Collections.Generic;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>组卷方案（考试的B类组卷）；ParamConfig 为按类型的组卷参数（JSON）</summary>
    public partial class PaperParamBasic
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public Enum_PaperParamType? ParamType { get; set; }
        public DateTime? CreatedTime { get; set; }
        public string AuthorName { get; set; }
        public int? AuthorID { get; set; }
        public string ParamDesciption { get; set; }
        public int? UsedTimes { get; set; }
        public double? PaperScore { get; set; }
        public Enum_State? State { get; set; }
        public bool? UseWrongRatePriority { get; set; }
        public bool? IsVague { get; set; }
        /// <summary>
        /// The JSON text read by the PaperParam&lt;T&gt; constructor; its shape must match the
        /// class used there as T.
        /// </summary>
        public string ParamConfig { get; set; }
    }

    /// <summary>组卷方案与其按类型的参数 T</summary>
    public class PaperParam<T> where T : new()
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The new() constraint lets the parameterless constructor fill this with an empty T, so
        /// after that constructor it is never null.
        /// </summary>
        public T PaperParamConfigObj { get; set; }
        public bool UseWrongRatePriority { get; set; }
        public bool? IsVague { get; set; }
        public int? PaperScore { get; set; }

        public PaperParam()
        {
            PaperParamConfigObj = new T();
        }

        /// <summary>
        /// Copies the plan fields from basic and parses ParamConfig into T. A null
        /// UseWrongRatePriority becomes false and IsVague keeps its null. PaperScore is cast from
        /// double to int, which drops the fraction, so 99.5 becomes 99, while null stays null.
        /// </summary>
        public PaperParam(PaperParamBasic basic)
        {
            Id = basic.Id;
            Name = basic.Name;
            UseWrongRatePriority = basic.UseWrongRatePriority ?? false;
            IsVague = basic.IsVague;
            PaperScore = (int?)basic.PaperScore;
            // A new JavaScriptSerializer is made on each call; properties that ParamConfig does
            // not mention keep T's defaults, so an absent list stays null.
            PaperParamConfigObj = new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<T>(basic.ParamConfig);
        }
    }

    /// <summary>难度比例（百分数）</summary>
    public class DifficultyProportion
    {
        /// <summary>
        /// Percentages for each difficulty band, for example Easy 30, General 50 and Hard 20;
        /// nothing in this class checks their total.
        /// </summary>
        public int Easy { get; set; }
        public int General { get; set; }
        public int Hard { get; set; }
    }

    /// <summary>题型、题数与每题分值</summary>
    public class ProblemTypeAndValue
    {
        public int ProblemTypeID { get; set; }
        public int ProblemsCount { get; set; }
        public int Value { get; set; }
    }

    /// <summary>题型、各难度的题数与每题分值</summary>
    public class ProblemTypeAndDifficulty
    {
        /// <summary>
        /// Unlike ProblemTypeAndValue, counts are split per difficulty, so a type contributes (Easy
        /// + General + Hard) × Value points, for example (2 + 3 + 1) × 5 = 30.
        /// </summary>
        public int ProblemTypeId { get; set; }
        public int EasyProblemCount { get; set; }
        public int GeneralProblemCount { get; set; }
        public int HardProblemsCount { get; set; }
        public int Value { get; set; }
    }

    /// <summary>专业组卷：各题型题数与分值、难度比例，每个知识点出哪些题型、占多少百分比</summary>
    public class PaperParam_Professional
    {
        public class CKPAndProblemTypeRange
        {
            public int KPId { get; set; }
            public int Percentage { get; set; }
            public List<int> ProblemTypeId { get; set; }
        }

        public double Accuracy { get; set; }
        public bool IsKPPriority { get; set; }
        public DifficultyProportion DifficultyProportion { get; set; }
        public List<ProblemTypeAndValue> ProblemTypeAndValue { get; set; }
        public List<CKPAndProblemTypeRange> KPAndProblemTypeRange { get; set; }
    }

    /// <summary>普通组卷：知识点，各题型各难度的题数与分值</summary>
    public class PaperParam_Normal
    {
        /// <summary>
        /// Knowledge point Ids only; unlike the Professional plan, there are no per-point
        /// percentages or problem type limits.
        /// </summary>
        public List<int> KPs { get; set; }
        public List<ProblemTypeAndDifficulty> ProblemTypeAndDifficulty { get; set; }
    }

    /// <summary>快速组卷：知识点、难度比例，各题型题数与分值</summary>
    public class PaperParam_Quick
    {
        public List<int> KPs { get; set; }
        public DifficultyProportion DifficultyProportion { get; set; }
        /// <summary>
        /// The per-type counts and values here are not split by difficulty; DifficultyProportion
        /// spreads them instead.
        /// </summary>
        public List<ProblemTypeAndValue> ProblemTypeAndValue { get; set; }
    }
}
