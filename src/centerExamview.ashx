<%@ WebHandler Language="C#" CodeBehind="centerExamview.ashx.cs" Class="Web.centerExamview" %>
