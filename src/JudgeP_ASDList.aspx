<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="JudgeP_ASDList.aspx.cs" Inherits="Web.JudgeP_ASDList" %>
<%@ Register Src="~/UserControl/AmbiguousDetailForProficient.ascx" TagPrefix="uc" TagName="AmbiguousDetailForProficient" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><meta charset="utf-8" /><title>专家处理争议</title></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Literal ID="Literal1" runat="server" />
        <asp:HyperLink ID="HyperLinkBack" runat="server" NavigateUrl="~/JudgeP.aspx" Text="返回" />
        <uc:AmbiguousDetailForProficient ID="AmbiguousDetailForProficient1" runat="server" />
    </form>
</body>
</html>
