<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="JudgeSheet.aspx.cs" Inherits="Web.JudgeSheet" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>我的答卷</title>
<script>function ShowPager(maxPage, page, rows) { document.getElementById('PageBox').value = page + '/' + rows; }</script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Label ID="lbl_ExamName" runat="server" /> <asp:Label ID="lbl_TotalCount" runat="server" /> <asp:Label ID="lbl_RemainCount" runat="server" />
        <asp:DropDownList ID="SortOrderSelect" runat="server" Visible="false" />
        <asp:DropDownList ID="PaperJudgeState" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PaperJudgeState_SelectedIndexChanged">
            <asp:ListItem Value="">全部</asp:ListItem>
            <asp:ListItem Value="NotJudged">未批阅</asp:ListItem>
            <asp:ListItem Value="Judging">批阅中</asp:ListItem>
            <asp:ListItem Value="Judged">已批阅</asp:ListItem>
        </asp:DropDownList>
        <asp:TextBox ID="SearchKeywords" runat="server" />
        <asp:ImageButton ID="Search" runat="server" AlternateText="查询" OnClick="Search_Click" />
        <asp:LinkButton ID="ReGetSheet_LnkBtn" runat="server" Text="再取一份" OnClick="ReGetSheet_LnkBtn_Click" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:GridView ID="SheetList" runat="server" AutoGenerateColumns="false" ShowHeaderWhenEmpty="true" OnRowCommand="SheetList_RowCommand" OnRowDataBound="SheetList_RowDataBound" OnDataBound="SheetList_DataBound">
                    <Columns>
                        <asp:BoundField DataField="Id" HeaderText="序号" />
                        <asp:BoundField DataField="PersonNumber" HeaderText="考号" />
                        <asp:BoundField DataField="PaperJudgeState" HeaderText="状态" />
                        <asp:TemplateField HeaderText="操作">
                            <ItemTemplate><asp:LinkButton ID="StartBtn" runat="server" Text="批阅" CommandName="start" CommandArgument='<%# Eval("Id") %>' /></ItemTemplate>
                        </asp:TemplateField>
                    </Columns>
                </asp:GridView>
                <asp:TextBox ID="PageBox" runat="server" ClientIDMode="Static" />
                <asp:Button ID="RefreshButton" runat="server" Text="刷新" OnClick="RefreshButton_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
        <asp:Label ID="Label1" runat="server" />
    </form>
</body>
</html>
