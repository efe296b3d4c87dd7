/*
 * Imports examinees for the exam in the posted exid, from either a bare spreadsheet or a zip/rar
 * archive. An archive is saved to temp and extracted into a per-exam timestamped folder. Its first
 * top-level .xlsx is imported as Excel 2007, and if it also has a 考生照片 folder, those .jpg photos
 * are first copied into examStudentsPics under the exam ID. For a bare file, the extension picks
 * the spreadsheet type and the upload stream is read directly. Either way the import result is
 * written back as JSON.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using BELDARIO.Exam.BLL;
using Newtonsoft.Json;
using System.IO;

namespace Web.Handlers
{
    /// <summary>
    /// 导入考生
    /// </summary>
    public class Examinee : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            int examID = Int32.Parse(context.Request.Form["exid"]);
            HttpPostedFile file = context.Request.Files["file"];
            BELDARIO.Exam.Enum.Enum_SpreadSheetExtension extType = BELDARIO.Exam.Enum.Enum_SpreadSheetExtension.Excel2003;
            // Takes the text after the last dot, lowercased; a name with no dot yields the whole
            // name, which then falls to the default case.
            string extension = file.FileName.ToLower().Split('.').Last();
            if (extension == "zip" || extension == "rar")
            {
                // The folder is ~/temp\<exid>\<timestamp>, so extractions for different exams stay
                // apart.
                string extractDir = HttpContext.Current.Server.MapPath("~/temp") + "\\" + examID + "\\" + DateTime.Now.ToString("yyMMddHHmmss");
                if (!Directory.Exists(extractDir))
                {
                    Directory.CreateDirectory(extractDir);
                }
                string tempFile = HttpContext.Current.Server.MapPath("~/temp") + "\\" + DateTime.Now.ToString("yyMMddHHmmss.") + extension;
                file.SaveAs(tempFile);
                Compressor.ExtractFile(tempFile, extractDir);
                string extractedFile = Directory.GetFiles(extractDir, "*.xlsx", SearchOption.TopDirectoryOnly).FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(extractedFile))
                {
                    if (Directory.Exists(extractDir + "\\考生照片"))
                    {
                        string picDir = HttpContext.Current.Server.MapPath("~/examStudentsPics") + "\\" + examID;
                        if (!Directory.Exists(picDir))
                        {
                            Directory.CreateDirectory(picDir);
                        }
                        DirectoryInfo photoDir = new DirectoryInfo(extractDir + "\\考生照片");
                        // Only .jpg files lying directly in that folder are copied, and they keep
                        // their names.
                        foreach (FileInfo photo in photoDir.GetFiles("*.jpg"))
                        {
                            try
                            {
                                // File.Copy without overwrite throws when a photo of the same name
                                // is already there; the empty catch skips that photo and keeps
                                // copying the rest.
                                File.Copy(photo.FullName, picDir + "\\" + photo.Name);
                            }
                            catch
                            {
                            }
                        }
                    }
                    Stream f = new FileStream(extractedFile, FileMode.Open);
                    // A file taken from an archive is always treated as Excel 2007, matching the
                    // *.xlsx search above.
                    extType = BELDARIO.Exam.Enum.Enum_SpreadSheetExtension.Excel2007;
                    context.Response.Write(JsonProvider.ToJsonString(new Center().ImportExaminee(examID, f, extType)));
                    return;
                }
            }
            else
            {
                switch (extension)
                {
                    case "xls":
                        extType = BELDARIO.Exam.Enum.Enum_SpreadSheetExtension.Excel2003;
                        break;
                    case "xlsx":
                        extType = BELDARIO.Exam.Enum.Enum_SpreadSheetExtension.Excel2007;
                        break;
                    case "xml":
                        extType = BELDARIO.Exam.Enum.Enum_SpreadSheetExtension.Xml;
                        break;
                    case "csv":
                        extType = BELDARIO.Exam.Enum.Enum_SpreadSheetExtension.CSV;
                        break;
                    default:
                        // An unknown extension gets a failure result with an empty message, and
                        // Response.End stops the request so the import below is not reached.
                        context.Response.Write(JsonProvider.ToJsonString(new DataAdapter.BasicResult() { ok = false, msg = "" })); context.Response.End();
                        break;
                }

            
            context.Response.Write(JsonProvider.ToJsonString(new Center().ImportExaminee(examID, file.InputStream, extType)));
            }
        } 

    }
}
