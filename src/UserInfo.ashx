<%@ WebHandler Language="C#" CodeBehind="UserInfo.ashx.cs" Class="Web.UserInfo" %>
