<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CreateUniPaper.aspx.cs" Inherits="Web.CreateUniPaper" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>生成试卷</title>
<script src="/Load.ashx?jquery"></script>
<script>var ashx = '/ExamSlu1.ashx', sluId;
    function chooseSolution(radio) { $('#SolutionList :radio').not(radio).prop('checked', false); sluId = radio.attr('id').split('-')[0]; }
    function showInfo(type, id) { $.post(ashx, { method: 'show', papertype: type, id: id }, function (d) { $('#Info').text(JSON.stringify(d.result, null, 1)); }, 'json'); }
    function createPaper() { $.post(ashx, { method: 'createPaper', sluId: sluId, name: $('#PaperName').val(), papersCount: $('#PapersCount').val() }, function (d) { alert(d.result); }, 'json'); }</script></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:RadioButton ID="byPaperParam" runat="server" GroupName="by" Text="按组卷方案" Checked="true" />
        <asp:RadioButton ID="byFixedPaper" runat="server" GroupName="by" Text="按固定试卷" />
        <asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:GridView ID="SolutionList" runat="server" AutoGenerateColumns="false" OnPreRender="PaperParamList_PreRender">
                    <Columns><asp:BoundField HeaderText="选择" /></Columns>
                </asp:GridView>
                <asp:Button ID="RefreshBtn" runat="server" Text="刷新" OnClick="RefreshBtn_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
        试卷名称 <input id="PaperName" /> 份数 <input id="PapersCount" value="1" /> <button type="button" onclick="createPaper()">生成试卷</button>
    </form>
    <pre id="Info"></pre>
</body>
</html>
