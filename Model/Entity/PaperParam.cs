using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>组卷方案（考试的B类组卷）</summary>
    public partial class PaperParamBasic
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public Enum_PaperParamType? ParamType { get; set; }
        public DateTime? CreatedTime { get; set; }
    }
}
