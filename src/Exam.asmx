<%@ WebService Language="C#" CodeBehind="Exam.asmx.cs" Class="Web.Exam" %>
