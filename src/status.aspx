<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="status.aspx.cs" Inherits="Web.status" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>在线用户</title></head>
<body>
    <form id="statusForm" runat="server">
        <table>
            <asp:Repeater ID="onlineList" runat="server">
                <ItemTemplate>
                    <tr>
                        <td class="user"><%# Eval("UserID") %></td>
                        <td><%# Eval("IP") %></td>
                        <td><%# Eval("LastActivityTime") %></td>
                        <td><a href="status.aspx?kick=<%# Eval("UserID") %>">踢出</a></td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
        </table>
    </form>
</body>
</html>
