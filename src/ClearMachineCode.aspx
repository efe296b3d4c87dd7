<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ClearMachineCode.aspx.cs" Inherits="Web.ClearMachineCode" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>清除机器码</title></head>
<body>
<form id="form1" runat="server">
<asp:TextBox ID="TextBox1" runat="server" /><asp:Button ID="Button1" runat="server" Text="清除" OnClick="Button1_Click" />
</form>
</body>
</html>
