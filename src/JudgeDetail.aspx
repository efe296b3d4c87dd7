<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="JudgeDetail.aspx.cs" Inherits="Web.JudgeDetail" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><meta charset="utf-8" /><title>批阅</title></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:DropDownList ID="SortOrderSelect" runat="server" Visible="false" />
        <asp:DropDownList ID="ExamStateSelect" runat="server" Visible="false" />
        <asp:Label ID="lbl_ExamName" runat="server" Visible="false" />
        <asp:Label ID="lbl_TotalCount" runat="server" Visible="false" />
        <asp:Literal ID="ltl_JudgedCount" runat="server" Visible="false" />
        <asp:Literal ID="ltl_JudgingCount" runat="server" Visible="false" />
        <asp:Literal ID="lbl_RemainCount" runat="server" Visible="false" />
        <asp:LinkButton ID="BackBtn" runat="server" Visible="false" Text="返回答卷列表" OnCommand="BackBtn_Command" />
        <asp:LinkButton ID="lnk_nextSheet" runat="server" Visible="false" Text="下一份" OnClick="lnkbtnNextSheet_Click" />
        <asp:HiddenField ID="hfield_examid" runat="server" />
        <asp:HiddenField ID="HiddenField_DetailIdList" runat="server" />
        <asp:HiddenField ID="HiddenField_JudgeModeList" runat="server" />
        <asp:HiddenField ID="HiddenField_JudgeTimesList" runat="server" />
        <asp:DataList ID="DataList1" runat="server" OnItemDataBound="DataList1_ItemDataBound" OnItemCommand="DataList1_ItemCommand">
            <ItemTemplate>
                <div id="div_content" runat="server"></div>
                参考答案：<asp:Literal ID="ltr_standardAnswer" runat="server" />
                考生答案：<asp:Literal ID="ltr_StudentStringAnswer" runat="server" />
                <asp:LinkButton ID="actual_answer" runat="server" Visible="false" CommandName="GETACTUALANSWER" CommandArgument='<%# Eval("ID") %>' />
                <asp:Panel ID="Panel_OnlineView" runat="server" Visible="false"><a href='JudgeDetail.aspx?CommandName=GETACTUALANSWER&CommandArgument=<%# Eval("ID") %>'>在线查看</a></asp:Panel>
                <asp:HiddenField ID="HIDDENFIELD_DID" runat="server" Value='<%# Eval("ID") %>' />
                得分：<asp:DropDownList ID="ddlJudge" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlJudge_SelectedIndexChanged">
                    <asp:ListItem Value=" " Text=" " /><asp:ListItem>0</asp:ListItem><asp:ListItem>1</asp:ListItem><asp:ListItem>2</asp:ListItem><asp:ListItem>3</asp:ListItem>
                    <asp:ListItem>4</asp:ListItem><asp:ListItem>5</asp:ListItem><asp:ListItem>6</asp:ListItem><asp:ListItem>7</asp:ListItem><asp:ListItem>8</asp:ListItem>
                    <asp:ListItem>9</asp:ListItem><asp:ListItem>10</asp:ListItem>
                </asp:DropDownList>
                <asp:Literal ID="tips" runat="server" />
            </ItemTemplate>
        </asp:DataList>
        <asp:LinkButton ID="lnk_nextSheet_bottom" runat="server" Visible="false" Text="下一份" OnClick="lnkbtnNextSheet_Click" />
        <asp:Label ID="Label1" runat="server" />
    </form>
</body>
</html>
