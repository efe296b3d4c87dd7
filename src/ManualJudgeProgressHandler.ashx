<%@ WebHandler Language="C#" CodeBehind="ManualJudgeProgressHandler.ashx.cs" Class="Web.ManualJudgeProgressHandler" %>
