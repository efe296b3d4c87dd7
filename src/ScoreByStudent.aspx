<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ScoreByStudent.aspx.cs" Inherits="Web.ScoreByStudent" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><meta charset="utf-8" /><title>答卷成绩</title></head>
<body>
    <form id="form1" runat="server">
        <asp:GridView ID="ExamList" runat="server" AutoGenerateColumns="false" OnRowDataBound="ExamList_RowDataBound" OnDataBound="ExamList_DataBound">
            <Columns>
                <asp:BoundField DataField="ProblemIndex" HeaderText="题号" />
                <asp:BoundField HeaderText="题型" />
                <asp:BoundField HeaderText="客观题" />
                <asp:BoundField HeaderText="得分" />
                <asp:TemplateField HeaderText="批阅"><ItemTemplate><asp:Image ID="Image1" runat="server" /></ItemTemplate></asp:TemplateField>
            </Columns>
        </asp:GridView>
    </form>
</body>
</html>
