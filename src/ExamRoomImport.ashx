<%@ WebHandler Language="C#" CodeBehind="ExamRoomImport.ashx.cs" Class="Web.ExamRoomImport" %>
