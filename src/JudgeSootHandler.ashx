<%@ WebHandler Language="C#" CodeBehind="JudgeSootHandler.ashx.cs" Class="Web.JudgeScoreHandler" %>
