<%@ WebHandler Language="C#" CodeBehind="StopJudgeHandler.ashx.cs" Class="Web.StopJudgeHandler" %>
