using System;
using System.Collections.Generic;
using System.IO;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using DataAdapter;

namespace BELDARIO.Exam.BLL
{
    public class ExamBLL : BLL_Root
    {
        public static string PackageDirectory { get; set; }
        public static string AnswerFilesDirectory { get; set; }

        private readonly EntityDAL<Exams> dal = new EntityDAL<Exams>();

        public enum SortOrder
        {
            考试前向后排,
        }

        public ExamBLL() { }

        public ExamBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        public Exams RetrieveExamById(int examId)
        {
            return dal.Retrieve(examId);
        }

        /// <summary>一页处于 filter.ExamStates 中某一状态的考试；考试前向后排为按开考时间先后</summary>
        public void RetrieveBrief(Filter_Exam filter, int pageSize, int page, SortOrder order, out DataList<Exams> list)
        {
            int count;
            var rows = dal.Retrieve(new { ExamState_IN = filter.ExamStates == null ? null : filter.ExamStates.ToArray() }, null, pageSize, page, out count, "\"ExamStartTime\", \"Id\"");
            list = new DataList<Exams> { count = count, data = { rows = rows } };
        }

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
