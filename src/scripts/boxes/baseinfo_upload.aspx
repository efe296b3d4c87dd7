<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="baseinfo_upload.aspx.cs" Inherits="Web.scripts.boxes.baseinfo_upload" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>上传</title></head>
<body>
    <form id="form1" runat="server">
        <div id="form" runat="server">
            <asp:FileUpload ID="file" runat="server" />
        </div>
        <div id="result" runat="server"></div>
    </form>
</body>
</html>
