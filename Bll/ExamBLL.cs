using System;
using System.Collections.Generic;
using System.IO;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    public class ExamBLL : BLL_Root
    {
        public static string PackageDirectory { get; set; }
        public static string AnswerFilesDirectory { get; set; }

        private readonly EntityDAL<Exams> dal = new EntityDAL<Exams>();

        public IList<Exams> RetrieveAll()
        {
            return dal.Retrieve(null);
        }

        /// <summary>
        /// 生成失败或生成时中断的考试回到“已创建”，以便重新生成
        /// </summary>
        public void RefreshFailedExams()
        {
            foreach (var exam in dal.Retrieve(new { ExamState_IN = new[] { Enum_ExamState.CreateExamError, Enum_ExamState.Creating } }))
                dal.Update(new Exams { Id = exam.Id, ExamState = Enum_ExamState.Created });
        }

        /// <summary>删除结束时间早于 before 的考试及其考试包、答案文件夹</summary>
        public void DeleteOldExams(DateTime before)
        {
            foreach (var exam in dal.Retrieve(new { ExamEndTime_LT = before }))
            {
                foreach (var dir in new[] { Path.Combine(PackageDirectory, "exam", exam.Id.ToString()), Path.Combine(PackageDirectory, "result", exam.Id.ToString()), Path.Combine(AnswerFilesDirectory, exam.Id.ToString()) })
                    if (Directory.Exists(dir)) Directory.Delete(dir, true);
                dal.Delete(exam.Id.Value);
            }
        }
    }
}
