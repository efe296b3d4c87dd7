<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="RegionGroupTree.ascx.cs" Inherits="Web.UserControl.RegionGroupTree" %>
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
    <ContentTemplate>
        <asp:TreeView ID="RegionGroupTreeView" runat="server" OnSelectedNodeChanged="RegionGroupTreeView_SelectedNodeChanged" />
    </ContentTemplate>
</asp:UpdatePanel>
