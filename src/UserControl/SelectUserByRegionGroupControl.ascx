<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="SelectUserByRegionGroupControl.ascx.cs" Inherits="Web.UserControl.SelectUserByRegionGroupControl" %>
<%@ Register Src="~/UserControl/RegionGroupTree.ascx" TagPrefix="uc" TagName="RegionGroupTree" %>
<uc:RegionGroupTree ID="RegionGroupTree1" runat="server" />
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
    <ContentTemplate>
        <asp:ListBox ID="teacherList" runat="server" SelectionMode="Multiple" />
        <asp:Button ID="btnAdd" runat="server" Text="添加" OnClick="btnAdd_Click" />
        <asp:Button ID="btnDelete" runat="server" Text="移除" OnClick="btnDelete_Click" />
    </ContentTemplate>
</asp:UpdatePanel>
<asp:UpdatePanel ID="UpdatePanel2" runat="server">
    <ContentTemplate>
        <asp:ListBox ID="selectedTeacherList" runat="server" SelectionMode="Multiple" />
    </ContentTemplate>
</asp:UpdatePanel>
