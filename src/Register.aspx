<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Register.aspx.cs" Inherits="Web.Register" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>报名信息</title></head>
<body>
    <form id="form1" runat="server">
        姓名 <asp:TextBox ID="Name" runat="server" />
        性别 <asp:DropDownList ID="Sex" runat="server">
            <asp:ListItem Value="0" Text="" />
            <asp:ListItem Value="1" Text="男" />
            <asp:ListItem Value="2" Text="女" />
        </asp:DropDownList>
        <asp:Image ID="Image1" runat="server" />
        <asp:FileUpload ID="FileUpload1" runat="server" />
        <asp:Button ID="ImageUploadBtn" runat="server" Text="上传照片" OnClick="ImageUploadBtn_Click" />
        类别 <asp:DropDownList ID="Position" runat="server" AutoPostBack="true" OnSelectedIndexChanged="position_SelectedIndexChanged">
            <asp:ListItem Value="0" Text="中心" />
            <asp:ListItem Value="1" Text="地区" />
        </asp:DropDownList>
        <asp:DropDownList ID="Currency" runat="server" AutoPostBack="true" OnSelectedIndexChanged="position_SelectedIndexChanged">
            <asp:ListItem Value="0" Text="免费" />
            <asp:ListItem Value="1" Text="收费" />
        </asp:DropDownList>
        考试 <asp:DropDownList ID="ExamSelector" runat="server" />
        身份证号 <asp:TextBox ID="IDCard" runat="server" />
        单位代码 <asp:TextBox ID="CompanyCodeBox" runat="server" />
        <asp:Button ID="CheckCode" runat="server" Text="查找单位" OnClick="CheckCode_Click" />
        <asp:TextBox ID="CompanyName" runat="server" ReadOnly="true" />
        邮箱 <asp:TextBox ID="Email" runat="server" />
        QQ <asp:TextBox ID="QQNO" runat="server" />
        手机 <asp:TextBox ID="CellPhone" runat="server" />
        <asp:Button ID="Save" runat="server" Text="报名" OnClick="Save_Click" />
    </form>
</body>
</html>
