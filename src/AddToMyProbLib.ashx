<%@ WebHandler Language="C#" CodeBehind="AddToMyProbLib.ashx.cs" Class="Web.AddToMyProbLib" %>
