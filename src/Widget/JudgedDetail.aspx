<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="JudgedDetail.aspx.cs" Inherits="Web.Widget.JudgedDetail" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>争议详情</title></head>
<body>
    <form id="form1" runat="server">
        <asp:ListView ID="ListView1" runat="server">
            <LayoutTemplate><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></LayoutTemplate>
            <ItemTemplate>
                初评分数：<%# Eval("AdoptedDiffSource") %> 组长复评：<%# Eval("FirstReviewScore") %> 专家终评：<%# Eval("SpecialisticScore") %> 最终得分：<%# Eval("FinalScore") %>
            </ItemTemplate>
        </asp:ListView>
    </form>
</body>
</html>
