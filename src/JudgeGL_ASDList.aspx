<%@ Page Title="" Language="C#" MasterPageFile="~/Judge1.master" AutoEventWireup="true" CodeBehind="JudgeGL_ASDList.aspx.cs" Inherits="Web.JudgeGL_ASDList" %>
<%@ Register Src="~/UserControl/RoundFirstJudgeFinshedASD.ascx" TagPrefix="uc" TagName="RoundFirstJudgeFinshedASD" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:ScriptManagerProxy ID="ScriptManagerProxy1" runat="server" />
    <asp:Literal ID="Literal1" runat="server" />
    <asp:HyperLink ID="HyperLinkBack" runat="server" NavigateUrl="~/JudgeGL.aspx" Text="返回" />
    <uc:RoundFirstJudgeFinshedASD ID="RoundFirstJudgeFinshedASD1" runat="server" />
</asp:Content>
