<%@ WebHandler Language="C#" CodeBehind="ImportUser.ashx.cs" Class="Web.Handlers.ImportUser" %>
