<%@ WebService Language="C#" CodeBehind="Judge.cs" Class="Web.Judge" %>
