<%@ WebService Language="C#" CodeBehind="Scheme.asmx.cs" Class="Web.Scheme" %>
