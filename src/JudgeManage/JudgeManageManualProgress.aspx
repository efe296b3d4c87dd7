<%@ Page Title="" Language="C#" MasterPageFile="~/JudgeManage/JudgeManage.Master" AutoEventWireup="true" CodeBehind="JudgeManageManualProgress.aspx.cs" Inherits="Web.JudgeManage.JudgeManageManualProgress" %>
<%@ Register Src="~/ExamJudgeProgressSumary.ascx" TagPrefix="uc" TagName="ExamJudgeProgressSumary" %>
<%@ Register Src="~/UserControl/RoundFirstJudgeProgress.ascx" TagPrefix="uc" TagName="RoundFirstJudgeProgress" %>
<%@ Register Src="~/UserControl/RoundFirstJudgeFinshedASD.ascx" TagPrefix="uc" TagName="RoundFirstJudgeFinshedASD" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:ScriptManagerProxy ID="ScriptManagerProxy2" runat="server" />
    <script>
        function renderGroups(groups) {
            var h = document.getElementById('HiddenFieldCurrentJGroupID');
            if (!h.value) h.value = /[?&]gid=(\d+)/.exec(location.search)[1];
            var html = '';
            for (var i = 0; i < groups.length; i++)
                html += '<a href="#" onclick="document.getElementById(\'HiddenFieldCurrentJGroupID\').value=' + groups[i].id + ';document.getElementById(\'refreshBtn\').click();return false;">' + groups[i].name + '</a> ';
            document.getElementById('groupTabs').innerHTML = html;
        }
        function showFirstJudgeProgressTab() { document.getElementById('firstJudgeProgress').style.display = ''; }
    </script>
    <asp:HyperLink ID="hyperLnk_back" runat="server" Text="返回" />
    <asp:HyperLink ID="HyperLinkWholeProgress" runat="server" Text="总体进度" />
    <asp:HyperLink ID="HyperLinkProficientProgress" runat="server" Text="专家进度" />
    <div id="groupTabs"></div>
    <asp:HiddenField ID="HiddenFieldCurrentJGroupID" runat="server" ClientIDMode="Static" />
    <asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
        <asp:Button ID="refreshBtn" runat="server" ClientIDMode="Static" Text="刷新" />
        知识点：<asp:Label ID="LabelKpOfNames" runat="server" /> 组长：<asp:Label ID="LabelJGroupLeaderName" runat="server" />
        <asp:Label ID="LabelTotalASDByTeacher" runat="server" />
        <uc:ExamJudgeProgressSumary ID="ProgressSumary" runat="server" />
        <div id="firstJudgeProgress"><uc:RoundFirstJudgeProgress ID="RoundFirstJudgeProgress1" runat="server" /></div>
        <uc:RoundFirstJudgeFinshedASD ID="RoundFirstJudgeFinshedASD1" runat="server" />
    </ContentTemplate></asp:UpdatePanel>
</asp:Content>
