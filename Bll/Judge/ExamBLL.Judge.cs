/*
 * Exam-level updates and judging results. It lists the exams a user can manage, reruns the score
 * totals, and rebuilds an exam's knowledge-point statistics from the scored details of its
 * submitted sheets.
 */
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    public partial class ExamBLL
    {
        public Exams Retrieve(int id, string[] fields)
        {
            return Retrieve(id);
        }

        public void Update(Exams exam)
        {
            dal.Update(exam);
        }

        public void SetJudgeSettings(Exams exam)
        {
            dal.Update(exam);
        }

        /// <summary>用户创建的或是其批阅、考试管理员（中心考试的管理员 Adviser）的考试</summary>
        public IEnumerable<int> RetrieveCanManageExamIdsByUserId(int userId)
        {
            // Union drops duplicates, so an exam the user both created and holds a role in appears
            // once.
            return dal.Retrieve(new { CreaterID = userId }).Select(x => x.Id.Value)
                .Union(new EntityDAL<ExamIdentityUserBindInfos>().Retrieve(new { UserID = userId, Type_IN = new[] { Enum_ExamIdentityType.JudgeManager, Enum_ExamIdentityType.ExamManager, Enum_ExamIdentityType.Adviser } }).Select(x => x.ExamID.Value))
                .ToList();
        }

        /// <summary>批阅结束后算出各答卷的主观题得分与总分</summary>
        public void ExecCalculateSubjectScore(int examId)
        {
            new AnswerSheetBLL(CurrentUserId).CalculateTotalScore(examId);
        }

        /// <summary>各知识点的满分与得分（一题的分计入它的每个知识点）</summary>
        public void ExecKpStatistics(int examId)
        {
            var stats = new EntityDAL<KpStatistics>();
            // Old rows are deleted first, so a rerun replaces the statistics instead of adding to
            // them.
            stats.Delete(new { ExamID = examId });
            var ids = new EntityDAL<AnswerSheet>().Retrieve(new { ExamID = examId, ExamState = Enum_ExamState.Submitted }).Select(x => x.Id.Value).ToArray();
            // 按 1 份答卷算，“每人”的满分与平均得分即全部答卷之和
            foreach (var kp in ScoreStaticsBLL.KpRates(new EntityDAL<AnswerSheetDetail>().Retrieve(new { AnswerSheetID_IN = ids }), 1))
                stats.Create(new KpStatistics { ExamID = examId, KPID = kp.KpId, TotalScore = kp.TotalScore, GotScore = kp.AverageScore });
        }

        public void UpdateExamInfo(Exams exam)
        {
            dal.Update(exam);
        }
    }
}
