// Stand-in for AjaxControlToolkit's AjaxFileUpload (the toolkit is not served here): a plain file input in the
// page's form. When a file is posted it raises UploadComplete with the file's id, name and bytes, then goes to
// the PostedUrl the handler set.
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    public class AjaxFileUploadEventArgs : EventArgs
    {
        private readonly byte[] contents;

        public AjaxFileUploadEventArgs(string fileId, string fileName, byte[] contents)
        {
            FileId = fileId;
            FileName = fileName;
            this.contents = contents;
        }

        public string FileId { get; private set; }
        public string FileName { get; private set; }
        public string PostedUrl { get; set; }

        public byte[] GetContents()
        {
            return contents;
        }
    }

    public class AjaxFileUpload : WebControl
    {
        public event EventHandler<AjaxFileUploadEventArgs> UploadComplete;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var file = Page.Request.Files[UniqueID];
            if (file == null || file.ContentLength == 0) return;
            var bytes = new byte[file.ContentLength];
            file.InputStream.Read(bytes, 0, bytes.Length);
            var args = new AjaxFileUploadEventArgs(Guid.NewGuid().ToString(), Path.GetFileName(file.FileName), bytes);
            if (UploadComplete != null) UploadComplete(this, args);
            if (!string.IsNullOrEmpty(args.PostedUrl)) Page.Response.Redirect(args.PostedUrl);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.Form.Enctype = "multipart/form-data";
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"file\" name=\"" + UniqueID + "\" /><input type=\"submit\" value=\"上传\" />");
        }
    }
}
