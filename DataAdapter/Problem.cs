/*
 * Carriers for the question bank: knowledge-point tree nodes, question list rows and full question
 * details built from Problem entities, import results, per-type counts and question types. The
 * entity-taking constructors copy selected fields and leave the rest at defaults for callers to
 * fill. The parameterless constructors allow building an object field by field.
 */
using System.Collections.Generic;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace DataAdapter
{
    /// <summary>知识点树的节点</summary>
    public class KpNode
    {
        public int id { get; set; }
        public string text { get; set; }
        public string code { get; set; }
        public string path { get; set; }
        public string pathtext { get; set; }
        /// <summary>
        /// items holds child nodes and stays null unless set. The tree is nested only through this
        /// list.
        /// </summary>
        public List<KpNode> items { get; set; }
    }

    /// <summary>试题列表的一行</summary>
    public class ProblemInfo
    {
        public ProblemInfo() { }

        /// <summary>
        /// Copies id, text content, type, knowledge points, difficulty and state. p.Id must have a
        /// value or Value throws. difficultyText and author are left unset.
        /// </summary>
        public ProblemInfo(Problem p)
        {
            id = p.Id.Value;
            content = p.ProContentText;
            typeId = p.ProbTypeID;
            type = p.ProbTypeName;
            kpids = p.KPIDs;
            difficulty = p.Difficulty;
            state = p.State;
        }

        public int id { get; set; }
        public string content { get; set; }
        /// <summary>
        /// typeId stays nullable here, while ProblemEntity turns a missing type into 0.
        /// </summary>
        public int? typeId { get; set; }
        public string type { get; set; }
        public string kpids { get; set; }
        public double? difficulty { get; set; }
        public string difficultyText { get; set; }
        public string author { get; set; }
        public Enum_State? state { get; set; }
    }

    /// <summary>一道试题的详细内容</summary>
    public class ProblemEntity
    {
        public ProblemEntity() { }

        /// <summary>
        /// Unlike ProblemInfo, content is not copied here but answer is. A null ProbTypeID becomes
        /// typeId 0, and p.Id must have a value.
        /// </summary>
        public ProblemEntity(Problem p)
        {
            id = p.Id.Value;
            typeId = p.ProbTypeID ?? 0;
            type = p.ProbTypeName;
            kpids = p.KPIDs;
            difficulty = p.Difficulty;
            answer = p.Answer;
        }

        public int id { get; set; }
        public int innerindex { get; set; }
        public int typeId { get; set; }
        public string type { get; set; }
        public string content { get; set; }
        public string answer { get; set; }
        public double? difficulty { get; set; }
        public string difficultyText { get; set; }
        public string kpids { get; set; }
        public string kpath { get; set; }
        public string kfullpath { get; set; }
        public string exposal { get; set; }
        public string judgeStandard { get; set; }
        public string proDetail { get; set; }
        public int? used { get; set; }
        public object audit { get; set; }
        public int? generated { get; set; }
        public int filedCount { get; set; }
        public bool isSubject { get; set; }
        public int right { get; set; }
        public int wrong { get; set; }
        /// <summary>
        /// ImprotChangeType is used as written. It is nullable, so problems without an import
        /// change leave it empty.
        /// </summary>
        public Enum_ImportChangeType? ImprotChangeType { get; set; }
    }

    public class ImportResult
    {
        public ImportInfo ImportInfo { get; set; }
        public List<ProblemEntity> Problems { get; set; }
    }

    public class ImportPaperResult
    {
        /// <summary>
        /// Holds the Paper entity itself, together with its problems and the import info.
        /// </summary>
        public Paper paper { get; set; }
        public List<ProblemEntity> Problems { get; set; }
        public ImportInfo ImportInfo { get; set; }
    }

    public class ProblemTypeAndCount
    {
        /// <summary>
        /// Copies the three values straight from the ProblemTypeCount, with no conversion.
        /// </summary>
        public ProblemTypeAndCount(ProblemTypeCount c)
        {
            id = c.ProblemTypeID;
            name = c.ProblemTypeName;
            count = c.ProblemsCount;
        }

        public int id { get; set; }
        public string name { get; set; }
        public int count { get; set; }
    }

    public class ProbType
    {
        public ProbType() { }

        /// <summary>
        /// t.Id must have a value. inputType and judgeType stay nullable when the entity lacks
        /// them.
        /// </summary>
        public ProbType(ProblemType t)
        {
            id = t.Id.Value;
            name = t.Name;
            inputType = t.InputType;
            judgeType = t.DefaultJudgeType;
        }

        public int id { get; set; }
        public string name { get; set; }
        public Enum_InputType? inputType { get; set; }
        public Enum_JudgeType? judgeType { get; set; }
    }

    public class ProblemKPAndCountWithType
    {
        public int id { get; set; }
        /// <summary>
        /// detail is an untyped array, so each element's shape is set by the code that fills it.
        /// </summary>
        public object[] detail { get; set; }
        public string name { get; set; }
    }
}
