<%@ Page Title="" Language="C#" MasterPageFile="~/JudgeManage/JudgeManage.Master" AutoEventWireup="true" CodeBehind="JudgeManageProficientProgress.aspx.cs" Inherits="Web.JudgeManageProficientProgress" %>
<%@ Register Src="~/UserControl/AmbiguousDetailForProficient.ascx" TagPrefix="uc" TagName="AmbiguousDetailForProficient" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:HyperLink ID="hyperLnk_back" runat="server" Text="返回" />
    <asp:HyperLink ID="HyperLinkWholeProgress" runat="server" Text="总体进度" />
    <asp:HyperLink ID="HyperLinkJGroupProgress" runat="server" Text="评卷组进度" />
    <uc:AmbiguousDetailForProficient ID="AmbiguousDetailForProficient1" runat="server" />
</asp:Content>
