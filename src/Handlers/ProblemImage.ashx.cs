/*
 * Serves files from the configured TempPath folder by mapping the request path beneath it. It
 * answers 404 when the resolved path would lie outside that folder.
 */
using System;
using System.Web;
using System.Configuration;
using System.IO;

namespace Web.Handlers
{
    /// <summary>
    /// 获取服务器上传的图片
    /// </summary>
    public class ProblemImage : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                string baseDir = context.Server.MapPath(ConfigurationManager.AppSettings["TempPath"]);
                // The relative part is the request path minus the absolute TempPath and the slash
                // after it; with TempPath ~/temp, /temp/img/a.png gives img/a.png.
                string filePath = Path.Combine(baseDir, context.Request.Path.Substring(VirtualPathUtility.ToAbsolute(ConfigurationManager.AppSettings["TempPath"]).Length + 1));
                if (!IsInsideBase(baseDir, filePath))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                context.Response.WriteFile(filePath);
            }
            catch
            {
                throw;
            }
        }

        private static bool IsInsideBase(string baseDir, string filePath)
        {
            // GetFullPath resolves .. segments. The added trailing separator stops a sibling such
            // as temp2 from matching the base temp, and an empty base falls back to the current
            // directory.
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? Directory.GetCurrentDirectory() : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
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
