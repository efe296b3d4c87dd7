<%@ WebHandler Language="C#" Class="Web.ImportUser.UploadHandler" %>
