<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="centerExamview.aspx.cs" Inherits="Web.centerExamView" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>考点</title></head>
<body>
<form id="form1" runat="server">

</form>
<%-- Each button calls centerExamview.ashx's method of its value for this exam; the answer (or the file) comes into the frame below. --%>
<form action="/centerExamview.ashx" method="post" target="answer">
    <input type="hidden" name="examid" value="<%: Request.QueryString["examid"] %>" />
    考场 <input name="roomid" /> 考试包大小 <input name="totalSize" value="0" /> 考试包文件 <input name="filename" /> 考试包名 <input name="packageName" /> 考点 <input name="examCenterId" />
    <select name="keep"><option value="true">继续传输</option><option value="false">暂停传输</option></select>
    <select name="isStudent"><option value="false">考场管理员及监考账号</option><option value="true">考生分配信息</option></select><br />
    <button name="method" value="getcenterinfo">考点信息</button>
    <button name="method" value="download">下载考试包</button>
    <button name="method" value="checkDownload">下载进度</button>
    <button name="method" value="import">导入考试包</button>
    <button name="method" value="checkCanOpenExam">能否开考</button>
    <button name="method" value="ensureOpenExam">确认开考</button>
    <button name="method" value="ExportResultPackage">生成结果包</button>
    <button name="method" value="checkResultPackage">结果包状态</button>
    <button name="method" value="upload">上传结果包</button>
    <button name="method" value="downLoadAccount">下载账号</button>
    <button name="method" value="downloadExamCenterExamInfo">下载考点考务信息</button>
    <a href="/centerLogin.html?old=/centerExamView.aspx?examid=<%: Request.QueryString["examid"] %>">登录中心</a>
</form>
<iframe name="answer"></iframe>
</body>
</html>
