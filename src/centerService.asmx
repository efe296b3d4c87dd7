<%@ WebService Language="C#" CodeBehind="CenterService.asmx.cs" Class="Web.CenterService" %>
