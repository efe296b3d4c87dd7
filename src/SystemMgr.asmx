<%@ WebService Language="C#" CodeBehind="SystemMgr.asmx.cs" Class="Web.SystemMgr" %>
