/*
 * Receives question-editing requests and branches on the "type" query value. "form" builds a
 * question from posted fields and saves it. "file" stores uploads under the configured temp
 * folder, optionally unpacking archives. "download" streams a file from that folder.
 * "GetMaxSimilarity" returns similar stored questions. The temp folder ties the branches together:
 * uploads land there, and saving, downloading and image copying only accept paths that normalize
 * to a location inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using System.IO;
using BELDARIO.Exam.Model.Entity;
using System.Web.SessionState;
using BELDARIO.Exam.BLL;
using System.Text.RegularExpressions;
using DataAdapter;
using BELDARIO.Exam.Common;
using Web.Utility;
using DateTime = System.DateTime;
using System.Net;
using System.Configuration;
using BELDARIO.Exam.Model.InterfaceModel;
namespace Web
{
    /// <summary>
    /// Because IsReusable returns false, ASP.NET builds a fresh instance per request, so the
    /// instance fields below hold per-request state only.
    /// </summary>
    public class probSave : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Physical temp folder resolved at the start of every request; GetProbContent, IsInTempDir
        /// and GetTempFilePath all rely on it being set first.
        /// </summary>
        string tempDir;
        string webSiteDir;
        //服务器执行的文件类型（及其配置文件）
        static readonly string[] ServerExtensions = { ".aspx", ".asmx", ".ashx", ".soap", ".rem", ".svc", ".config" };
        /// <summary>
        /// Every branch writes its own response; a "type" value matching no branch produces an
        /// empty response.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {

            // Must run before any branch, because the path checks and image copies read tempDir.
            tempDir = context.Server.MapPath(ConfigurationManager.AppSettings["TempPath"]);
            webSiteDir = context.Server.MapPath("~/");
            BasicResult<List<string>> result = new BasicResult<List<string>>();
            if (context.Request.QueryString["type"] == "form")
            {
                try
                {
                    Problem problem = GetProblem(context);
                    result.msg = Save(problem);
                    result.ok = true;
                }
                catch (Exception ex)
                {
                    result.ok = false;
                    result.msg = ex.Message;
                }
                finally
                {
                    // Runs in finally, so the client always gets a JSON result with ok and msg,
                    // even when GetProblem or Save throws.
                    context.Response.Write(JsonProvider.ToJsonString(result));
                }
            }
            else if (context.Request.QueryString["type"] == "file")
            {
                HttpFileCollection hfc = context.Request.Files;

                string tempPath = tempDir;
                string key = "";

                try
                {
                    // Uploads are refused without a valid login; the thrown message becomes
                    // result.msg through the catch below.
                    if (!UserState.IsValid)
                        throw new Exception("登录已失效");
                    for (int i = 0; i < hfc.Count; i++)
                    {
                        HttpPostedFile file1 = hfc[i];
                        if (hfc[i] != null && file1.ContentLength > 0)
                        {
                            // The extension includes the dot, e.g. "Report.DOCX" gives ".DOCX",
                            // which is lower-cased only for the blocklist check.
                            string ext = file1.FileName.Substring(file1.FileName.LastIndexOf('.'));
                            //临时目录在网站下，不存服务器会执行的文件
                            if (ServerExtensions.Contains(ext.ToLower()))
                                throw new Exception("不能上传" + ext + "文件");
                            // A GUID name with format "N" (32 hex digits, no dashes) keeps uploads
                            // from colliding and ignores the client's file name.
                            string newName = Guid.NewGuid().ToString("N");
                            key = newName + ext;
                            file1.SaveAs(tempPath + "/" + key);
                            // A missing or non-boolean "extract" value makes Convert.ToBoolean
                            // throw, which is reported through result.msg.
                            if (context.Request.QueryString["extract"] != null && Convert.ToBoolean(context.Request.QueryString["extract"]))
                            {
                                ext = ext.ToLower();
                                if (ext == ".rar" || ext == ".zip" || ext == ".7z")
                                {
                                    int tmp_deep;
                                    // The archive is unpacked into a sibling folder named after
                                    // the archive's GUID, so each upload gets its own tree.
                                    Compressor.ExtractFile(tempPath + "\\" + key, tempPath + "\\" + newName);
                                    DirectoryInfo dir = new DirectoryInfo(tempPath + "\\" + newName);
                                    // Every extracted file is checked against the blocklist; one
                                    // match deletes the whole extracted tree before failing the
                                    // request.
                                    if (dir.GetFiles("*", SearchOption.AllDirectories).Any(f => ServerExtensions.Contains(f.Extension.ToLower())))
                                    {
                                        dir.Delete(true);
                                        throw new Exception("压缩包中有服务器会执行的文件");
                                    }
                                    // Each path is cut to start at the GUID folder, e.g.
                                    // "<temp>\abc\sub\q.docx" with newName "abc" becomes
                                    // "abc\sub\q.docx".
                                    result.data = dir.GetFiles("*.doc*", SearchOption.AllDirectories).ToList().ConvertAll(fileInfo => { return fileInfo.DirectoryName.Replace(Path.DirectorySeparatorChar, '\\').Substring(fileInfo.DirectoryName.LastIndexOf(Path.DirectorySeparatorChar + newName) + 1) + "\\" + fileInfo.Name; });


                                    int minDeep = int.MaxValue;
                                    bool legal = false;
                                    string legalFileName = "";

                                    // Picks the single shallowest .doc* file by counting
                                    // backslashes. For "abc\a.doc" (1) and "abc\s\b.doc" (2),
                                    // minDeep ends at 1 with legal true. Two files both at depth 1
                                    // clear legal, because the shallowest level is ambiguous.
                                    result.data.ForEach(filename =>
                                    {
                                        tmp_deep = filename.Count(item => item == '\\');
                                        if (tmp_deep < minDeep)
                                        {
                                            minDeep = tmp_deep;
                                            legal = true;
                                            legalFileName = filename;
                                        }
                                        else if (tmp_deep == minDeep)
                                        {
                                            legal = false;
                                        }
                                    });
                                    // When no unique shallowest file exists, result.data keeps the
                                    // whole list (possibly empty) for the client to choose from.
                                    if (legal)
                                    {
                                        result.data = new List<string>() { legalFileName };
                                    }
                                }
                                else if (context.Request.QueryString["keepName"] != null && Convert.ToBoolean(context.Request.QueryString["keepName"]))
                                {
                                    // Reached only for non-archive uploads with extract=true. The
                                    // file is moved into a new GUID folder under its original
                                    // name, and key becomes "guid/name".
                                    FileInfo tmpFile = new FileInfo(tempPath + "/" + key);
                                    // Any client-side directory part is dropped, so only the bare
                                    // file name survives, e.g. "C:\docs\a.pdf" gives "a.pdf".
                                    string oldName = file1.FileName.Replace('\\', '/');
                                    oldName = oldName.Substring(oldName.LastIndexOf('/') + 1);
                                    string newPath = Guid.NewGuid().ToString("N");
                                    key = newPath + "/" + oldName;
                                    Directory.CreateDirectory(tempPath + "/" + newPath);
                                    tmpFile.MoveTo(tempPath + "/" + key);
                                    result.data = new List<string>() { key };
                                }
                            }
                        }
                    }
                    result.ok = true;
                    // msg carries the key of the last file processed; for archives that is the
                    // archive's own GUID name, not an extracted file.
                    result.msg = key;
                }
                catch (Exception ex)
                {
                    result.ok = false;
                    result.msg = ex.Message;
                }
                // Image uploads from the editor expect a script that calls the parent window's
                // callback, not JSON.
                if (context.Request.QueryString["isImage"] != null && context.Request.QueryString["isImage"] == "true")
                {
                    string message;
                    if (result.ok)
                    {
                        message = "解析图片成功";
                    }
                    else
                    {
                        message = "解析图片失败!失败原因:" + result.msg;
                    }
                    string callBack = context.Request.QueryString["CKEditorFuncNum"];
                    string filePath = "/temp/" + result.msg;
                    // Every value placed into the script is JavaScript-string-encoded, and the
                    // callback number is quoted as well.
                    context.Response.Write("<script type=\"text/javascript\"> window.parent.CKEDITOR.tools.callFunction(" + HttpUtility.JavaScriptStringEncode(callBack, true) + ",'" + HttpUtility.JavaScriptStringEncode(filePath) + "','" + HttpUtility.JavaScriptStringEncode(message) + "')</script>");
                }
                else
                {
                    context.Response.Write(JsonProvider.ToJsonString(result));
                }
            }
            else if (context.Request.QueryString["type"] == "download")
            {

                string path = context.Request.QueryString["file"];
                // GetFullPath collapses ".." segments before the containment check, so the
                // comparison sees the real target.
                string phyPath = Path.GetFullPath(context.Server.MapPath(path));
                // Anything outside the temp folder is answered with 404, which does not reveal
                // whether the file exists.
                if (!IsInTempDir(phyPath))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                context.Response.ContentType = "application/octet-stream";
                // The suggested download name is the requested path, URL-encoded as UTF-8.
                context.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(path, Encoding.UTF8));
                context.Response.WriteFile(phyPath);
            }
            else if (context.Request.QueryString["type"] == "GetMaxSimilarity")
            {
                List<SimilarProblem> similarProblem = null;
                int probTypeId = int.Parse(context.Request["probTypeId"]);
                // Questions of the JudgeQuestion type are never compared; they get an empty list.
                if (probTypeId != (int)BELDARIO.Exam.Enum.Enum_Problem_Type.JudgeQuestion)
                    similarProblem = GetMaxSimilarity(int.Parse(context.Request["probId"]), probTypeId, context.Request["content"]);
                if (similarProblem == null)
                {
                    // Null is replaced with an empty list, so the client always receives a JSON
                    // array.
                    similarProblem = new List<SimilarProblem>();
                }
                context.Response.Write(JsonProvider.ToJsonString(similarProblem));
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Running counter appended to image file names. It keeps increasing across the content,
        /// detail and judge-standard calls of one request, so names stay distinct even when their
        /// timestamps match.
        /// </summary>
        int imgIndex;
        /// <summary>
        /// 从请求获取题目
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private Problem GetProblem(HttpContext context)
        {
            TransferToFiles files = new TransferToFiles();
            Problem problem = new Problem();
            // Id stays unset unless "id" is supplied; an unset id or -1 is treated as a new
            // question.
            if (!context.Request["id"].IsNullOrEmpty())
            {
                problem.Id = Convert.ToInt32(context.Request["id"]);
            }
            //先查权限，再取内容（内容中 http:// 的图片由服务器下载）
            new UserRoleRangeBindInfosBLL().CheckSpecialPermisionOfUser(UserState.ID, problem.Id == -1 || problem.Id == null ? BELDARIO.Exam.Enum.Enum_Operations.新建题目 : BELDARIO.Exam.Enum.Enum_Operations.编辑题目, true);
            // These three fields are read without presence checks; a missing "diff" converts to 0
            // rather than failing.
            problem.Difficulty = Convert.ToDouble(context.Request["diff"]);
            problem.ProbTypeID = Convert.ToInt32(context.Request["probTypeId"]);
            problem.KPIDs = context.Request["kpids"];
            FileInfo[] fileInfos;
            // The 20-character timestamp is the base name for the packed .htm file and its image
            // names.
            string fileName = DateTime.Now.ToString("yyyyMMddHHmmssffffff");
            // GetProbContent copies or downloads images into the temp folder and returns rewritten
            // HTML plus the matching FileInfo array that ToBinary receives.
            var content = GetProbContent(context.Request["probContent"], fileName, out fileInfos);
            problem.ProContent = files.ToBinary(content, fileName + ".htm", fileInfos);
            problem.ProContentText = HTMLHelper.GetPrueText(content);
            if (!context.Request["extendProperties"].IsNullOrEmpty())
            {
                problem.ExtendProperties = new List<ProblemExtendProperties>();
                // Expected format is "typeId:value,typeId:value"; an item without a colon makes
                // the indexing throw, which fails the save.
                foreach (var item in context.Request["extendProperties"].Split(','))
                {
                    problem.ExtendProperties.Add(new ProblemExtendProperties()
                    {
                        ExtendPropertyTypeId = int.Parse(item.Split(':')[0]),
                        Value = item.Split(':')[1]
                    });
                }
            }
            if (!context.Request["objectAnswer"].IsNullOrEmpty())
            {
                problem.Answer = context.Request["objectAnswer"];
            }
            if (!context.Request["answerFiledCount"].IsNullOrEmpty())
            {
                problem.FiledCount = Convert.ToInt32(context.Request["answerFiledCount"]);
            }
            // When the flag is false, the allowed upload extension must also be supplied; when
            // true, that field is left untouched.
            if (!context.Request["isSameTypeWithDonload"].IsNullOrEmpty())
            {
                if (Convert.ToBoolean(context.Request["isSameTypeWithDonload"]))
                {
                    problem.IsUploadFileSameWithDownloadFile = true;
                }
                else
                {
                    problem.IsUploadFileSameWithDownloadFile = false;
                    problem.UploadFileExtensionName = context.Request["uploadFileExt"];
                }
            }
            if (!context.Request["judgeCount"].IsNullOrEmpty())
            {
                problem.JudgeStandardCount = Convert.ToInt32(context.Request["judgeCount"]);
            }
            if (!context.Request["attachFileName"].IsNullOrEmpty())
            {
                problem.AttachFileName = context.Request["attachFileName"];
                // The attachment path goes through GetTempFilePath, so only files inside the temp
                // folder can be read into AttachData.
                problem.AttachData = files.GetFileBytes(GetTempFilePath(context.Request["attachFilePath"]));
            }
            if (!context.Request["probDetail"].IsNullOrEmpty())
            {
                // A fresh timestamp is taken so the detail's package name differs from the
                // content's; imgIndex still separates image names if the timestamps match.
                fileName = DateTime.Now.ToString("yyyyMMddHHmmssffffff");
                content = GetProbContent(context.Request["probDetail"], fileName, out fileInfos);
                problem.ProDetail = files.ToBinary(content, fileName + ".htm", fileInfos);
                problem.ProDetailText = HTMLHelper.GetPrueText(content);

            }
            if (!context.Request["judgeStandard"].IsNullOrEmpty())
            {
                fileName = DateTime.Now.ToString("yyyyMMddHHmmssffffff");
                content = GetProbContent(context.Request["judgeStandard"], fileName, out fileInfos);
                problem.JudgeStandard = files.ToBinary(content, fileName + ".htm", fileInfos);
            }

            return problem;
        }
        /// <summary>
        /// 获取题目内容转化为FileInfo
        /// </summary>
        /// <param name="probContent"></param>
        /// <param name="fileName"></param>
        /// <param name="fileInfos"></param>
        /// <returns></returns>
        private string GetProbContent(string probContent, string fileName, out FileInfo[] fileInfos)
        {
            // i fills fileInfos in order, while imgIndex keeps counting across calls.
            int i = 0;

            // Inline "data:" images are left in the HTML as they are; only referenced images are
            // collected and copied.
            var imageUrls = HTMLHelper.GetHtmlImageUrlList(probContent).ToList().FindAll(imgurl => { return !imgurl.StartsWith("data:"); });
            WebClient webclient = new WebClient();
            fileInfos = new FileInfo[imageUrls.Count];
            string destFileName, destFilePath, ext;
            foreach (var item in imageUrls)
            {
                // The extension is whatever follows the last dot, e.g. "/temp/ab12.png" gives
                // "png".
                var strs = item.Split('.');
                ext = strs[strs.Length - 1];
                destFileName = fileName + "_" + imgIndex + "." + ext;
                destFilePath = tempDir + "/" + destFileName;
                if (item.StartsWith("http://"))
                {
                    webclient.DownloadFile(item, destFilePath);
                }
                else
                {
                    // Removing "/temp/" or "temp/" turns editor URLs such as "/temp/x.png" into
                    // "x.png". GetTempFilePath then rejects anything that resolves outside the
                    // folder.
                    File.Copy(GetTempFilePath(item.Replace("/temp/", "").Replace("temp/", "")), destFilePath, true);
                }

                fileInfos[i] = new FileInfo(destFilePath);

                // With base name F and imgIndex 0, "/temp/x.png" becomes "F.files/F_0.png" in the
                // HTML, matching the copied file F_0.png.
                probContent = probContent.Replace(item, fileName + ".files/" + destFileName);
                i++;
                imgIndex++;
            }
            // Strips every href attribute with a quoted value; the backreference requires the
            // closing quote to match the opening one.
            Regex m = new Regex(" href=([\'\"]).*?\\1");
            probContent = m.Replace(probContent, "")
                .Replace("<IMG", "<img")
                .Replace("</IMG", "</img");
            // The body wrapper is added after the rewrites, so it takes no part in the URL
            // replacement.
            probContent = "<body>" + probContent + "</body>";
            return probContent;
        }
        /// <summary>
        /// 保存题目
        /// </summary>
        /// <returns></returns>
        private string Save(Problem problem)
        {
            // Create returns the version and Update reports it through out; either way the caller
            // receives it as the message text.
            int tableVersion;
            var problemBLL = new ProblemBLL(UserState.ID);
            var userRoleRangeBindInfosBLL = new UserRoleRangeBindInfosBLL();
            // Null and -1 both mean "new". Id is forced to null before Create, and the question is
            // stored in the draft state.
            if (problem.Id == -1 || problem.Id == null)
            {
                problem.Id = null;
                userRoleRangeBindInfosBLL.CheckSpecialPermisionOfUser(UserState.ID, BELDARIO.Exam.Enum.Enum_Operations.新建题目, true);
                tableVersion = problemBLL.Create(problem, BELDARIO.Exam.Enum.Enum_State.草稿);
            }
            else
            {
                userRoleRangeBindInfosBLL.CheckSpecialPermisionOfUser(UserState.ID, BELDARIO.Exam.Enum.Enum_Operations.编辑题目, true);
                problemBLL.Update(problem,out tableVersion);
                
            }

            return tableVersion.ToString();
        }
        private bool IsInTempDir(string fullPath)
        {
            // The trailing separator keeps sibling folders from passing, e.g. with "D:\s\temp" the
            // base is "D:\s\temp\", so "D:\s\temp2\f" fails. The comparison ignores case.
            string baseDir = Path.GetFullPath(tempDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
        private string GetTempFilePath(string relativePath)
        {
            // Joining with "/" and normalizing resolves any ".." in the relative path before the
            // containment check.
            string fullPath = Path.GetFullPath(tempDir + "/" + relativePath);
            if (!IsInTempDir(fullPath))
            {
                throw new FileNotFoundException("文件不存在", relativePath);
            }
            return fullPath;
        }
        /// <summary>
        /// Prepares the text the same way GetProbContent and GetProblem do (href removal, body
        /// wrapper, plain text), without copying images.
        /// </summary>
        private List<SimilarProblem> GetMaxSimilarity(int problemId, int problemTypeId, string probContent)
        {
            Regex m = new Regex(" href=([\'\"]).*?\\1");
            probContent = m.Replace(probContent, "");
            probContent = "<body>" + probContent + "</body>";
            string prueText = HTMLHelper.GetPrueText(probContent);
            Problem problem = new Problem(problemId)
            {
                ProContentText = prueText,
                ProbTypeID = problemTypeId
            };
            // Asks the question service for similar questions with the fixed argument 4; the
            // Problem carries the id, type and plain text.
            return Service<ProblemBLL>.Load().GetMaxSimilarity(problem, 4).ToList();
        }
    }
}
