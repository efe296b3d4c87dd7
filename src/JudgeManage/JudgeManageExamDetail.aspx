<%@ Page Title="" Language="C#" MasterPageFile="~/JudgeManage/JudgeManage.Master" AutoEventWireup="true" CodeBehind="JudgeManageExamDetail.aspx.cs" Inherits="Web.JudgeManage.JudgeManageExamDetail" %>
<%@ Register Src="~/ExamJudgeProgressSumary.ascx" TagPrefix="uc" TagName="ExamJudgeProgressSumary" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:ScriptManagerProxy ID="ScriptManagerProxy1" runat="server" />
    <script>
        function switchPanel(state) { for (var i = 1; i <= 3; i++) document.getElementById('panel' + i).style.display = i == state ? '' : 'none'; }
        function RenderGroupProgress(total, judging, ambiguous, judged) { document.getElementById('groupProgress').innerHTML = '批阅中' + judging + '%，争议' + ambiguous + '%，已完成' + judged + '%'; }
        function reloadToState3(examid) { window.location = 'JudgeManageExamDetail.aspx?id=' + examid + '&state=3'; }
        function ReceiveData(result, context) { if (result == '100') setTimeout(function () { document.getElementById('refreshBtn').click(); }, 0); else alert(result == '-1' ? '请选择阅卷管理员' : '设置失败'); }
    </script>
    <asp:Label ID="lbl_ExamName" runat="server" /> <asp:Label ID="lbl_ExamJudgeState" runat="server" />
    <a href="#" onclick="switchPanel(1); return false;">设置</a> <a href="#" onclick="switchPanel(2); return false;">进度</a> <a href="#" onclick="switchPanel(3); return false;">完成</a>
    <asp:HiddenField ID="EXAMID_HIDDENFIELD" runat="server" ClientIDMode="Static" />
    <div id="panel1">
        <asp:Panel ID="Panel_MRQ" runat="server">多选题未全对得分：<asp:DropDownList ID="ddl_MRQ" runat="server" /></asp:Panel>
        解析题未全对得分：<asp:DropDownList ID="analyseNAR" runat="server" />
        客观题批阅：<asp:Button ID="ObjStartBtn" runat="server" Text="开启" /> <asp:Label ID="lbl_tip" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel3" runat="server"><ContentTemplate>
            每道题至少评阅人数：<asp:DropDownList ID="DropDownListTotalTimesOnRound1" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListTotalTimesOnRound1_SelectedIndexChanged">
                <asp:ListItem Value="-1" Text="请选择" /><asp:ListItem Value="1" /><asp:ListItem Value="2" /><asp:ListItem Value="3" /><asp:ListItem Value="4" /><asp:ListItem Value="5" />
            </asp:DropDownList>
        </ContentTemplate></asp:UpdatePanel>
        <asp:UpdatePanel ID="UpdatePanel2" runat="server"><ContentTemplate>
            专家为仲裁者：<asp:DropDownList ID="DropDownListProIsArbiter" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListProIsArbiter_SelectedIndexChanged">
                <asp:ListItem Value="" Text="请选择" /><asp:ListItem Value="true" Text="是" /><asp:ListItem Value="false" Text="否" />
            </asp:DropDownList>
            <asp:LinkButton ID="lnk" runat="server" Text="刷新" />
        </ContentTemplate></asp:UpdatePanel>
        <asp:UpdatePanel ID="UpdatePanel4" runat="server"><ContentTemplate>
            允许的最大分差比例：<asp:DropDownList ID="DropDownListAllowMaxDiffRate" runat="server" ClientIDMode="Static" AutoPostBack="true" OnSelectedIndexChanged="DropDownListAllowMaxDiffRate_SelectedIndexChanged">
                <asp:ListItem Value="0.1" /><asp:ListItem Value="0.2" /><asp:ListItem Value="0.3" /><asp:ListItem Value="0.4" /><asp:ListItem Value="0.5" />
            </asp:DropDownList>
        </ContentTemplate></asp:UpdatePanel>
        <asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
            阅卷管理员：<asp:Literal ID="selectedJudgeManagerNames" runat="server" />
            <a href="#" onclick="CallServer(prompt('阅卷管理员的用户Id，以逗号分隔', ''), ''); return false;"><asp:Literal ID="LiteralSetJudgeManager" runat="server" Text="设置" /></a>
            <asp:Button ID="refreshBtn" runat="server" ClientIDMode="Static" Text="刷新" />
        </ContentTemplate></asp:UpdatePanel>
        <asp:Panel ID="Panel_openJudgeObject" runat="server"><a href="#" onclick="window.open('/JudgeSetHandler.ashx?method=openJudgeObject&examid=' + document.getElementById('EXAMID_HIDDENFIELD').value + '&AllowMaxDiffRate=' + document.getElementById('DropDownListAllowMaxDiffRate').value); return false;">开启阅卷</a></asp:Panel>
        <asp:Literal ID="Literal1" runat="server" />
    </div>
    <div id="panel2">
        知识点：<asp:Label ID="LabelKpNames" runat="server" /> 阅卷管理员：<asp:Label ID="LabelJudgeManager" runat="server" />
        <asp:Label ID="LabelTotalOfASDByTeacher" runat="server" />
        <span id="groupProgress"></span>
        <uc:ExamJudgeProgressSumary ID="ProgressSumary" runat="server" />
        <asp:HyperLink ID="HyperLink1" runat="server" Text="各评卷组进度" />
        第一轮：<asp:Literal ID="LiteralRounded1" runat="server" /> 第二轮：<asp:Literal ID="LiteralRounded2" runat="server" /> 第三轮：<asp:Literal ID="LiteralRounded3" runat="server" />
        <asp:ImageButton ID="ImageButtonCloseJudge" runat="server" AlternateText="关闭阅卷" OnClick="ImageButtonCloseJudge_Click" />
    </div>
    <div id="panel3">阅卷已结束，成绩已生成。</div>
</asp:Content>
