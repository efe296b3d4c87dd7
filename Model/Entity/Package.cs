/*
 * Holds an exam room's package record: its Id, the room it belongs to through ExamRoomID, and the
 * state of its generation.
 */
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>考场的考试包/结果包</summary>
    public partial class Package
    {
        public int? Id { get; set; }
        public int? ExamRoomID { get; set; }
        public Enum_DataPackageState? GenerateState { get; set; }
    }
}
