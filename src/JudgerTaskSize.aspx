<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="JudgerTaskSize.aspx.cs" Inherits="Web.JudgerTaskSize" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>阅卷任务量</title></head>
<body>
    <form id="form1" runat="server">
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false">
            <Columns>
                <asp:BoundField DataField="UserName" HeaderText="用户名" />
                <asp:BoundField DataField="RealName" HeaderText="姓名" />
                <asp:BoundField DataField="TaskSize" HeaderText="分配份数" />
                <asp:BoundField DataField="DoneSize" HeaderText="已阅份数" />
            </Columns>
        </asp:GridView>
    </form>
</body>
</html>
