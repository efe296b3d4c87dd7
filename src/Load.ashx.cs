/*
 * Builds a JavaScript response from a comma-separated list of script names in the query string,
 * with the common script always put first. Under IIS it reads each named .js file below the
 * scripts folder, strips its comments, collapses its whitespace, and writes the files one after
 * another. On any other server it writes a document.write call instead, which emits one script tag
 * per name pointing at the site-relative path, and then ends the request.
 */
using System;
using System.Web;
using System.Web.UI;

namespace Web
{
    /// <summary>
    /// Summary description for Load
    /// </summary>
    public class Load : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            // The raw query string is URL-decoded after the common script is prefixed. So "?a,b,"
            // becomes "..\common,a,b," and TrimEnd drops the trailing comma, leaving ..\common, a
            // and b. The ..\common name resolves from scripts/lib to scripts/common.js.
            string scriptNames = System.Web.HttpUtility.UrlDecode("..\\common," + context.Request.QueryString).TrimEnd(',');
            context.Response.ContentType = "text/javascript";
            context.Response.CacheControl = "private";

            string sPath = context.Server.MapPath("~/scripts/lib/");

            #region 开发方便，在非IIS环境下直接输出路径
            bool isIIS = (HttpContext.Current.Request.ServerVariables["SERVER_SOFTWARE"] + "").StartsWith("Microsoft-IIS");
            if (!isIIS)
            {
                context.Response.Write("document.write('");
                foreach (var item in scriptNames.Split(','))
                {
                    // Replacing the site's physical root with "/" and backslashes with slashes
                    // turns the physical file path into a URL the browser can load.
                    context.Response.Write("<script type=\"text/javascript\" src=\"" + System.IO.Path.Combine(sPath, item + ".js").Replace(context.Server.MapPath("~/"), "/").Replace("\\", "/") + "\"></script>");
                }
                context.Response.Write("');");
                context.Response.End();
            }
            #endregion

            // Each resolved file must start with this folder path, or it is skipped. The trailing
            // separator stops a sibling folder such as scripts2 from matching the prefix.
            string scriptRoot = System.IO.Path.GetFullPath(context.Server.MapPath("~/scripts/"));
            if (!scriptRoot.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                scriptRoot += System.IO.Path.DirectorySeparatorChar;
            }

            foreach (var item in scriptNames.Split(','))
            {

                try
                {
                    string scriptFile = System.IO.Path.GetFullPath(System.IO.Path.Combine(sPath, item + ".js"));
                    if (!scriptFile.StartsWith(scriptRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    System.IO.StreamReader sr = System.IO.File.OpenText(scriptFile);
                    String script = sr.ReadToEnd();
                    sr.Close();
                    if (isIIS)
                    {
                        // The order matters: block comments are removed first, then line comments,
                        // then all whitespace is collapsed to single spaces. The line-comment rule
                        // passes over quoted strings on one line, so a "//" inside them (a URL) stays.
                        script = new System.Text.RegularExpressions.Regex(@"/\*.*?\*/", System.Text.RegularExpressions.RegexOptions.Singleline).Replace(script, "");
                        script = new System.Text.RegularExpressions.Regex(@"(""(?:\\.|[^""\\\r\n])*""|'(?:\\.|[^'\\\r\n])*')|//.*$", System.Text.RegularExpressions.RegexOptions.Multiline).Replace(script, "$1");
                        script = new System.Text.RegularExpressions.Regex(@"\s+").Replace(script, " ");
                    }

                    context.Response.Write(script);
                    context.Response.Flush();
                }
                catch (Exception)
                {
                }
            }

        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
