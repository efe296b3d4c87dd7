<%@ WebHandler Language="C#" CodeBehind="studentsImport.ashx.cs" Class="Web.studentsImport" %>
