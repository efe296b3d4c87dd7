<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="JudgerTeacherList.aspx.cs" Inherits="Web.JudgerTeacherList" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>阅卷教师</title></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:HiddenField ID="HIDDENFIELD_JUDGEMODE" runat="server" />
        <asp:HiddenField ID="HiddenField_ExamID" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Panel ID="Prior_Panel" runat="server">
                    <asp:CheckBox ID="CheckBox1" runat="server" Text="优先阅卷" />
                    <asp:Literal ID="JudgerTitle" runat="server" Text="优先阅卷老师：" />
                    <asp:Repeater ID="rep1" runat="server">
                        <ItemTemplate><span class="judger" id="j<%# Eval("Id") %>"><%# Eval("Name") %></span></ItemTemplate>
                    </asp:Repeater>
                </asp:Panel>
                <asp:Panel ID="Panel_Professional" runat="server">
                    专家：<asp:Repeater ID="rep2" runat="server">
                        <ItemTemplate><span class="expert" id="e<%# Eval("Id") %>"><%# Eval("Name") %></span></ItemTemplate>
                    </asp:Repeater>
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
