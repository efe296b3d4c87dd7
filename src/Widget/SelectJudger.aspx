<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SelectJudger.aspx.cs" Inherits="Web.Widget.SelectJudger" %>
<%@ Register Src="~/UserControl/SelectUserByRegionGroupControl.ascx" TagPrefix="uc" TagName="SelectUser" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>选择教师</title></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <uc:SelectUser ID="SelectUser1" runat="server" />
    </form>
</body>
</html>
