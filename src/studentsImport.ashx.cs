/*
 * Receives an uploaded student list for an exam, imports it through
 * StudentUserBLL.ImportCenterStudentNew and replies with a JSON BasicResult. A zip or rar upload
 * is saved under ~/temp and extracted to a per-exam timestamped folder. Any jpg photos in its
 * photo subfolder go to ~/examStudentsPics/{examId}, then its first top-level xlsx is imported.
 * Any other upload is imported directly as xlsx. IRequiresSessionState makes the session available
 * so UserState can identify the importer.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Enum;
using DataAdapter;
using BELDARIO.Exam.BLL;
using Newtonsoft.Json;
using System.IO;

namespace Web
{
    /// <summary>
    /// studentsImport 的摘要说明
    /// </summary>
    public class studentsImport : IHttpHandler, IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {
            if (!UserState.IsValid)
            {
                context.Response.Write(JsonConvert.SerializeObject(BasicResult.LoginTimeout));
                return;
            }
            int examId = int.Parse(context.Request.Form["examId"]);
            
            var file = context.Request.Files["file"];
            // ext keeps the dot and the original case, so only lowercase .zip or .rar take the
            // archive path. fileType is the lowercased text after the last dot.
            string ext = file.FileName.Substring(file.FileName.LastIndexOf('.'));
            BasicResult<string> r = new BasicResult<string>();
            try
            {
                var fileType = file.FileName.ToLower().Split('.').Last();
                if (ext == ".zip" || ext == ".rar")
                {
                    // The timestamp, precise to the second, keeps repeated uploads for the same
                    // exam in separate folders.
                    var dir = HttpContext.Current.Server.MapPath("~/temp") + "\\" + examId + "\\" + DateTime.Now.ToString("yyMMddHHmmss");
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    var serverFilePath = HttpContext.Current.Server.MapPath("~/temp") + "\\" + DateTime.Now.ToString("yyMMddHHmmss.") + fileType;
                    file.SaveAs(serverFilePath);
                    Compressor.ExtractFile(serverFilePath, dir);
                    // Only the first xlsx at the top level is used; nested folders are not
                    // searched.
                    var excelFile = Directory.GetFiles(dir, "*.xlsx", SearchOption.TopDirectoryOnly).FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(excelFile))
                    {
                        //保存考生照片
                        if (Directory.Exists(dir + "\\考生照片"))
                        {
                            string photoSendPath = HttpContext.Current.Server.MapPath("~/examStudentsPics") + "\\" + examId;
                            if (!Directory.Exists(photoSendPath))
                            {
                                Directory.CreateDirectory(photoSendPath);
                            }
                            DirectoryInfo dicInfo = new DirectoryInfo(dir + "\\考生照片");
                            var photos = dicInfo.GetFiles("*.jpg");
                            foreach (var item in photos)
                            {
                                try
                                {
                                    // Copy does not overwrite, so a photo that already exists
                                    // keeps its file. That error and any other copy failure are
                                    // swallowed one file at a time.
                                    File.Copy(item.FullName, photoSendPath + "\\" + item.Name);
                                }
                                catch { }
                            }
                        }

                        //考生信息
                        FileStream fs = new FileStream(excelFile, FileMode.Open);
                        new StudentUserBLL().ImportCenterStudentNew(fs, UserState.ID, Enum_SpreadSheetExtension.Xlsx, Encoding.Default, examId, "");
                        
                    }
                    else
                    {
                        throw new ApplicationException("压缩包中未找到 xlsx 文件");
                    }
                }
                else
                {
                    // A non-archive upload is read as xlsx whatever its extension.
                    new StudentUserBLL().ImportCenterStudentNew(file.InputStream, UserState.ID, Enum_SpreadSheetExtension.Xlsx, Encoding.Default, examId, "");
                }

                // ok is set only when the import returns without throwing; otherwise msg carries
                // the exception message.
                r.ok = true;
            }
            catch (Exception e)
            {
                r.msg = e.Message;
            }


            string json = JsonConvert.SerializeObject(r);

            context.Response.Write(json);
        }

        public bool IsReusable
        {
            get
            {
                // false tells ASP.NET not to reuse this handler instance across requests.
                return false;
            }
        }
    }
}
