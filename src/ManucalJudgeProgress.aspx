<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ManucalJudgeProgress.aspx.cs" Inherits="Web.ManucalJudgeProgress" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>人工批阅进度</title></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:HiddenField ID="HiddenField_ExamID" runat="server" />
        <asp:Timer ID="TimerASYNC" runat="server" Interval="10000" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" OnPreRender="UpdatePanel_PreRender">
            <Triggers><asp:AsyncPostBackTrigger ControlID="TimerASYNC" EventName="Tick" /></Triggers>
            <ContentTemplate>
                <asp:Literal ID="LiteralExamName" runat="server" /><asp:Literal ID="Literal2" runat="server" />
                总数：<asp:Literal ID="LiteralTotal" runat="server" />
                批阅中：<asp:Literal ID="LiteralJudging" runat="server" />
                已批阅：<asp:Literal ID="LiteralJudged" runat="server" />
                完成：<asp:Literal ID="LiteralPercent" runat="server" />%
                未分配：<asp:Literal ID="LiteralUnAllocated" runat="server" />
                <asp:ListView ID="ListView1" runat="server" OnItemDataBound="ListView1_ItemDataBound">
                    <LayoutTemplate><table><tr><th>阅卷教师</th><th>任务量</th><th>批阅中</th><th>已批阅</th><th>在线</th></tr><tr id="itemPlaceholder" runat="server" /></table></LayoutTemplate>
                    <ItemTemplate><tr><td><%# Eval("RealName") %>（<%# Eval("UserName") %>）</td><td><%# Eval("TaskSize") %></td><td><%# Eval("JudgingSize") %></td><td><%# Eval("DoneSize") %></td><td><%# (bool)Eval("IsOnline") ? "在线" : "离线" %></td></tr></ItemTemplate>
                </asp:ListView>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
