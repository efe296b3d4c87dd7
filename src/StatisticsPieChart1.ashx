<%@ WebHandler Language="C#" CodeBehind="StatisticsPieChart1.ashx.cs" Class="Web.StatisticsPieChart1" %>
