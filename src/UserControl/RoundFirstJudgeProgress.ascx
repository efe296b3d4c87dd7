<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="RoundFirstJudgeProgress.ascx.cs" Inherits="Web.UserControl.RoundFirstJudgeProgress" %>
<script>
    function updateTaskSize(examid, gid, userid, name, method) { window.open('/Widget/UpdateTaskSizeByUser.aspx?examid=' + examid + '&CurrentJGroupID=' + gid + '&userid=' + userid + '&method=' + method + '&name=' + encodeURIComponent(name)); return false; }
</script>
可再分配：<asp:Literal ID="Literal1" runat="server" />
<asp:GridView ID="gridViewJGroupDetailList" runat="server" AutoGenerateColumns="false" OnRowDataBound="gridViewJGroupDetailList_RowDataBound">
    <Columns>
        <asp:BoundField HeaderText="组员" />
        <asp:BoundField DataField="ComGroupName" HeaderText="单位" />
        <asp:BoundField HeaderText="完成 + 未完" />
        <asp:TemplateField HeaderText="在线"><ItemTemplate><asp:Image ID="ImageIsOnline" runat="server" /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><ItemTemplate><asp:LinkButton ID="LinkButtonAdd" runat="server" Text="增加" /> <asp:LinkButton ID="LinkButtonDel" runat="server" Text="减少" /></ItemTemplate></asp:TemplateField>
    </Columns>
</asp:GridView>
