<%@ Page Title="" Language="C#" MasterPageFile="~/Judge1.master" AutoEventWireup="true" CodeBehind="JudgeP.aspx.cs" Inherits="Web.JudgeP" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:GridView ID="GridViewExamList" runat="server" AutoGenerateColumns="false" OnRowDataBound="GridViewExamList_RowDataBound" EmptyDataText="没有考试">
        <Columns>
            <asp:BoundField DataField="ExamName" HeaderText="考试" />
            <asp:TemplateField><ItemTemplate><asp:HyperLink ID="HyperLinkAmbiguous" runat="server" Text="处理争议" /></ItemTemplate></asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
