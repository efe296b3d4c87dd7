<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ProblemDetail.aspx.cs" Inherits="Web.ProblemDetail" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>试题</title></head>
<body>
    <form id="form1" runat="server">
        <div><asp:Literal ID="Literal2" runat="server" /></div>
        <div><asp:Literal ID="Literal3" runat="server" /></div>
        <div><asp:Literal ID="Literal1" runat="server" /><asp:LinkButton ID="LinkButton1" runat="server" OnClick="Button1_Click">下载</asp:LinkButton></div>
    </form>
</body>
</html>
