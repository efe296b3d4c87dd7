<%@ WebService Language="C#" CodeBehind="company.asmx.cs" Class="Web.company" %>
