/*
 * Holds the folder for uploaded subjective answer files and reports, per problem type, which
 * problem numbers on a sheet have been answered.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    public partial class AnswerSheetDetailsBLL : BLL_Root
    {
        /// <summary>主观题上传的答案文件所在的文件夹</summary>
        public static string SubjectAnswerFileDirectory { get; private set; }

        public static void SetSubjectAnswerFileDirectory(string dir)
        {
            // The folder is created before it is recorded; Directory.CreateDirectory does nothing
            // when the folder already exists, so calling this again with the same path is
            // harmless.
            Directory.CreateDirectory(dir);
            SubjectAnswerFileDirectory = dir;
        }

        public AnswerSheetDetailsBLL() { }

        public AnswerSheetDetailsBLL(int currentUserId)
        {
            CurrentUserId = currentUserId;
        }

        /// <summary>答卷中每种题型已作答的题号</summary>
        public SubmittedInfo RetrieveSubmittedInfo(int answerSheetId)
        {
            var types = new EntityDAL<ProblemType>().Retrieve(null).ToDictionary(x => x.Id.Value, x => x.Name);
            return new SubmittedInfo
            {
                SubmittedProblemsInProblemType = new EntityDAL<AnswerSheetDetail>().Retrieve(new { AnswerSheetID = answerSheetId }, null, "\"ProblemIndex\"")
                    .GroupBy(x => x.ProblemTypeID.Value).Select(g => new SubmittedInfo.ProblemTypeSubmitted
                    {
                        ProblemTypeName = types[g.Key],
                        TotalProblemCountInProblemType = g.Count(),
                        SubmittedProblemIndexes = g.Where(x => !string.IsNullOrEmpty(x.StudentObjectAnswer) || x.StudentSubjectAnswer != null).Select(x => x.ProblemIndex.Value).ToList()
                    }).ToList()
            };
        }
    }
}
