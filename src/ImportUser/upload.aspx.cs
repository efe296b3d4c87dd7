/*
 * Receives a roster file and passes it to preview.aspx through session state. The page's
 * upload-complete handler stores the name and bytes under keys built from the upload's file id.
 * UploadHandler does the same for a plainly posted file, under one fixed id, and then redirects.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using AjaxControlToolkit;
using System.IO;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.BLL;
using NPOI.HSSF.UserModel;
using BELDARIO.Exam.Enum;

namespace Web.ImportUser
{
    public partial class upload : System.Web.UI.Page
    {
        const string UPLOAD = "/UpLoad";//上传文件夹名称
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void AjaxFileUpload1_UploadComplete(object sender, AjaxFileUploadEventArgs e)
        {
            // The id used in these keys is the same one placed in the fileid query value of
            // PostedUrl, which ties the stored file to the preview link.
            Session["filename_" + e.FileId] = e.FileName;
            Session["fileContents_" + e.FileId] = e.GetContents();

            e.PostedUrl = string.Format("preview.aspx?XJSIGHJK=1564462187514314&fileid={0}", e.FileId);
        }
    }

    public class UploadHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        private readonly string[] allowExtension = new string[] { ".csv", ".xls", ".xlsx" };
        static string fileid = "F90484E1-6920-4B14-9C3D-BD3E8067F8F1";

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";

            HttpFileCollection files = context.Request.Files;
            string msg = string.Empty;

            if (files.Count == 0)
            {
                msg = "未上传任何内容";
                context.Response.Write(msg);
                return;
            }

            HttpPostedFile file = files[0];
            string extension = Path.GetExtension(file.FileName); //获取文件的扩展名
            // Array Contains compares exactly, so ".CSV" or ".Xls" is refused.
            if (!this.allowExtension.Contains(extension))
            {
                msg = "不支持该文件类型（" + extension + "），仅支持以下类型：" + string.Join(",", allowExtension);
                context.Response.Write(msg);
                return;
            }

            float size = file.ContentLength * 1.0f / 1024;

            string fileName = Path.GetFileName(file.FileName);
            Stream inputStream = file.InputStream;
            int BufferSize = 1024;
            int readLength = 0;
            byte[] buffer = new byte[BufferSize];
            MemoryStream ms = new MemoryStream();
            // The whole upload is held in memory and then in session, whatever its size.
            while ((readLength = inputStream.Read(buffer, 0, BufferSize)) > 0)
            {
                ms.Write(buffer, 0, readLength);
            }

            // fileid is one static value, so each upload in a session overwrites the previous
            // upload's entries.
            context.Session["fileContents_" + fileid] = ms.ToArray();
            context.Session["filename_" + fileid] = fileName;

            msg = string.Format("{0}（{1}KB），上传成功！", fileName, Math.Round(size, 2));
            context.Response.ContentType = "text/javascript";
            context.Response.Redirect(string.Format("preview.aspx?fileid=" + fileid));
        }

        /// <summary>
        /// false, so ASP.NET creates a new handler for each request.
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
