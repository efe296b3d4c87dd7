/*
 * Runs forever on its own thread and moves exams through their states by time once a minute.
 * Created exams whose start time has passed become Current; Current exams whose end time has
 * passed become Over, with judging set to Judging. Errors are traced and the loop continues.
 */
using System;
using System.Diagnostics;
using System.Threading;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    public static class DistributePaper
    {
        /// <summary>后台线程：每分钟把到了开考时间的已创建考试置为当前考试，过了结束时间的当前考试置为已结束、准备批阅</summary>
        public static void Distributing()
        {
            var dal = new EntityDAL<Exams>();
            while (true)
            {
                try
                {
                    // An exam whose start and end have both passed becomes Current here and then
                    // Over in the second query of the same pass, because that query runs after
                    // this update.
                    foreach (var exam in dal.Retrieve(new { ExamState = Enum_ExamState.Created, ExamStartTime_LE = DateTime.Now }))
                        dal.Update(new Exams { Id = exam.Id, ExamState = Enum_ExamState.Current });
                    foreach (var exam in dal.Retrieve(new { ExamState = Enum_ExamState.Current, ExamEndTime_LE = DateTime.Now }))
                        dal.Update(new Exams { Id = exam.Id, ExamState = Enum_ExamState.Over, JudgeState = Enum_ExamJudgeState.Judging });
                }
                catch (Exception ex)
                {
                    Trace.TraceError("定期开考失败: " + ex.Message);
                }
                Thread.Sleep(TimeSpan.FromMinutes(1));
            }
        }
    }
}
