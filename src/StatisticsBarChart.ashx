<%@ WebHandler Language="C#" CodeBehind="StatisticsBarChart.ashx.cs" Class="Web.StatisticsBarChart" %>
