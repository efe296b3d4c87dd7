<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="JudgeExam_DetailView.aspx.cs" Inherits="Web.JudgeExam_DetailView" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>阅卷</title>
<script>
    function ShowPager(maxPage, page, rows) { document.getElementById('PageBox').value = page + '/' + rows; }
    var popup_detailView = { close: function () { window.close(); } };
</script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:HiddenField ID="_EXAMID_HiddenField" runat="server" />
        <asp:DropDownList ID="SortOrderSelect" runat="server" AutoPostBack="true" OnSelectedIndexChanged="SortOrderSelect_SelectedIndexChanged">
            <asp:ListItem Value="ByExamEndTime">按结束时间</asp:ListItem>
            <asp:ListItem Value="ByExamStartTime">按开始时间</asp:ListItem>
            <asp:ListItem Value="ByExamName">按名称</asp:ListItem>
        </asp:DropDownList>
        <asp:DropDownList ID="JudgeStateSelect" runat="server" AutoPostBack="true" OnSelectedIndexChanged="JudgeStateSelect_SelectedIndexChanged">
            <asp:ListItem Value="">全部</asp:ListItem>
            <asp:ListItem Value="None">未开始批阅</asp:ListItem>
            <asp:ListItem Value="Start">准备批阅</asp:ListItem>
            <asp:ListItem Value="Stop">批阅中</asp:ListItem>
            <asp:ListItem Value="End">批阅结束</asp:ListItem>
        </asp:DropDownList>
        <asp:TextBox ID="SearchKeywords" runat="server" />
        <button id="Search" runat="server" onserverclick="Search_Click">查询</button>
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Panel ID="ExamsList_ContentPanel" runat="server">
                    <asp:ListView ID="ListView1" runat="server" OnItemCommand="ListView1_ItemCommand" OnItemDataBound="ListView1_ItemDataBound" OnDataBound="ListView1_DataBound">
                        <LayoutTemplate><div><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
                        <ItemTemplate>
                            <div class="exam">
                                <b><%# Eval("ExamName") %></b>
                                方式：<asp:Literal ID="lv_ExamMode" runat="server" /> <asp:Literal ID="lv_ExamType" runat="server" />
                                组卷：<asp:Literal ID="lv_PaperType" runat="server" /> <asp:Literal ID="lv_ExamState" runat="server" />
                                时间：<asp:Literal ID="lv_StartTime" runat="server" />-<asp:Literal ID="lv_EndTime" runat="server" />
                                <asp:Panel ID="Panel_JudgeMode" runat="server">批阅方式：<asp:Literal ID="lv_JudgeMode" runat="server" /></asp:Panel>
                                批阅状态：<asp:Label ID="lv_JudgeState" runat="server" />
                                <asp:Panel ID="Panel_Processer" runat="server">
                                    <asp:Panel ID="Panel_TotalDetailCount" runat="server">主观题：<asp:Literal ID="lv_TotalDetailCount" runat="server" Text='<%# Eval("DetailNeedJudgeCount") %>' /></asp:Panel>
                                    <asp:Panel ID="Panel_JudgedDetailCount" runat="server">已批阅：<asp:Literal ID="lv_JudgedDetailCount" runat="server" Text='<%# Eval("DetailJudgedCount") %>' /></asp:Panel>
                                    <asp:Panel ID="Panel_JudgingDetailCount" runat="server">批阅中：<asp:Literal ID="Literal_JudgingDetailCount" runat="server" /></asp:Panel>
                                </asp:Panel>
                                <asp:Panel ID="Panel_myTotal" runat="server">我的任务：<asp:Literal ID="ltl_myTotal" runat="server" /></asp:Panel>
                                <asp:Panel ID="Panel_MyJudged" runat="server">我已批阅：<asp:Literal ID="ltl_MyJudged" runat="server" /></asp:Panel>
                                <asp:Panel ID="Panel_MyRemain" runat="server">我未批阅：<asp:Literal ID="ltl_MyRemain" runat="server" /></asp:Panel>
                                <asp:Panel ID="Panel_ForPro" runat="server">
                                    <asp:Panel ID="Panel_ExpertTask" runat="server" Visible="false">争议试题：<asp:Literal ID="ltl_ExpertTask" runat="server" /><asp:Label ID="lbl_ExpertTask" runat="server" /></asp:Panel>
                                </asp:Panel>
                                <asp:Button ID="QueryButton" runat="server" Text="成绩查询" />
                                <asp:Button ID="StatisticsButton" runat="server" Text="统计" />
                                <asp:Button ID="RejudgeButton" runat="server" Text="重新批阅" />
                                <asp:Button ID="SetBtn" runat="server" Text="设置" PostBackUrl='<%# "JudgeSet.aspx?id=" + Eval("Id") %>' />
                                <asp:Button ID="StartBtn" runat="server" Text="开始批阅" CommandName="start" CommandArgument='<%# Eval("Id") %>' />
                                <asp:Button ID="StopBtn" runat="server" Text="结束批阅" />
                                <asp:Literal ID="tips" runat="server" Visible="false" Text="批阅已结束" />
                            </div>
                        </ItemTemplate>
                    </asp:ListView>
                    <asp:TextBox ID="PageBox" runat="server" ClientIDMode="Static" />
                    <asp:Button ID="RefreshButton" runat="server" Text="刷新" OnClick="Button1_Click" />
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
