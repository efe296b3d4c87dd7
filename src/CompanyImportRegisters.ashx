<%@ WebHandler Language="C#" CodeBehind="CompanyImportRegisters.ashx.cs" Class="Web.CompanyImportRegisters" %>
