<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="AmbiguousDetailForProficient.ascx.cs" Inherits="Web.UserControl.AmbiguousDetailForProficient" %>
<script>
    function ShowPager(maxPage, page, rows) { document.getElementById('pager').innerHTML = page + '/' + maxPage; }
    function openDetail(id) { window.open('/Widget/JudgedDetail.aspx?AMBIGUOUSDETAILID=' + id); return false; }
</script>
<asp:Literal ID="LiteralTotalAmbiguousAfterRound1" runat="server" Visible="false" />
复评后争议：<asp:Literal ID="LiteralTotalAmbiguousAfterRound2" runat="server" /><asp:Literal ID="LiteralMyDoneSize" runat="server" />
<asp:GridView ID="gridViewAmbiguousDetailList" runat="server" AutoGenerateColumns="false" OnRowDataBound="gridViewAmbiguousDetailList_RowDataBound">
    <Columns>
        <asp:BoundField DataField="Id" HeaderText="编号" />
        <asp:BoundField DataField="AnswerSheetDetailID" HeaderText="答题" />
        <asp:BoundField DataField="JudgeGroupID" HeaderText="评卷组" />
        <asp:BoundField DataField="NoAmbiguous" HeaderText="初评一致" />
        <asp:BoundField HeaderText="第三评" />
        <asp:BoundField DataField="FirstReviewScore" HeaderText="组长复评" />
        <asp:BoundField DataField="SpecialisticScore" HeaderText="专家终评" />
        <asp:BoundField DataField="ProcessedTime" HeaderText="处理时间" />
        <asp:BoundField DataField="IsInExpertPool" HeaderText="专家池" />
        <asp:TemplateField HeaderText="操作"><ItemTemplate><asp:HyperLink ID="HyperLinkProcess" runat="server" Visible="false" Text="处理" />
            <asp:LinkButton ID="lnkBtnDetail" runat="server" Text="详情" /></ItemTemplate></asp:TemplateField>
        <asp:BoundField HeaderText="争议原因" />
        <asp:BoundField HeaderText="初评分数" />
        <asp:BoundField HeaderText="仲裁" />
        <asp:BoundField DataField="FinalScore" HeaderText="最终得分" />
        <asp:BoundField HeaderText="得分来由" />
    </Columns>
</asp:GridView>
<span id="pager"></span>
<asp:TextBox ID="PageBox" runat="server" />
<asp:Button ID="RefreshButton" runat="server" Text="刷新" OnClick="Button1_Click" />
