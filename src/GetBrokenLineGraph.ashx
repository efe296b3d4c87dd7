<%@ WebHandler Language="C#" CodeBehind="GetBrokenLineGraph.ashx.cs" Class="Web.GetBrokenLineGraph" %>
