namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>导入的单科（实操/理论）成绩，按身份证号对应考生</summary>
    public class SubScore
    {
        public int? Id { get; set; }
        public int? ExamID { get; set; }
        public string IdCardNumber { get; set; }
        public string RealName { get; set; }
        public double? Score { get; set; }
        public double? PassScore { get; set; }
        public bool? Passed { get; set; }
    }

    /// <summary>成绩向机构（人行）、单位与考生公布</summary>
    public partial class ExamRegisterConfig
    {
        public bool? ScorePublish_Org { get; set; }
        public bool? ScorePublish_Company { get; set; }
        public bool? ScorePublish_Students { get; set; }
        public int? ExamId { get { return ExamID; } }
    }
}

namespace BELDARIO.Exam.Model.Filter
{
    public class Filter_ExamRegisterConfig
    {
        public bool? ScorePublish_Company { get; set; }
        public bool? ScorePublish_Org { get; set; }
        public bool? ScorePublish_Students { get; set; }
    }
}
