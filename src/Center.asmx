<%@ WebService Language="C#" CodeBehind="Center.asmx.cs" Class="Web.Center" %>
