/*
 * Adds an IsNullOrEmpty extension call on strings, which returns true for null too.
 */
namespace BELDARIO.Exam.Model.Entity
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }
    }
}
