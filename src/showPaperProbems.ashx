<%@ WebHandler Language="C#" CodeBehind="showPaperProbems.ashx.cs" Class="Web.showPaperProbems" %>
