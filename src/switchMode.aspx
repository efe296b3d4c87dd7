<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="switchMode.aspx.cs" Inherits="Web.SwitchMode" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>切换模式</title></head>
<body>
<form id="form1" runat="server">
<asp:Button ID="SwitchToExamMode" runat="server" Text="切换到考试模式" OnClick="SwitchToExamMode_Click" />
</form>
</body>
</html>
