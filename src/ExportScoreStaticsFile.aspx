<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ExportScoreStaticsFile.aspx.cs" Inherits="Web.ExportScoreStaticsFile" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>质量分析</title></head>
<body><form id="form1" runat="server"></form></body>
</html>
