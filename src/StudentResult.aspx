<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="StudentResult.aspx.cs" Inherits="Web.StudentResult" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><meta charset="utf-8" /><title>我的成绩</title>
<script>function ShowPager(maxPage, page, rows) { document.getElementById('PageBox').value = page + '/' + rows; }</script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Label ID="Label1" runat="server" />
        <asp:HiddenField ID="StudentID" runat="server" />
        <asp:HiddenField ID="AnswerSheetIds" runat="server" />
        <asp:HiddenField ID="_SHEETIDS_HiddenField" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="_EXAMID_HiddenField" runat="server" ClientIDMode="Static" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Panel ID="ExamsList_ContentPanel" runat="server">
                <asp:GridView ID="ExamList" runat="server" AutoGenerateColumns="false" OnRowDataBound="ExamList_RowDataBound">
                    <Columns>
                        <asp:BoundField DataField="Id" HeaderText="序号" />
                        <asp:BoundField DataField="ExamName" HeaderText="考试名称" />
                        <asp:BoundField HeaderText="考试状态" />
                        <asp:BoundField HeaderText="考试方式" />
                    </Columns>
                </asp:GridView>
                <asp:TextBox ID="PageBox" runat="server" ClientIDMode="Static" />
                <asp:Button ID="RefreshButton" runat="server" ClientIDMode="Static" Text="刷新" OnClick="Button1_Click" />
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
