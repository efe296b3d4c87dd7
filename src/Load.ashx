<%@ WebHandler Language="C#" CodeBehind="Load.ashx.cs" Class="Web.Load" %>
