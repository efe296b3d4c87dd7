<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ExamMgr.aspx.cs" Inherits="Web.ExamMgr.ExamMgr1" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>考务管理</title>
<script>function ShowPager(maxPage, page, rows) { document.getElementById('PageBox').value = page + '/' + rows; }
    function centerExamMode() { ['ExamModeSelect', 'ExamMgr_PaperTypeSelect'].forEach(function (id) { document.getElementById(id).style.display = 'none'; }); }</script></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Panel ID="ExamsList_ContentPanel" runat="server">
                    <asp:DropDownList ID="ExamStateSelect" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ExamStateSelect_SelectedIndexChanged">
                        <asp:ListItem Value="">全部状态</asp:ListItem>
                        <asp:ListItem Value="Created">已创建</asp:ListItem>
                        <asp:ListItem Value="Current">正在考试</asp:ListItem>
                        <asp:ListItem Value="Over">已结束</asp:ListItem>
                    </asp:DropDownList>
                    <asp:DropDownList ID="ExamModeSelect" runat="server" ClientIDMode="Static" AutoPostBack="true" OnSelectedIndexChanged="ExamModeSelect_SelectedIndexChanged">
                        <asp:ListItem Value="">全部方式</asp:ListItem>
                        <asp:ListItem Value="考试">班级考试</asp:ListItem>
                        <asp:ListItem Value="练习">练习</asp:ListItem>
                    </asp:DropDownList>
                    <asp:DropDownList ID="ExamMgr_PaperTypeSelect" runat="server" ClientIDMode="Static" AutoPostBack="true" OnSelectedIndexChanged="ExamModeSelect_SelectedIndexChanged">
                        <asp:ListItem Value="">全部组卷方式</asp:ListItem>
                        <asp:ListItem Value="A">固定试卷</asp:ListItem>
                        <asp:ListItem Value="B">组卷方案</asp:ListItem>
                    </asp:DropDownList>
                    <asp:DropDownList ID="SortOrderSelect" runat="server" AutoPostBack="true" OnSelectedIndexChanged="SortOrderSelect_SelectedIndexChanged">
                        <asp:ListItem Value="ByExamEndTime">按结束时间</asp:ListItem>
                        <asp:ListItem Value="ByExamStartTime">按开始时间</asp:ListItem>
                        <asp:ListItem Value="ByExamName">按名称</asp:ListItem>
                    </asp:DropDownList>
                    <asp:TextBox ID="SearchKeywords" runat="server" />
                    <asp:GridView ID="ExamList" runat="server" AutoGenerateColumns="false" OnPreRender="ExamList_PreRender" OnDataBound="ExamList_DataBound">
                        <Columns>
                            <asp:BoundField DataField="Id" HeaderText="序号" />
                            <asp:HyperLinkField DataTextField="ExamName" HeaderText="名称" />
                            <asp:BoundField HeaderText="来源" />
                            <asp:BoundField DataField="ExamStartTime" HeaderText="开始时间" />
                            <asp:BoundField DataField="ExamEndTime" HeaderText="结束时间" />
                            <asp:BoundField DataField="ExamMode" HeaderText="考试方式" />
                            <asp:BoundField DataField="PaperType" HeaderText="组卷方式" />
                            <asp:BoundField DataField="StudentCount" HeaderText="人数" />
                            <asp:BoundField DataField="ExamState" HeaderText="状态" />
                            <asp:TemplateField HeaderText="操作">
                                <ItemTemplate>
                                    <asp:LinkButton ID="OpenButton" runat="server" Visible="false" />
                                    <asp:LinkButton ID="EditButton" runat="server" Visible="false" Text="编辑" />
                                    <asp:LinkButton ID="CloseButton" runat="server" Visible="false" />
                                    <asp:LinkButton ID="DeleteButton" runat="server" Text="删除" />
                                    <asp:HyperLink ID="hyperLink" runat="server" Visible="false" />
                                </ItemTemplate>
                            </asp:TemplateField>
                        </Columns>
                    </asp:GridView>
                    <asp:LinkButton ID="FirstPage" runat="server" CommandName="firstPage" OnCommand="JumpToButton" Text="首页" />
                    <asp:LinkButton ID="PrePage" runat="server" CommandName="prePage" OnCommand="JumpToButton" Text="上一页" />
                    <asp:LinkButton ID="NextPage" runat="server" CommandName="nextPage" OnCommand="JumpToButton" Text="下一页" />
                    <asp:LinkButton ID="LastPage" runat="server" CommandName="lastPage" OnCommand="JumpToButton" Text="末页" />
                    <asp:TextBox ID="PageBox" runat="server" ClientIDMode="Static" />
                    <asp:Button ID="RefreshButton" runat="server" ClientIDMode="Static" Text="刷新" OnClick="Button1_Click" />
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
