/*
 * Small helpers for strings, lists and file names, used as extension methods across the judging
 * code. GetString and GetStringList turn a list into comma-joined text and back, GetListInt builds
 * a range of indexes, and the rest wrap framework calls on strings, collections and paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BELDARIO.Exam.BLL
{
    public static partial class ExtendMethod
    {
        public static bool IsNullOrEmpty(string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>以“,”连接，GetIntList 的逆</summary>
        public static string GetString<T>(this IEnumerable<T> items)
        {
            // Each item is written with its own ToString, and an empty sequence gives an empty
            // string.
            return string.Join(",", items);
        }

        /// <summary>“a,b,c” 的各项</summary>
        public static List<string> GetStringList(this string s)
        {
            // Empty entries are kept, so an empty string gives a one-item list holding an empty
            // string, and "a,,b" gives three items.
            return s.Split(',').ToList();
        }

        /// <summary>0 到 n</summary>
        public static List<int> GetListInt(this int n)
        {
            // Math.Max keeps the count from going negative. For n = 3 the result is 0, 1, 2, 3,
            // and any n below zero gives an empty list.
            return Enumerable.Range(0, Math.Max(n + 1, 0)).ToList();
        }

        public static List<string> ConvertItemToString(this List<int> list)
        {
            return list.ConvertAll(x => x.ToString());
        }

        public static bool IsNullOrTheCountIsZero<T>(this ICollection<T> list)
        {
            return list == null || list.Count == 0;
        }

        public static string Replace(this string s, byte oldChar, char newChar)
        {
            // The byte is cast to its char code before the normal character replace.
            return s.Replace((char)oldChar, newChar);
        }

        /// <summary>等于 oldValue 的项换成 newValue</summary>
        public static string[] Replace(this string[] items, string oldValue, string newValue)
        {
            return items.Select(x => x == oldValue ? newValue : x).ToArray();
        }

        /// <summary>扩展名（含“.”）</summary>
        public static string GetFileExtensionName(this string fileName)
        {
            return Path.GetExtension(fileName);
        }

        /// <summary>路径中的文件名</summary>
        public static string GetFilename(this string path)
        {
            return Path.GetFileName(path);
        }

        public static string AppendGUIDWithoutSpecialChar(this string s)
        {
            return s + Guid.NewGuid().ToString("N");
        }
    }
}
