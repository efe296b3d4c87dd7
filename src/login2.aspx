<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="login2.aspx.cs" Inherits="Web.login2" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>登录</title></head>
<body>
    <form method="post" action="login2.aspx">
        <input type="text" name="uname" />
        <input type="password" name="upass" />
        <select name="identity">
            <option value="1">科任老师</option>
            <option value="2">年级组长</option>
            <option value="3">校长</option>
        </select>
        <input type="submit" value="登录" />
    </form>
</body>
</html>
