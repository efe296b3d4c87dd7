<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="StuRes.aspx.cs" Inherits="Web.StuRes" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>我的成绩</title>
<script src="/Load.ashx"></script>
<script>function ShowPager(maxPage, page, rows) { document.getElementById('PageBox').value = page + '/' + rows; }</script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Literal ID="ltr_nameAndNo" runat="server" />
        <asp:HiddenField ID="StudentID" runat="server" />
        <asp:HiddenField ID="AnswerSheetIds" runat="server" />
        <asp:HiddenField ID="_SHEETIDS_HiddenField" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="_EXAMID_HiddenField" runat="server" ClientIDMode="Static" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:GridView ID="MySheetList" runat="server" AutoGenerateColumns="false" OnRowDataBound="ExamList_RowDataBound">
                    <Columns>
                        <asp:BoundField DataField="ExamID" HeaderText="考试" />
                        <asp:BoundField DataField="PaperName" HeaderText="试卷" />
                        <asp:BoundField DataField="TotalScore" HeaderText="成绩" />
                        <asp:BoundField DataField="ObjectiveScore" HeaderText="客观题" />
                        <asp:BoundField HeaderText="等级" />
                        <asp:TemplateField HeaderText="操作"><ItemTemplate><asp:LinkButton ID="QueryButton" runat="server" Text="详情" /></ItemTemplate></asp:TemplateField>
                    </Columns>
                </asp:GridView>
                <asp:TextBox ID="PageBox" runat="server" ClientIDMode="Static" />
                <asp:Button ID="RefreshButton" runat="server" ClientIDMode="Static" Text="刷新" OnClick="Button1_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
