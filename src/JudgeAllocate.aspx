<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="JudgeAllocate.aspx.cs" Inherits="Web.JudgeAllocateManager" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>阅卷分工</title>
<script>function ShowPager(maxPage, page, rows) { document.getElementById('PageBox').value = page + '/' + rows; }</script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" OnRowDataBound="GridView1_RowDataBound" OnDataBound="GridView1_DataBound">
                    <Columns>
                        <asp:BoundField DataField="UserName" HeaderText="用户名" />
                        <asp:BoundField DataField="RealName" HeaderText="姓名" />
                        <asp:BoundField HeaderText="身份" />
                        <asp:BoundField DataField="TaskSize" HeaderText="分配份数" />
                        <asp:BoundField DataField="DoneSize" HeaderText="已阅份数" />
                        <asp:BoundField DataField="Percent" HeaderText="完成比例" DataFormatString="{0:P0}" />
                    </Columns>
                </asp:GridView>
                <asp:TextBox ID="PageBox" runat="server" ClientIDMode="Static" />
                <asp:Button ID="RefreshButton" runat="server" Text="刷新" OnClick="Button1_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
