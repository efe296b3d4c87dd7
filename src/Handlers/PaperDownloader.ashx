<%@ WebHandler Language="C#" CodeBehind="PaperDownloader.ashx.cs" Class="Web.Handlers.PaperDownloader" %>
