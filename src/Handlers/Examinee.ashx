<%@ WebHandler Language="C#" CodeBehind="Examinee.ashx.cs" Class="Web.Handlers.Examinee" %>
