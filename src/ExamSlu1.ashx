<%@ WebHandler Language="C#" CodeBehind="ExamSlu1.ashx.cs" Class="Web.ExamSlu1" %>
