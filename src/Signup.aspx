<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Signup.aspx.cs" Inherits="Web.Signup" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>报名</title></head>
<body>
    <form id="form1" runat="server">
        身份证号 <asp:TextBox ID="TestCardNumber" runat="server" />
        姓名 <asp:TextBox ID="RealName" runat="server" />
        考试 <asp:DropDownList ID="ExamSelector" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="修改报名信息" OnClick="Button1_Click" />
        <asp:Button ID="Button2" runat="server" Text="新报名" OnClick="Button2_Click" />
        <asp:Button ID="Button3" runat="server" Text="下载准考证" OnClick="Button3_Click" />
    </form>
</body>
</html>
