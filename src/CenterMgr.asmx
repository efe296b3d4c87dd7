<%@ WebService Language="C#" CodeBehind="CenterMgr.asmx.cs" Class="Web.CenterMgr" %>
