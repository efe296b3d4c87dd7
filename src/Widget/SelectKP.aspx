<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SelectKP.aspx.cs" Inherits="Web.Widget.SelectKP" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>选择知识点</title></head>
<body>
    <form id="form1" runat="server">
        <asp:CheckBoxList ID="kpList" runat="server" />
    </form>
</body>
</html>
