using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    public class ProblemBLL : BLL_Root
    {
        /// <summary>各题型的试题数（题型Id - 数量）</summary>
        private static Dictionary<int, int> problemCountInType = new Dictionary<int, int>();

        public void RefreshProblemCountInfo()
        {
            problemCountInType = new EntityDAL<Problem>().Retrieve(null)
                .Where(p => p.ProbTypeID.HasValue)
                .GroupBy(p => p.ProbTypeID.Value)
                .ToDictionary(g => g.Key, g => g.Count());
        }

        /// <summary>删除临时目录里缓存的试题文件</summary>
        public static void ClearCachedProblemFiles()
        {
            var dir = new DirectoryInfo(GlobleVariable.TempPath);
            if (!dir.Exists) return;
            foreach (var f in dir.GetFiles()) f.Delete();
            foreach (var d in dir.GetDirectories()) d.Delete(true);
        }
    }
}
