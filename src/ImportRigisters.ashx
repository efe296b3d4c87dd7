<%@ WebHandler Language="C#" CodeBehind="ImportRigisters.ashx.cs" Class="Web.ImportRegisters" %>
