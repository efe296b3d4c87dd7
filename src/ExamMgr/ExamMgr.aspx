<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ExamMgr.aspx.cs" Inherits="Web.ExamMgr.ExamMgr1" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>考务管理</title>
<script src="/Load.ashx?jquery"></script>
<script>function ShowPager(maxPage, page, rows) { document.getElementById('PageBox').value = page + '/' + rows; }
    function centerExamMode() { ['ExamModeSelect', 'ExamMgr_PaperTypeSelect'].forEach(function (id) { document.getElementById(id).style.display = 'none'; }); }
    var ashx = '/ExamMgrAshx.ashx', saved;
    function refresh() { $('#RefreshButton').click(); }
    function ShowExamInfo(id) { $.post(ashx, { method: 'getExamInfo', id: id }, function (d) { $('#ExamInfo').text(JSON.stringify(d.result, null, 1)); }, 'json'); }
    function showErrMsg(id) { $.post(ashx, { method: 'getErrMsg', examid: id }, function (d) { alert(d.msg); }, 'json'); }
    function openBigExam(roomId, id) { var psw = prompt('考试密码'); if (psw != null) $.post(ashx, { method: 'openBigExam', examid: id, psw: psw }, function (d) { alert(d.result); refresh(); }, 'json'); }
    function showExamCreateLoading() { setTimeout(refresh, 3000); }
    // The add/edit form (mode 1 exam, 2 exercise), filled from getExamInfo when id is given; callback runs once saved.
    function InitAddExamShow(id, mode, callback) {
        var f = $('#AddExam').show(), v = function (n, x) { f.find('[name=' + n + ']').val(x); };
        f[0].reset(); v('examid', id); v('examMode', mode - 1); saved = callback;
        $.post(ashx, { method: 'init_GradesList' }, function (d) { var n = d.result.names.split('/'); $('#Grade').html('<option></option>' + $.map(d.result.ids ? d.result.ids.split('/') : [], function (g, i) { return '<option value="' + g + '">' + n[i] + '</option>'; }).join('')); }, 'json');
        if (id) $.post(ashx, { method: 'getExamInfo', id: id }, function (d) {
            var e = d.result;
            v('name', e.examName); v('starttime', e.startTime); v('endtime', e.endTime); v('examtime', e.examLastTime); v('HandInMinTime', e.minHandInTime); v('LatestTime', e.latestEnterTime); v('note', e.note.replace(/＼/g, '\n'));
            v('solutionType', e.sluId ? 2 : 1); v('solutionId', e.sluId || $.map(e.paperInfo, function (p) { return p.paperId; }).join());
            v('classids', $.map(e.classInfo, function (c) { return c.class_id + '/'; }).join(''));
        }, 'json');
    }
    function showClasses(grade) { $.post(ashx, { method: 'init_ClassesList', gradeId: grade }, function (d) { var n = d.result.names.split('/'); $('#Classes').html($.map(d.result.ids ? d.result.ids.split('/') : [], function (c, i) { return '<option value="' + c + '">' + n[i] + '</option>'; }).join('')); }, 'json'); }
    function saveExam(f) { $.post(ashx, 'method=save&' + $(f).serialize(), function (d) { alert(d.result.msg || d.result); if (d.result.ok == 'true') { $(f).hide(); saved && saved(); } }, 'json'); return false; }
    // The row buttons the code names openexam-N, closeexam-N and examN (delete).
    $(document).on('click', 'a[id*="openexam-"], a[id*="closeexam-"], a[id^="exam"]', function () {
        var m = /(open|close)exam-(\d+)/.exec(this.id);
        if (m || confirm('删除该考试？')) $.post(ashx, { method: m ? m[1] : 'delete', id: m ? m[2] : this.id }, function (d) { alert(d.result); refresh(); }, 'json');
        return false;
    });</script></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Panel ID="ExamsList_ContentPanel" runat="server">
                    <asp:DropDownList ID="ExamStateSelect" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ExamStateSelect_SelectedIndexChanged">
                        <asp:ListItem Value="">全部状态</asp:ListItem>
                        <asp:ListItem Value="Created">已创建</asp:ListItem>
                        <asp:ListItem Value="Current">正在考试</asp:ListItem>
                        <asp:ListItem Value="Over">已结束</asp:ListItem>
                    </asp:DropDownList>
                    <asp:DropDownList ID="ExamModeSelect" runat="server" ClientIDMode="Static" AutoPostBack="true" OnSelectedIndexChanged="ExamModeSelect_SelectedIndexChanged">
                        <asp:ListItem Value="">全部方式</asp:ListItem>
                        <asp:ListItem Value="考试">班级考试</asp:ListItem>
                        <asp:ListItem Value="练习">练习</asp:ListItem>
                    </asp:DropDownList>
                    <asp:DropDownList ID="ExamMgr_PaperTypeSelect" runat="server" ClientIDMode="Static" AutoPostBack="true" OnSelectedIndexChanged="ExamModeSelect_SelectedIndexChanged">
                        <asp:ListItem Value="">全部组卷方式</asp:ListItem>
                        <asp:ListItem Value="A">固定试卷</asp:ListItem>
                        <asp:ListItem Value="B">组卷方案</asp:ListItem>
                    </asp:DropDownList>
                    <asp:DropDownList ID="SortOrderSelect" runat="server" AutoPostBack="true" OnSelectedIndexChanged="SortOrderSelect_SelectedIndexChanged">
                        <asp:ListItem Value="ByExamEndTime">按结束时间</asp:ListItem>
                        <asp:ListItem Value="ByExamStartTime">按开始时间</asp:ListItem>
                        <asp:ListItem Value="ByExamName">按名称</asp:ListItem>
                    </asp:DropDownList>
                    <asp:TextBox ID="SearchKeywords" runat="server" />
                    <asp:GridView ID="ExamList" runat="server" AutoGenerateColumns="false" OnPreRender="ExamList_PreRender" OnDataBound="ExamList_DataBound">
                        <Columns>
                            <asp:BoundField DataField="Id" HeaderText="序号" />
                            <asp:HyperLinkField DataTextField="ExamName" HeaderText="名称" />
                            <asp:BoundField HeaderText="来源" />
                            <asp:BoundField DataField="ExamStartTime" HeaderText="开始时间" />
                            <asp:BoundField DataField="ExamEndTime" HeaderText="结束时间" />
                            <asp:BoundField DataField="ExamMode" HeaderText="考试方式" />
                            <asp:BoundField DataField="PaperType" HeaderText="组卷方式" />
                            <asp:BoundField DataField="StudentCount" HeaderText="人数" />
                            <asp:BoundField DataField="ExamState" HeaderText="状态" />
                            <asp:TemplateField HeaderText="操作">
                                <ItemTemplate>
                                    <asp:LinkButton ID="OpenButton" runat="server" Visible="false" />
                                    <asp:LinkButton ID="EditButton" runat="server" Visible="false" Text="编辑" />
                                    <asp:LinkButton ID="CloseButton" runat="server" Visible="false" />
                                    <asp:LinkButton ID="DeleteButton" runat="server" Text="删除" />
                                    <asp:HyperLink ID="hyperLink" runat="server" Visible="false" />
                                </ItemTemplate>
                            </asp:TemplateField>
                        </Columns>
                    </asp:GridView>
                    <asp:LinkButton ID="FirstPage" runat="server" CommandName="firstPage" OnCommand="JumpToButton" Text="首页" />
                    <asp:LinkButton ID="PrePage" runat="server" CommandName="prePage" OnCommand="JumpToButton" Text="上一页" />
                    <asp:LinkButton ID="NextPage" runat="server" CommandName="nextPage" OnCommand="JumpToButton" Text="下一页" />
                    <asp:LinkButton ID="LastPage" runat="server" CommandName="lastPage" OnCommand="JumpToButton" Text="末页" />
                    <asp:TextBox ID="PageBox" runat="server" ClientIDMode="Static" />
                    <asp:Button ID="RefreshButton" runat="server" ClientIDMode="Static" Text="刷新" OnClick="Button1_Click" />
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
        <button type="button" onclick="InitAddExamShow('', 1, refresh)">创建考试</button>
        <button type="button" onclick="InitAddExamShow('', 2, refresh)">创建练习</button>
    </form>
    <pre id="ExamInfo"></pre>
    <form id="AddExam" style="display:none" onsubmit="return saveExam(this)">
        <input type="hidden" name="examid" /><input type="hidden" name="examMode" />
        名称 <input name="name" /> 开始 <input name="starttime" placeholder="2030-01-01 08:00" /> 结束 <input name="endtime" /> 时长(分钟) <input name="examtime" />
        最短交卷(分钟) <input name="HandInMinTime" value="0" /> 最晚进入(分钟) <input name="LatestTime" value="0" /><br />
        <select name="solutionType"><option value="1">固定试卷编号</option><option value="2">组卷方案编号</option></select> <input name="solutionId" placeholder="1,2" />
        <label><input type="checkbox" name="isRandomOrder" value="true" />随机顺序</label><br />
        年级 <select id="Grade" onchange="showClasses(this.value)"></select> 班级 <select id="Classes" multiple="multiple" onchange="$('#AddExam [name=classids]').val($.map($(this).val(), function (c) { return c + '/'; }).join(''))"></select>
        <input name="classids" placeholder="3/7/" /><br />
        说明 <textarea name="note"></textarea> <button>保存</button> <button type="button" onclick="$('#AddExam').hide()">取消</button>
    </form>
</body>
</html>
