<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AbsentNames.aspx.cs" Inherits="Web.AbsentNames" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>缺考名单</title>
<script>function ShowPager(maxPage, page, rows) { document.getElementById('PageBox').value = page + '/' + rows; }</script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false">
                    <Columns>
                        <asp:BoundField DataField="PersonNumber" HeaderText="学号" />
                        <asp:BoundField DataField="RealName" HeaderText="姓名" />
                        <asp:BoundField DataField="ClassName" HeaderText="班级" />
                    </Columns>
                </asp:GridView>
                <asp:TextBox ID="PageBox" runat="server" ClientIDMode="Static" />
                <asp:Button ID="RefreshButton" runat="server" ClientIDMode="Static" Text="刷新" OnClick="Button1_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
