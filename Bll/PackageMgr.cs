/*
 * Keeps the package and backup directories that a PackageMgr instance works in. It also provides a
 * recovery step: packages left in 生成中 after a restart are set to 生成失败.
 */
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    /// <summary>考试包与结果包</summary>
    public partial class PackageMgr
    {
        public static string ExamPackageDirectory { get; set; }
        public static string ResultPackageDirectory { get; set; }

        /// <summary>
        /// Root of the per-exam folders, {packageDir}/{examId}/, used for both downloaded and
        /// result packages.
        /// </summary>
        private readonly string packageDir;
        private readonly string backupDir;

        public PackageMgr(string packageDir, string backupDir)
        {
            this.packageDir = packageDir;
            this.backupDir = backupDir;
        }

        /// <summary>程序重启时仍处于“生成中”的包已中断，标为“生成失败”</summary>
        public void RefreshFailedGenerateInfo()
        {
            var dal = new EntityDAL<Package>();
            foreach (var p in dal.Retrieve(new { GenerateState = Enum_DataPackageState.生成中 }))
                dal.Update(new Package { Id = p.Id, GenerateState = Enum_DataPackageState.生成失败 });
        }
    }
}
