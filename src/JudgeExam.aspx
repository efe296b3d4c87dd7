<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="JudgeExam.aspx.cs" Inherits="Web.JudgeExam" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>阅卷</title>
<script>function ShowPager(maxPage, page, rows) { document.getElementById('PageBox').value = page + '/' + rows; }</script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <div id="ScoreQry_Panel" runat="server"><a href="ScoreQryDetail.aspx">成绩查询</a></div>
        <asp:DropDownList ID="SortOrderSelect" runat="server" AutoPostBack="true" OnSelectedIndexChanged="SortOrderSelect_SelectedIndexChanged">
            <asp:ListItem Value="ByExamEndTime">按结束时间</asp:ListItem>
            <asp:ListItem Value="ByExamStartTime">按开始时间</asp:ListItem>
            <asp:ListItem Value="ByExamName">按名称</asp:ListItem>
        </asp:DropDownList>
        <asp:DropDownList ID="JudgeStateSelect" runat="server" AutoPostBack="true" OnSelectedIndexChanged="JudgeStateSelect_SelectedIndexChanged">
            <asp:ListItem Value="">全部</asp:ListItem>
            <asp:ListItem Value="None">未开始批阅</asp:ListItem>
            <asp:ListItem Value="Judging">准备批阅</asp:ListItem>
            <asp:ListItem Value="JudgeUnderWay">批阅中</asp:ListItem>
            <asp:ListItem Value="JudgeFinished">批阅结束</asp:ListItem>
        </asp:DropDownList>
        <asp:TextBox ID="SearchKeywords" runat="server" />
        <button id="Search" runat="server" onserverclick="Search_Click">查询</button>
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Panel ID="ExamsList_ContentPanel" runat="server">
                    <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" ShowHeaderWhenEmpty="true" OnRowCommand="GridView1_RowCommand" OnRowDataBound="GridView1_RowDataBound" OnDataBound="GridView1_DataBound">
                        <Columns>
                            <asp:BoundField DataField="Id" HeaderText="序号" />
                            <asp:BoundField HeaderText="考试名称" />
                            <asp:BoundField HeaderText="考试方式" />
                            <asp:BoundField HeaderText="批阅方式" />
                            <asp:BoundField DataField="DetailNeedJudgeCount" HeaderText="主观题" />
                            <asp:BoundField DataField="DetailJudgedCount" HeaderText="已批阅" />
                            <asp:BoundField HeaderText="批阅状态" />
                            <asp:TemplateField HeaderText="操作">
                                <ItemTemplate>
                                    <asp:LinkButton ID="SetBtn" runat="server" Text="设置" PostBackUrl='<%# "JudgeSet.aspx?id=" + Eval("Id") %>' />
                                    <asp:LinkButton ID="StartBtn" runat="server" Text="开始批阅" CommandName="start" CommandArgument='<%# Eval("Id") %>' />
                                    <asp:LinkButton ID="StopBtn" runat="server" Text="结束批阅" />
                                    <asp:Literal ID="tips" runat="server" Visible="false" Text="批阅已结束" />
                                </ItemTemplate>
                            </asp:TemplateField>
                        </Columns>
                    </asp:GridView>
                    <asp:TextBox ID="PageBox" runat="server" ClientIDMode="Static" />
                    <asp:Button ID="RefreshButton" runat="server" Text="刷新" OnClick="Button1_Click" />
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
