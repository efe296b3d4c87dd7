<%@ Page Title="" Language="C#" MasterPageFile="~/Judge1.master" AutoEventWireup="true" CodeBehind="JudgeGL.aspx.cs" Inherits="Web.JudgeGL" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:GridView ID="GridViewExamList" runat="server" AutoGenerateColumns="false" OnRowDataBound="GridViewExamList_RowDataBound" EmptyDataText="没有考试">
        <Columns>
            <asp:BoundField DataField="ExamName" HeaderText="考试" />
            <asp:TemplateField><ItemTemplate><asp:HyperLink ID="HyperLinkReviewProgress" runat="server" Text="组内进度" />
                <asp:HyperLink ID="HyperLinkProcessAmbiguous" runat="server" Text="处理争议" /></ItemTemplate></asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
