<%@ WebHandler Language="C#" CodeBehind="JudgeSet.aspx.cs" Class="Web.JudgeSetHandler" %>
