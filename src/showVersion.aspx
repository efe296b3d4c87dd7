<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="showVersion.aspx.cs" Inherits="Web.showVersion" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>版本</title></head>
<body>
    <form id="form1" runat="server">
        <table>
            <tr><td>Bll</td><td><asp:Label ID="BLLVersion" runat="server" /></td></tr>
            <tr><td>SQLServerDAL</td><td><asp:Label ID="DALVersion" runat="server" /></td></tr>
            <tr><td>Framework</td><td><asp:Label ID="FrameworkVersion" runat="server" /></td></tr>
            <tr><td>DataAdapter</td><td><asp:Label ID="AdapterVersion" runat="server" /></td></tr>
            <tr><td>Model</td><td><asp:Label ID="ModelVersion" runat="server" /></td></tr>
            <tr><td>Web</td><td><asp:Label ID="WebVersion" runat="server" /></td></tr>
        </table>
    </form>
</body>
</html>
