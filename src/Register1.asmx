<%@ WebService Language="C#" CodeBehind="Register1.cs" Class="Web.Register1" %>
