/*
 * Holds two paths that other code in the process sets and reads.
 */
namespace BELDARIO.Exam.BLL
{
    public static class GlobleVariable
    {
        public static string TempPath { get; set; }
        public static string RootPath { get; set; }
    }
}
