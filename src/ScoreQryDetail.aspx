<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ScoreQryDetail.aspx.cs" Inherits="Web.ScoreQryDetail" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><meta charset="utf-8" /><title>考生成绩</title>
<script src="/Load.ashx"></script>
<script>function ShowPager(maxPage, page, rows) { document.getElementById('PageBox').value = page + '/' + rows; }</script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Label ID="Label1" runat="server" />
        <asp:HiddenField ID="ExamID_HiddenField" runat="server" />
        <asp:HiddenField ID="_ISSTUDENT_HIDDENFIELD" runat="server" />
        <asp:Panel ID="TeacherPanel" runat="server">
            <asp:DropDownList ID="ClassSelect" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ClassSelect_SelectedIndexChanged" />
            <asp:CheckBox ID="chkBox" runat="server" Text="只看已交卷" AutoPostBack="true" OnCheckedChanged="chkBox_CheckedChanged" />
            <asp:TextBox ID="SearchKeywords" runat="server" />
            <asp:ImageButton ID="Search" runat="server" AlternateText="查询" OnClick="Search_Click" />
            <asp:LinkButton ID="LinkButton1" runat="server" Text="导出成绩" OnClick="LinkButton1_Click" />
            <asp:Button ID="Button2" runat="server" Text="导出合格证" OnClick="LinkButton2_Click" />
            <asp:FileUpload ID="FileUpload1" runat="server" />
            <asp:Button ID="Button1" runat="server" Text="导入理论成绩" OnClick="Button1_Click1" />
            <asp:Button ID="OpenScore_Org" runat="server" OnClick="OpenScore_Org_Click" />
            <asp:Button ID="OpenScore_Company" runat="server" OnClick="OpenScore_Company_Click" />
            <asp:Button ID="OpenScore_Students" runat="server" OnClick="OpenScore_Students_Click" />
        </asp:Panel>
        <asp:Panel ID="StudentPanel" runat="server" Visible="false">我的成绩</asp:Panel>
        <asp:Panel ID="Panel1" runat="server"><asp:LinkButton ID="lnkBack" runat="server" Text="返回" /></asp:Panel>
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:GridView ID="ExamList" runat="server" AutoGenerateColumns="false" DataKeyNames="Id" OnRowDataBound="ExamList_RowDataBound" OnDataBound="ExamList_DataBound">
                    <Columns>
                        <asp:BoundField DataField="TestCardNum" HeaderText="准考证号" />
                        <asp:BoundField DataField="StudentName" HeaderText="姓名" />
                        <asp:BoundField DataField="TotalScore" HeaderText="成绩" />
                        <asp:BoundField DataField="ObjectiveScore" HeaderText="客观题" />
                        <asp:BoundField DataField="ClassName" HeaderText="班级" />
                        <asp:BoundField HeaderText="等级" />
                        <asp:BoundField HeaderText="异常情况" />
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
