<%@ WebService Language="C#" CodeBehind="audit.asmx.cs" Class="Web.audit" %>
