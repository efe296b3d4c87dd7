<%@ Application Codebehind="Global.cs" Inherits="Web.Global" Language="C#" %>
