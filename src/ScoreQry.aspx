<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ScoreQry.aspx.cs" Inherits="Web.ScoreQry" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><meta charset="utf-8" /><title>成绩查询</title>
<script>function ShowPager(maxPage, page, rows) { document.getElementById('PageBox').value = page + '/' + rows; }</script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:HiddenField ID="_EXAMID_HiddenField" runat="server" ClientIDMode="Static" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:GridView ID="ExamList" runat="server" AutoGenerateColumns="false" OnRowDataBound="ExamList_RowDataBound" OnDataBound="ExamList_DataBound">
                    <Columns>
                        <asp:BoundField DataField="Id" HeaderText="序号" />
                        <asp:BoundField DataField="ExamName" HeaderText="考试名称" />
                        <asp:BoundField HeaderText="批阅状态" />
                        <asp:BoundField DataField="ExamStartTime" HeaderText="开始时间" />
                        <asp:BoundField DataField="ExamEndTime" HeaderText="结束时间" />
                        <asp:BoundField HeaderText="考试方式" />
                        <asp:BoundField HeaderText="组卷方式" />
                        <asp:TemplateField HeaderText="操作">
                            <ItemTemplate>
                                <asp:LinkButton ID="QueryButton" runat="server" Text="查询" PostBackUrl='<%# "ScoreQryDetail.aspx?examid=" + Eval("Id") %>' />
                                <asp:LinkButton ID="StatisticsButton" runat="server" Text="统计" PostBackUrl='<%# "ScoreStatistics.aspx?examid=" + Eval("Id") %>' />
                                <asp:Literal ID="ltr_NoSupportStatistics" runat="server" Visible="false" Text="不支持统计" />
                            </ItemTemplate>
                        </asp:TemplateField>
                    </Columns>
                </asp:GridView>
                <asp:TextBox ID="PageBox" runat="server" ClientIDMode="Static" />
                <asp:Button ID="RefreshButton" runat="server" ClientIDMode="Static" Text="刷新" OnClick="Button1_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
