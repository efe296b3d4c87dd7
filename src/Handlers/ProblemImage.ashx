<%@ WebHandler Language="C#" CodeBehind="ProblemImage.ashx.cs" Class="Web.Handlers.ProblemImage" %>
