<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ExamResult.aspx.cs" Inherits="Web.ExamResult" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>成绩</title></head>
<body>
    <form id="form1" runat="server">
        姓名 <asp:Label ID="RealName" runat="server" />
        身份证号 <asp:Label ID="IDCardNumber" runat="server" />
        客观题 <asp:Label ID="ObjecScore" runat="server" />
        理论 <asp:Label ID="TheoryScore" runat="server" />
    </form>
</body>
</html>
