<%@ WebHandler Language="C#" CodeBehind="ExamMgrAshx.ashx.cs" Class="Web.ExamMgrAshx" %>
