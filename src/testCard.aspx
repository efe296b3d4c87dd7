<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="testCard.aspx.cs" Inherits="Web.testCard" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>准考证</title></head>
<body></body>
</html>
