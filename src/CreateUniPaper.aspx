<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CreateUniPaper.aspx.cs" Inherits="Web.CreateUniPaper" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>生成试卷</title></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:RadioButton ID="byPaperParam" runat="server" GroupName="by" Text="按组卷方案" Checked="true" />
        <asp:RadioButton ID="byFixedPaper" runat="server" GroupName="by" Text="按固定试卷" />
        <asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:GridView ID="SolutionList" runat="server" AutoGenerateColumns="false" OnPreRender="PaperParamList_PreRender">
                    <Columns><asp:BoundField HeaderText="选择" /></Columns>
                </asp:GridView>
                <asp:Button ID="RefreshBtn" runat="server" Text="刷新" OnClick="RefreshBtn_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
