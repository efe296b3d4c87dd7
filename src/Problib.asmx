<%@ WebService Language="C#" CodeBehind="Problib.asmx.cs" Class="Web.Problib" %>
