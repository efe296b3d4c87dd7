<%@ WebService Language="C#" CodeBehind="paperAnalysis.asmx.cs" Class="Web.paperAnalysis" %>
