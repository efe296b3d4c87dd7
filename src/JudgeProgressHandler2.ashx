<%@ WebHandler Language="C#" CodeBehind="JudgeProgressHandler2.ashx.cs" Class="Web.JudgeProgressHandler2" %>
