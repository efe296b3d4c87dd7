<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="JudgeDetail2.aspx.cs" Inherits="Web.JudgeDetail2" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><meta charset="utf-8" /><title>分组批阅</title>
<script>
    function RenderMyProgreee(total, done, one) { document.getElementById('progress').innerHTML = done + '%'; }
    function judgeScore(score) {
        var f = { isNewVersion: 'HiddenFieldJudgeVersion', examid: 'HiddenFieldExamID', asdid: 'HiddenFieldASDID', judgerType: 'HiddenFieldJudgerType', iamarbiter: 'HiddenFieldIamArbiter',
            totalTimesOnRoeund1: 'HiddenFieldTotalTimesOnRound1', ambiguousID: 'HiddenFieldAmbiguousID', judgedetailid: 'HiddenFieldJudgeDetailID' }, body = 'Score=' + encodeURIComponent(score);
        for (var k in f) { var v = document.getElementById(f[k]).value; if (v) body += '&' + k + '=' + encodeURIComponent(v); }
        var x = new XMLHttpRequest();
        x.open('POST', 'JudgeSootHandler.ashx', true);
        x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
        x.onload = function () { if (x.responseText == 'succed') location.href = document.getElementById('HyperLinkNext').href; else alert(x.responseText); };
        x.send(body);
    }
</script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="LabelExamName" runat="server" />
        <asp:Label ID="lbl_TotalCount" runat="server" /> <asp:Literal ID="ltl_JudgedCount" runat="server" />
        <asp:Label ID="LabelJudging" runat="server" Text="正在批阅" /><asp:Label ID="LabelGotOnLast" runat="server" Visible="false" Text="新" />
        <asp:Literal ID="ltl_JudgingCount" runat="server" /> <asp:Literal ID="lbl_RemainCount" runat="server" /> <span id="progress"></span>
        <asp:Panel ID="PanelBack" runat="server" Visible="false"><asp:HyperLink ID="HyperLinkBack" runat="server" Text="返回" /></asp:Panel>
        <asp:HiddenField ID="hfield_examid" runat="server" />
        <asp:HiddenField ID="HiddenField_DetailIdList" runat="server" />
        <asp:HiddenField ID="HiddenField_JudgeModeList" runat="server" />
        <asp:HiddenField ID="HiddenField_JudgeTimesList" runat="server" />
        <asp:DataList ID="DataList1" runat="server" OnItemDataBound="DataList1_ItemDataBound" OnItemCommand="DataList1_ItemCommand">
            <ItemTemplate>
                <div id="div_content" runat="server"></div>
                评分标准：<asp:Literal ID="ltr_standardAnswer" runat="server" Visible="false" />
                考生答案：<asp:Literal ID="ltr_StudentStringAnswer" runat="server" />
                <asp:LinkButton ID="actual_answer" runat="server" Visible="false" CommandName="GETACTUALANSWER" CommandArgument='<%# Eval("ID") %>' />
                <asp:HyperLink ID="attachment" runat="server" Visible="false" />
                <asp:Panel ID="Panel_OnlineView" runat="server" Visible="false"><a href='JudgeDetail2.aspx?CommandName=GETACTUALANSWER&CommandArgument=<%# Eval("ID") %>'>在线查看</a></asp:Panel>
                <asp:HiddenField ID="REMAINCOUNT_HIDDENFIELD" runat="server" />
                得分：<asp:DropDownList ID="ddlJudge" runat="server" onchange="judgeScore(this.value)">
                    <asp:ListItem Value="" Text=" " /><asp:ListItem>0</asp:ListItem><asp:ListItem>1</asp:ListItem><asp:ListItem>2</asp:ListItem><asp:ListItem>3</asp:ListItem>
                    <asp:ListItem>4</asp:ListItem><asp:ListItem>5</asp:ListItem><asp:ListItem>6</asp:ListItem><asp:ListItem>7</asp:ListItem><asp:ListItem>8</asp:ListItem>
                    <asp:ListItem>9</asp:ListItem><asp:ListItem>10</asp:ListItem>
                </asp:DropDownList>
            </ItemTemplate>
        </asp:DataList>
        <asp:HyperLink ID="HyperLinkNext" runat="server" ClientIDMode="Static" Text="下一题" />
        <asp:HiddenField ID="HiddenFieldExamID" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="HiddenFieldUserID" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="HiddenFieldASDID" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="HiddenFieldJudgerType" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="HiddenFieldTotalTimesOnRound1" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="HiddenFieldAmbiguousID" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="HiddenFieldJudgeDetailID" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="HiddenFieldIamArbiter" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="HiddenFieldJudgeVersion" runat="server" ClientIDMode="Static" Value="true" />
        <asp:Label ID="Label1" runat="server" />
    </form>
</body>
</html>
