<%@ WebService Language="C#" CodeBehind="Web.asmx.cs" Class="Web.User" %>
