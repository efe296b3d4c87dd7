<%@ WebHandler Language="C#" CodeBehind="probSave.ashx.cs" Class="Web.probSave" %>
