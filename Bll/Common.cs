/*
 * Packs a question's htm text and its images into one in-memory zip, and unpacks such a zip back
 * to disk. The same file also holds small helpers: JSON conversion with no length limit, archive
 * extraction, string and list extensions, and document conversion through headless LibreOffice.
 * ToBinary and Unpack are a pair: ToBinary puts the htm at the zip root and the images under the
 * htm name without extension plus ".files/", and Unpack recreates those paths under a directory
 * and returns the htm entry name. OfficeConverter.Convert runs soffice as a child process and
 * judges success by whether the expected output file exists.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using SharpCompress.Archives;
using SharpCompress.Common;

namespace BELDARIO.Exam.Common
{
    /// <summary>试题内容的打包：htm 与其图片（htm 名去扩展名 + “.files/”）压成一个 zip</summary>
    public class TransferToFiles
    {
        /// <summary>
        /// For htmFileName "q1.htm" and an image a.png the entries are "q1.htm" and
        /// "q1.files/a.png". That is the folder layout an htm page uses for its pictures.
        /// </summary>
        public byte[] ToBinary(string html, string htmFileName, FileInfo[] images)
        {
            using (var ms = new MemoryStream())
            {
                // The archive must be disposed before ms.ToArray is read, because ZipArchive
                // writes its central directory on dispose; reading inside this using block would
                // give an incomplete zip.
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
                {
                    // The htm text is written in the system default code page, not UTF-8, so
                    // readers must decode with the same encoding. Create mode allows only one
                    // entry stream open at a time, so the writer is closed before the images are
                    // added.
                    using (var w = new StreamWriter(zip.CreateEntry(htmFileName).Open(), Encoding.Default)) w.Write(html);
                    foreach (var img in images)
                        zip.CreateEntryFromFile(img.FullName, Path.GetFileNameWithoutExtension(htmFileName) + ".files/" + img.Name);
                }
                return ms.ToArray();
            }
        }

        public byte[] GetFileBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        /// <summary>把包解到 dir，返回其中 htm 的文件名</summary>
        public static string Unpack(byte[] package, string dir)
        {
            // Every entry, including those under the ".files/" folder, is written under dir with
            // its relative path, and existing files are overwritten.
            using (var zip = new ZipArchive(new MemoryStream(package)))
            {
                foreach (var e in zip.Entries)
                {
                    var path = Path.Combine(dir, e.FullName);
                    // Entry names can contain a folder such as "q1.files/", so the parent
                    // directory is created first; CreateDirectory does nothing when the directory
                    // already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    e.ExtractToFile(path, true);
                }
                // Returns the first entry whose name ends in ".htm"; an entry ending in ".html"
                // does not match. First throws InvalidOperationException when no entry matches.
                return zip.Entries.First(e => e.FullName.EndsWith(".htm")).FullName;
            }
        }
    }
}

namespace BELDARIO.Exam.BLL
{
    public static class JsonProvider
    {
        public static string ToJsonString(object o)
        {
            // MaxJsonLength is raised to int.MaxValue because JavaScriptSerializer otherwise
            // rejects long JSON. Both methods build a new serializer on each call.
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(o);
        }

        public static T GetObjectFromJson<T>(string json)
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<T>(json);
        }
    }

    public static class Compressor
    {
        /// <summary>解压 .zip/.rar/.7z 到 destDir</summary>
        public static void ExtractFile(string archivePath, string destDir)
        {
            Directory.CreateDirectory(destDir);
            // ArchiveFactory detects the archive type, so zip, rar and 7z go through the same
            // call. ExtractFullPath keeps the folders stored in the archive, and Overwrite
            // replaces existing files.
            using (var archive = ArchiveFactory.Open(archivePath))
                archive.WriteToDirectory(destDir, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
        }
    }

    public static partial class ExtendMethod
    {
        public static string RemoveLastComma(this string s)
        {
            // Removes only one trailing comma: "1,2,," becomes "1,2,".
            return s.EndsWith(",") ? s.Substring(0, s.Length - 1) : s;
        }

        /// <summary>“1,2,3” 转为 Id 列表，空项略过</summary>
        public static List<int> GetIntList(this string s)
        {
            // Empty items are dropped before parsing, so "1,,2," gives [1, 2] and "" gives an
            // empty list. An item of only spaces is not dropped, and it throws FormatException
            // once trimmed, as does any non-integer item.
            return s.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x.Trim())).ToList();
        }

        /// <summary>超过 length 个字时截断并加“...”</summary>
        public static string SubStringThenAppendEllipsis(this string s, int length)
        {
            // With length 3, "abcdef" becomes "abc...". A string of exactly length characters is
            // returned unchanged.
            return s.Length > length ? s.Substring(0, length) + "..." : s;
        }

        /// <summary>下标 from 到 toInclusive 的元素</summary>
        public static List<int> GetSubList(this List<int> list, int from, int toInclusive)
        {
            // Both ends are inclusive: from 2 to 4 takes the items at indexes 2, 3 and 4. GetRange
            // throws ArgumentOutOfRangeException when the range runs past the list.
            return list.GetRange(from, toInclusive - from + 1);
        }
    }

    /// <summary>用 LibreOffice（无界面）转换文档格式</summary>
    public static class OfficeConverter
    {
        /// <summary>把 file 转为 format（如 html、docx、doc），输出到 outDir，返回输出文件的路径</summary>
        public static string Convert(string file, string format, string outDir)
        {
            // Each process gets its own LibreOffice profile folder under the temp directory, named
            // by process id, so soffice runs started by different processes do not share one
            // profile.
            var profile = Path.Combine(Path.GetTempPath(), "lo_profile_" + Process.GetCurrentProcess().Id);
            var psi = new ProcessStartInfo("soffice", "--headless --norestore \"-env:UserInstallation=file://" + profile + "\" --convert-to \"" + format + "\""
                + " --outdir \"" + outDir + "\" \"" + file + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                // Error and output text are collected before waiting for exit, and they are used
                // only in the failure message.
                var err = p.StandardError.ReadToEnd() + p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // A format can carry a filter after a colon; only the part before the colon is the
                // extension. For example, file "a.docx" with format "html:SomeFilter" is expected
                // at outDir/a.html.
                var output = Path.Combine(outDir, Path.GetFileNameWithoutExtension(file) + "." + format.Split(':')[0]);
                // The exit code is not checked; the conversion counts as failed only when the
                // expected file is absent.
                if (!File.Exists(output)) throw new System.ApplicationException("文档转换失败：" + err);
                return output;
            }
        }
    }
}
