<%@ Page Title="" Language="C#" MasterPageFile="~/JudgeManage/JudgeManage.Master" AutoEventWireup="true" CodeBehind="JudgeManageExamList.aspx.cs" Inherits="Web.JudgeManage.JudgeManageExamList" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <script>
        function ShowPager(maxPage, page, rows) { document.getElementById('PageBox').value = page + '/' + rows; }
    </script>
    <asp:GridView ID="ExamList" runat="server" AutoGenerateColumns="false" OnRowDataBound="ExamList_RowDataBound" EmptyDataText="没有已结束的考试">
        <Columns>
            <asp:BoundField DataField="ExamName" HeaderText="考试" />
            <asp:BoundField DataField="ExamStartTime" HeaderText="开始时间" />
            <asp:BoundField DataField="ExamEndTime" HeaderText="结束时间" />
            <asp:BoundField HeaderText="实考/应考" />
            <asp:BoundField HeaderText="已阅/总题数" />
            <asp:TemplateField HeaderText="操作"><ItemTemplate>
                <asp:HyperLink ID="HyperLinkJM" runat="server" Text="阅卷管理" />
                <asp:HyperLink ID="HyperLinkScore" runat="server" Text="成绩" />
                <asp:HyperLink ID="HyperLinkStatistics" runat="server" Text="统计" />
            </ItemTemplate></asp:TemplateField>
        </Columns>
    </asp:GridView>
    <asp:TextBox ID="PageBox" runat="server" ClientIDMode="Static" Text="1/10" />
    <asp:Button ID="RefreshButton" runat="server" Text="刷新" OnClick="Button1_Click" />
</asp:Content>
