<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ExamSlu.aspx.cs" Inherits="Web.ExamSlu" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>组卷方案与试卷</title></head>
<body>
    <form id="form1" runat="server">
        <asp:TextBox ID="SearchKeywords" runat="server" />
    </form>
</body>
</html>
