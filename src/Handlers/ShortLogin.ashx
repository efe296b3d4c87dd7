<%@ WebHandler Language="C#" CodeBehind="ShortLogin.ashx.cs" Class="Web.Handlers.ShortLogin" %>
