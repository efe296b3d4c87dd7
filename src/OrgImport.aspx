<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="OrgImport.aspx.cs" Inherits="Web.OrgImport" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>导入组织机构</title></head>
<body>
    <form id="form1" runat="server">
        <asp:FileUpload ID="FileUpload1" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="导入" OnClick="Button1_Click" />
        <div id="Errors" runat="server"></div>
    </form>
</body>
</html>
