<%@ WebHandler Language="C#" CodeBehind="Errors.ashx.cs" Class="Web.Errors" %>
