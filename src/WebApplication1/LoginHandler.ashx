<%@ WebHandler Language="C#" CodeBehind="LoginHandler.ashx.cs" Class="WebApplication1.LoginHandler" %>
