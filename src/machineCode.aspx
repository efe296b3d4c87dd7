<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="machineCode.aspx.cs" Inherits="Web.machineCode" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>机器码</title></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="machineCodeLabel" runat="server" />
</form>
</body>
</html>
