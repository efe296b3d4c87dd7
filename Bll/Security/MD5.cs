/*
 * Hashes text, as its UTF-8 bytes, or a whole stream with MD5 and returns the 16-byte digest as 32
 * lowercase hex characters. Each call creates and disposes its own hasher, so calls share no
 * state.
 */
using System.Linq;
using System.Text;

namespace BELDARIO.Exam.BLL.Security
{
    public static class MD5
    {
        /// <summary>UTF-8 字节的 MD5，小写十六进制（与 FormsAuthentication 的 MD5 小写形式相同）</summary>
        public static string Encrypt(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>流内容的 MD5，小写十六进制</summary>
        public static string Encrypt(System.IO.Stream input)
        {
            // ComputeHash reads from the stream's current position to its end, so a caller that
            // wants the whole content must rewind the stream first.
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(input).Select(b => b.ToString("x2")));
        }
    }
}
