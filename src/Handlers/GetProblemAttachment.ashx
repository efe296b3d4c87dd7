<%@ WebHandler Language="C#" CodeBehind="GetProblemAttachment.ashx.cs" Class="Web.Handlers.GetProblemAttachment" %>
