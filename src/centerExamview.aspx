<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="centerExamview.aspx.cs" Inherits="Web.centerExamView" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>考点</title></head>
<body>
<form id="form1" runat="server">

</form>
</body>
</html>
