<%@ WebService Language="C#" CodeBehind="ScoreMgr.asmx.cs" Class="Web.ScoreMgr" %>
