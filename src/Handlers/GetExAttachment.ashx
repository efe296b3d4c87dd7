<%@ WebHandler Language="C#" CodeBehind="GetExAttachment.ashx.cs" Class="Web.Handlers.GetExAttachment" %>
