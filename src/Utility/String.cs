/*
 * Byte-based substring helpers that use the platform default encoding, plus a width-limited
 * ellipsis and a pass-through HTML cleaner. Byte positions are 1-based, and results depend on the
 * machine's default code page.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Web.Utility
{
    public static class String
    {
        public static string Clean(string content,bool removeStyle = true)
        {
            return BELDARIO.Exam.BLL.ProblemContentHtmlHelper.Clean(content, removeStyle);
        }

        public static int LenB(string input)
        {
            return Encoding.Default.GetBytes(input).Length;
        }

        public static string LeftB(string input, int length)
        {
            return MidB(input, 1, length);
        }

        /// <summary>
        /// start is 1-based: with a single-byte encoding, MidB("abcdef", 2) returns "bcdef"; the
        /// selected byte range is decoded back into a string.
        /// </summary>
        public static string MidB(string input, int start)
        {
            Encoding e = Encoding.Default;
            byte[] bytes = e.GetBytes(input);
            return e.GetString(bytes, start - 1, bytes.Length - start + 1);
        }
        public static string MidB(string input, int start, int length)
        {
            Encoding e = Encoding.Default;
            byte[] bytes = e.GetBytes(input);
            return e.GetString(bytes, start - 1, length);
        }

        /// <summary>
        /// Takes the last length bytes: with a single-byte encoding, "abcdef" and length 2 give
        /// "ef".
        /// </summary>
        public static string RightB(string input, int length)
        {
            Encoding e = Encoding.Default;
            byte[] bytes = e.GetBytes(input);
            return e.GetString(bytes, bytes.Length - length, length);
        }

        /// <summary>
        /// 返回截取后的字符串，以 “...” 补尾
        /// </summary>
        /// <param name="input">源字符串</param>
        /// <param name="length">指定长度</param>
        /// <returns></returns>
        public static string Ellipsis(string input, int length)
        {
            if (input != null)
            {
                // Characters from U+4E00 to U+9FA5 count as width 2 and all others as 1. The
                // character that pushes the width past length is still appended before the loop
                // stops. Example with length 4: "测试ab" counts 2, then 4, then 5 at "a", giving
                // "测试a...". Null input returns an empty string.
                Regex regex = new Regex(@"[\u4e00-\u9fa5]+", RegexOptions.Compiled);
                char[] stringChar = input.ToCharArray();

                StringBuilder sb = new StringBuilder();
                int nLength = 0;
                bool isCut = false;
                for (int i = 0; i < stringChar.Length; i++)
                {
                    if (regex.IsMatch((stringChar[i]).ToString()))
                    {
                        sb.Append(stringChar[i]);

                        nLength += 2;//汉字全角长度为2
                    }
                    else
                    {
                        sb.Append(stringChar[i]);
                        nLength += 1;
                    }

                    if (nLength > length)
                    {
                        isCut = true;
                        break;
                    }
                }
                if (isCut)
                    return (sb.ToString() + "...");
                else
                    return sb.ToString();
            }
            else
                return "";
        }
    }
}
