<%@ WebHandler Language="C#" CodeBehind="SubScore.ashx.cs" Class="Web.Handlers.SubScore" %>
