<%@ WebHandler Language="C#" CodeBehind="GetKpTree.ashx.cs" Class="Web.Handlers.GetKpTree" %>
