<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="upload.aspx.cs" Inherits="Web.ImportUser.upload" %>
<%@ Register Assembly="Bll" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>导入学生</title></head>
<body>
    <form id="form1" runat="server">
        <ajaxToolkit:AjaxFileUpload ID="AjaxFileUpload1" runat="server" OnUploadComplete="AjaxFileUpload1_UploadComplete" />
    </form>
</body>
</html>
