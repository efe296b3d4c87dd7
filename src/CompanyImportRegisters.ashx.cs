/*
 * Takes an uploaded archive for an exam and unpacks it into a per-user folder under ~/temp. It
 * checks that the folder holds the 考生.xlsx workbook and the 照片 picture folder, then passes both
 * paths, the exam and the caller's ID to RegisterBLL.CompanyImportRegisters. Every step, including
 * parsing examId and saving the upload, sits inside the try, so any failure still comes back as a
 * BasicResult JSON with ok false and msg set.
 */
using DataAdapter;
using BELDARIO.Exam.BLL;
using System;
using System.IO;
using System.Web;
using System.Web.SessionState;

namespace Web
{
    /// <summary>
    /// CompanyImportRegisters 的摘要说明
    /// </summary>
    public class CompanyImportRegisters : IHttpHandler, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            var result = new BasicResult();
            try
            {
                int examId = int.Parse(context.Request.Form["examId"]);
                var postedFile = context.Request.Files["file"];

                // The raw upload is first saved as a .tmp file whose name is the current time to
                // the second, in yyMMddHHmmss form.
                string filePath = HttpContext.Current.Server.MapPath("~/temp") + @"\"
                    + DateTime.Now.ToString("yyMMddHHmmss")
                    + ".tmp";
                postedFile.SaveAs(filePath);

                // The extraction folder is keyed by UserState.ID and wiped before use, so files
                // left by this user's earlier import cannot be picked up.
                string destDir = HttpContext.Current.Server.MapPath("~/temp") + @"\importRegister\" + UserState.ID;
                if (Directory.Exists(destDir))
                {
                    Directory.Delete(destDir, true);
                }
                Directory.CreateDirectory(destDir);
                Compressor.ExtractFile(filePath, destDir);
                var excelPath = destDir + @"\考生.xlsx";
                var picDir = destDir + @"\照片";
                // Both checks run after extraction and before the import, so an archive missing
                // either entry is rejected without calling the business layer.
                if (!File.Exists(excelPath))
                {
                    throw new ApplicationException("未找到 考生.xlsx 文件");
                }
                if (!Directory.Exists(picDir))
                {
                    throw new ApplicationException("未找到 照片 目录");
                }

                Service<RegisterBLL>.Load().CompanyImportRegisters(examId, UserState.ID, excelPath, picDir);
                result.ok = true;
                result.msg = "导入成功";
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }
            context.Response.Write(JsonProvider.ToJsonString(result));
        }

        /// <summary>
        /// Returning false makes ASP.NET create a fresh handler instance for every request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
