<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="userLogin.aspx.cs" Inherits="Web.userLogin" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>成绩查询</title></head>
<body>
    <form id="form1" runat="server">
        <asp:DropDownList ID="ExamSelector" runat="server" />
        姓名 <asp:TextBox ID="RealName" runat="server" />
        身份证号 <asp:TextBox ID="TestCardNumber" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="查询" OnClick="Button1_Click" />
    </form>
</body>
</html>
