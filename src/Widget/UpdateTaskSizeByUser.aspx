<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="UpdateTaskSizeByUser.aspx.cs" Inherits="Web.Widget.UpdateTaskSizeByUser" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>调整任务量</title>
<script>function display() { }</script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Literal ID="Literal1" runat="server" />
        <asp:TextBox ID="TextBox1" runat="server" />
        <asp:Button ID="Button1" runat="server" OnClick="Button1_Click" />
        <asp:HiddenField ID="HiddenFieldMaxValue" runat="server" />
        <asp:Literal ID="LiteralTips" runat="server" />
    </form>
</body>
</html>
