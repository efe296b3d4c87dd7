<%@ Page Title="" Language="C#" MasterPageFile="~/Judge1.master" AutoEventWireup="true" CodeBehind="JudgeGL_progress.aspx.cs" Inherits="Web.JudgeGL_progress" %>
<%@ Register Src="~/UserControl/RoundFirstJudgeProgress.ascx" TagPrefix="uc" TagName="RoundFirstJudgeProgress" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:Literal ID="Literal1" runat="server" />
    <asp:HyperLink ID="HyperLinkBack" runat="server" NavigateUrl="~/JudgeGL.aspx" Text="返回" />
    <uc:RoundFirstJudgeProgress ID="RoundFirstJudgeProgress1" runat="server" />
</asp:Content>
