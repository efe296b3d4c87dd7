<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ScoreStatistics.aspx.cs" Inherits="Web.ScoreStatistics" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>成绩统计</title><script src="/Load.ashx?jquery"></script></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <div id="title"><asp:Literal ID="lblExamName" runat="server" /></div>
        <asp:UpdatePanel ID="UpdatePanel2" runat="server">
            <ContentTemplate>
                <asp:Panel ID="Panel1" runat="server">
                    <asp:DropDownList ID="ddlSchools" runat="server" Visible="false" />
                    <asp:DropDownList ID="ddlClasses" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlClasses_SelectedIndexChanged" />
                    试卷分值 <asp:Label ID="lbl_ExamScore" runat="server" /> 时长 <asp:Label ID="lbl_ExamDuration" runat="server" />
                    平均分 <asp:Label ID="lbl_average" runat="server" /> 方差 <asp:Label ID="lbl_variance" runat="server" />
                    最高分 <asp:Label ID="lbl_MaxScore" runat="server" /> 最低分 <asp:Label ID="lbl_MinScore" runat="server" />
                    考试时间 <asp:Label ID="lbl_ExamTime" runat="server" /> 组卷方式 <asp:Label ID="lbl_PaperType" runat="server" /> 考试方式 <asp:Label ID="lbl_ExamSolution" runat="server" />
                    应考 <asp:Label ID="lbl_ShouldArriveCount" runat="server" /> 实考 <asp:Label ID="lbl_ActualArriveCount" runat="server" /> 缺考率 <asp:Label ID="lbl_AbsentRate" runat="server" />
                    <a href="AbsentNames.aspx">缺考名单</a>
                    主动交卷 <asp:Label ID="lbl_HandCount" runat="server" /> 自动交卷 <asp:Label ID="lbl_AutoHandCount" runat="server" />
                    <asp:Label ID="lbl_Excellent" runat="server" /> <asp:Label ID="lbl_Well" runat="server" /> <asp:Label ID="lbl_General" runat="server" /> <asp:Label ID="lbl_Fail" runat="server" />
                    <asp:Image ID="ImgBrokenLine" runat="server" /> <asp:Image ID="imgPie" runat="server" /> <asp:Image ID="imgBar" runat="server" />
                    <asp:ListView ID="ListView1" runat="server" OnLayoutCreated="ListView1_LayoutCreated">
                        <LayoutTemplate><table><asp:PlaceHolder ID="tablePlaceHolder" runat="server" /><tr id="itemPlaceholder" runat="server" /></table></LayoutTemplate>
                        <ItemTemplate><tr><td><%# Eval("KpName") %></td><td><%# Eval("TotalScore") %></td><td><%# Eval("AverageScore") %></td><td><%# GetValue(Eval("Rate")) %></td></tr></ItemTemplate>
                    </asp:ListView>
                    <asp:ListView ID="ErrorDetailList" runat="server" OnItemDataBound="ErrorDetailList_ItemDataBound">
                        <LayoutTemplate><table><tr id="itemPlaceholder" runat="server" /></table></LayoutTemplate>
                        <ItemTemplate><tr><td><asp:Literal ID="ltr_id" runat="server" /></td><td><asp:Literal ID="ltr_content" runat="server" /></td><td><asp:Literal ID="ltr_kpname" runat="server" /></td>
                            <td><asp:Literal ID="ltr_errorcount" runat="server" /></td><td><asp:Literal ID="ltr_errorrate" runat="server" /></td><td><asp:Literal ID="ltr_totalDifficulty" runat="server" /></td><td><asp:Literal ID="ltr_expectedDifficulty" runat="server" /></td></tr></ItemTemplate>
                    </asp:ListView>
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
