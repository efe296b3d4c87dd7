<%@ WebService Language="C#" CodeBehind="Watch.asmx.cs" Class="Web.Watch" %>
