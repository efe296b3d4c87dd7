using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>Center.asmx GetPaperParamList 列出的方案作者与状态</summary>
    public partial class PaperParamBasic
    {
        public string AuthorName { get; set; }
        public Enum_State? State { get; set; }
    }
}

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_PaperParam
    {
        public Enum_State? State { get; set; }
        public Enum_PaperParamType? ParamType { get; set; }
        public string SolutionNameKeyWords { get; set; }
    }
}
