<%@ WebService Language="C#" CodeBehind="PublicPlat.asmx.cs" Class="Web.PublicPlat" %>
