<%@ WebHandler Language="C#" CodeBehind="SaveExAttachment.ashx.cs" Class="Web.Handlers.SaveExAttachment" %>
