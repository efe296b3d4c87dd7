<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="ExamJudgeProgressSumary.ascx.cs" Inherits="Web.ExamJudgeProgressSumary" %>
<table>
    <tr><th>已完成</th><td><asp:Label ID="LabelDoneASD" runat="server" />（<asp:Label ID="LabelDoneASDPercent" runat="server" />%）</td>
        <td>初评一致 <asp:Label ID="LabelDoneASD_Nomal" runat="server" />，组长仲裁 <asp:Label ID="LabelDoneASD_JGroupLeader" runat="server" />，专家终评 <asp:Label ID="LabelDoneASD_Proficient" runat="server" /></td></tr>
    <tr><th>批阅中</th><td><asp:Label ID="LabelJudging" runat="server" />（<asp:Label ID="LabelJudgingPercent" runat="server" />%）</td>
        <td>组员 <asp:Label ID="LabelJudging_Nomal" runat="server" />，组长 <asp:Label ID="LabelJudging_JGroupLeader" runat="server" />，专家 <asp:Label ID="LabelJudging_Proficient" runat="server" /></td></tr>
    <tr><th>争议</th><td><asp:Label ID="LabelCountOfAmbiguous" runat="server" />（<asp:Label ID="LabelCountOfAmbiguousPercent" runat="server" />%）</td>
        <td>初评争议 <asp:Label ID="LabelCountOfAmbiguous_FirstTrial" runat="server" />，复评争议 <asp:Label ID="LabelCountOfAmbiguous_Retrial" runat="server" /></td></tr>
    <tr><th>未分配</th><td><asp:Label ID="LabelRemainder" runat="server" />（<asp:Label ID="LabelRemainderPercent" runat="server" />%）</td><td></td></tr>
</table>
