/*
 * Rewrites and strips problem HTML with regular expressions. It repoints relative image sources to
 * a temp URL, lists image sources, reduces HTML to plain text, and removes scripts, event
 * attributes and optionally styles. Null or empty input comes back unchanged, or as an empty array
 * for the image list.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace BELDARIO.Exam.BLL
{
    /// <summary>试题内容（HTML）的处理</summary>
    public static class ProblemContentHtmlHelper
    {
        /// <summary>
        /// Group 1 is the tag up to src=, group 2 the optional quote and group 3 the address; the
        /// \2 backreference requires the same closing quote.
        /// </summary>
        private static readonly Regex ImgSrc = new Regex("(<img\\b[^>]*?\\bsrc\\s*=\\s*)([\"']?)([^\"'\\s>]+)\\2", RegexOptions.IgnoreCase);

        /// <summary>把相对地址的图片指向临时文件目录 tempUrl</summary>
        public static string FixImageSrc(string html, string tempUrl)
        {
            if (string.IsNullOrEmpty(html)) return html;
            return ImgSrc.Replace(html, m =>
            {
                var src = m.Groups[3].Value;
                // Root-relative addresses, data: addresses and addresses with a scheme prefix are
                // left as they are.
                if (src.StartsWith("/") || src.StartsWith("data:") || Regex.IsMatch(src, "^[a-z]+://", RegexOptions.IgnoreCase)) return m.Value;
                // The address is always re-quoted with double quotes: src=a.files/1.png with
                // tempUrl /temp/ becomes src="/temp/a.files/1.png".
                return m.Groups[1].Value + "\"" + tempUrl.TrimEnd('/') + "/" + src + "\"";
            });
        }

        /// <summary>去掉标签后的纯文本；keepLineBreak 为真时段落与换行保留为换行符</summary>
        public static string GetPrueText(string html, bool keepLineBreak)
        {
            if (string.IsNullOrEmpty(html)) return html;
            // Script and style blocks go with their content before other tags are stripped, and
            // entities are decoded last, so an encoded &lt; is not taken for a tag.
            var text = Regex.Replace(html, "<(script|style)\\b.*?</\\1>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, "<br\\s*/?>|</p>|</div>", keepLineBreak ? "\n" : "", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            return WebUtility.HtmlDecode(text).Trim();
        }

        public static string[] GetHtmlImageUrlList(string html)
        {
            if (string.IsNullOrEmpty(html)) return new string[0];
            return ImgSrc.Matches(html).Cast<Match>().Select(m => m.Groups[3].Value).ToArray();
        }

        /// <summary>去掉脚本和事件属性；removeStyle 为真时一并去掉样式</summary>
        public static string Clean(string html, bool removeStyle)
        {
            if (string.IsNullOrEmpty(html)) return html;
            var result = Regex.Replace(html, "<script\\b.*?</script>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Drops on-prefixed attributes in double-quoted, single-quoted or bare form.
            result = Regex.Replace(result, "\\s+on\\w+\\s*=\\s*(\"[^\"]*\"|'[^']*'|[^\\s>]+)", "", RegexOptions.IgnoreCase);
            if (removeStyle)
            {
                result = Regex.Replace(result, "<style\\b.*?</style>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                result = Regex.Replace(result, "\\s+(style|class)\\s*=\\s*(\"[^\"]*\"|'[^']*'|[^\\s>]+)", "", RegexOptions.IgnoreCase);
            }
            return result;
        }
    }
}
