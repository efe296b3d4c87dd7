<%@ WebHandler Language="C#" CodeBehind="ExportAdmins.ashx.cs" Class="Web.Handlers.ExportAdmins" %>
