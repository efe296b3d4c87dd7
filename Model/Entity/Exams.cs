using System;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    public class Exams
    {
        public int? Id { get; set; }
        public string ExamName { get; set; }
        public DateTime? ExamStartTime { get; set; }
        public DateTime? ExamEndTime { get; set; }
        public Enum_ExamState? ExamState { get; set; }
    }
}
