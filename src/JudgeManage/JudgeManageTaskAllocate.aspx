<%@ Page Title="" Language="C#" MasterPageFile="~/JudgeManage/JudgeManage.Master" AutoEventWireup="true" CodeBehind="JudgeManageTaskAllocate.aspx.cs" Inherits="Web.JudgeManage.JudgeManageTaskAllocate" %>
<%@ Register Src="~/ConfigJudgeGroup.ascx" TagPrefix="uc" TagName="ConfigJudgeGroup" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <script src="/Load.ashx?jquery"></script>
    <script>
        function ReceiveData(result, context) { if (/_100$/.test(result)) setTimeout(function () { $('#refresh_btn').click(); }, 0); else alert(result); }
        function ReviewJudger(id, name) { alert(name + '\n' + $('.lbl' + id).text()); }
        function confirmDeleteGroup(name) { return confirm('删除评卷组' + name + '？'); }
        function confirmDelProficient(userName, realName) { return confirm('删除专家' + userName + '（' + realName + '）？'); }
    </script>
    <asp:ScriptManagerProxy ID="ScriptManagerProxy1" runat="server" />
    <asp:HyperLink ID="HyperLinkBack" runat="server" Text="返回" />
    <uc:ConfigJudgeGroup ID="addOrUpdateJudgeGroup" runat="server" />
    <asp:HiddenField ID="HiddenField_ExamID" runat="server" />
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <asp:PlaceHolder ID="PlaceHolder1" runat="server">未分配的知识点：<asp:Literal ID="Literal1" runat="server" /></asp:PlaceHolder>
            <asp:GridView ID="JudgeGroupList" runat="server" AutoGenerateColumns="false" OnRowDataBound="JudgeGroupList_RowDataBound" OnRowCommand="JudgeGroupList_RowCommand">
                <Columns>
                    <asp:BoundField DataField="Name" HeaderText="评卷组" />
                    <asp:BoundField HeaderText="知识点" />
                    <asp:TemplateField HeaderText="组员"><ItemTemplate><asp:LinkButton ID="judgerOfGroup_LnkBtn" runat="server" />
                        <asp:Label ID="JudgerNames_lbl" runat="server" /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField><ItemTemplate><asp:LinkButton ID="del_LnkBtn" runat="server" CommandName="del" Text="删除" /></ItemTemplate></asp:TemplateField>
                </Columns>
            </asp:GridView>
            <asp:PlaceHolder ID="PlaceHolderProficient" runat="server">
                <asp:GridView ID="ProficientList" runat="server" AutoGenerateColumns="false" OnRowDataBound="ProficientList_RowDataBound" OnRowCommand="ProficientList_RowCommand">
                    <Columns>
                        <asp:BoundField HeaderText="序号" />
                        <asp:BoundField DataField="UserName" HeaderText="专家" />
                        <asp:BoundField DataField="RealName" HeaderText="姓名" />
                        <asp:TemplateField><ItemTemplate><asp:LinkButton ID="lnk_del" runat="server" CommandName="del" Text="删除" /></ItemTemplate></asp:TemplateField>
                    </Columns>
                </asp:GridView>
            </asp:PlaceHolder>
            <asp:Button ID="refresh_btn" runat="server" ClientIDMode="Static" Text="刷新" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <asp:Button ID="refresh_btn_post" runat="server" Text="刷新全页" />
</asp:Content>
