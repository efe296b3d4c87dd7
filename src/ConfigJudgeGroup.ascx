<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="ConfigJudgeGroup.ascx.cs" Inherits="Web.ConfigJudgeGroup" %>
组名：<asp:TextBox ID="TextBox1" runat="server" />
<asp:Literal ID="Literal1" runat="server" />
<asp:HiddenField ID="HiddenField_ExamID" runat="server" />
