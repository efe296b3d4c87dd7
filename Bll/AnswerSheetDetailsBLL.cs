using System.IO;

namespace BELDARIO.Exam.BLL
{
    public class AnswerSheetDetailsBLL : BLL_Root
    {
        /// <summary>主观题上传的答案文件所在的文件夹</summary>
        public static string SubjectAnswerFileDirectory { get; private set; }

        public static void SetSubjectAnswerFileDirectory(string dir)
        {
            Directory.CreateDirectory(dir);
            SubjectAnswerFileDirectory = dir;
        }
    }
}
