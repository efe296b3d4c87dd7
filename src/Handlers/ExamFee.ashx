<%@ WebHandler Language="C#" CodeBehind="ExamFee.ashx.cs" Class="Web.Handlers.ExamFee" %>
