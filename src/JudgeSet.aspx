<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="JudgeSet.aspx.cs" Inherits="Web.JudgeSet" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>批阅设置</title></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:HiddenField ID="sysVersion" runat="server" />
        <asp:HiddenField ID="EXAMID_HIDDENFIELD" runat="server" />
        <asp:HiddenField ID="Selected_Judgemode" runat="server" />
        考试：<asp:Label ID="lbl_ExamName" runat="server" />
        <asp:Panel ID="Panel_MRQ" runat="server">
            多选题未全对得分：<asp:DropDownList ID="ddl_MRQ" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddl_MRQOnSelectedIndexChanged" />
        </asp:Panel>
        <asp:Panel ID="Panel1_judgemode" runat="server">
            <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <asp:RadioButton ID="rbt_Normal" runat="server" GroupName="judgemode" Text="整份批阅" AutoPostBack="true" OnCheckedChanged="rbt_CheckedChanged" />
                    <asp:Panel ID="Panel_Professional" runat="server">
                        <asp:RadioButton ID="rbt_Professional" runat="server" GroupName="judgemode" Text="分题批阅" AutoPostBack="true" OnCheckedChanged="rbt_CheckedChanged" />
                    </asp:Panel>
                </ContentTemplate>
            </asp:UpdatePanel>
        </asp:Panel>
        <asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Panel ID="SelectJudgerPanel" runat="server">
                    <asp:Button ID="ButtonSelectJudgers" runat="server" Text="选择阅卷教师" />
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
        <asp:Panel ID="PanelTips" runat="server" Visible="false">客观题批阅：<asp:Label ID="lbl_tip" runat="server" /></asp:Panel>
        <asp:UpdatePanel ID="UpdatePanel5" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Button ID="btnAllocate" runat="server" Text="分配任务" OnClick="btnAllocate_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
        <asp:Panel ID="Panel_openJudgeObject" runat="server">
            <asp:Button ID="OpenBtn" runat="server" Text="开启客观题批阅" OnClick="OpenBtn_Click" />
        </asp:Panel>
        <asp:Literal ID="Literal1" runat="server" />
    </form>
</body>
</html>
