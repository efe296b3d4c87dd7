/*
 * Checks that the site serves the static files and handler output its pages point at, and that the
 * admin exam pages render the ids, selectors, script functions and method buttons their client
 * code calls. The second test inserts three exams straight into the database and renders the exam
 * list. It changes a site setting for one filtered postback, then restores the setting and deletes
 * the rows in a finally block, so later tests see neither. Assertions run only after that cleanup,
 * against the strings already captured.
 */
using System.IO;
using Xunit;
using static Tests.JudgeTests;
using static Tests.LoginTests;

namespace Tests
{
    /// <summary>The pages, scripts and pictures that the code sends the browser to, and the client functions that its pages call.</summary>
    public class PagesTests
    {
        [Fact]
        public void FilesTheCodePointsAtAreServed()
        {
            // Each path must answer with status 200. The response from Get starts with the status
            // code and a newline, so "200\n" also rules out codes such as 2001.
            foreach (var file in new[] { "login.htm", "default.htm", "centerLogin.html", "scripts/common.js", "scripts/lib/jquery.js", "images/judge_right.jpg", "images/judge_error.jpg", "images/judge_partialRight.jpg",
                "images/online.png", "images/offline.png", "images/ajax-loader(2).gif", "UserControl/images/leaf.gif", "UserControl/images/folder.gif", "UserControl/images/folder-open.gif" })
                Assert.StartsWith("200\n", SiteHost.Instance.Get(file));
            // With the query "jquery", Load.ashx writes two script tags. common.js comes first,
            // reached by a path relative to the lib folder, and jquery.js follows it.
            Assert.Contains("src=\"/scripts/lib/../common.js\"></script><script type=\"text/javascript\" src=\"/scripts/lib/jquery.js\"></script>", SiteHost.Instance.Get("Load.ashx", "jquery"));
            // The function is looked up in the file on disk under SiteHost.Root, not in a
            // response.
            Assert.Contains("function queryScores(sheetId, show)", File.ReadAllText(Path.Combine(SiteHost.Root, "scripts", "common.js")));
        }

        [Fact]
        public void PagesLoadJQueryAndDefineWhatTheirCodeCalls()
        {
            // Both dates lie far ahead, so the exam has not started. The next insert differs only
            // in name, end date and ExamState.
            var exam = Scalar("INSERT INTO \"Exams\" (\"ExamName\", \"ExamStartTime\", \"ExamEndTime\", \"ExamMode\", \"PaperType\", \"ExamState\", \"State\") VALUES ('页面考试', '2199-01-01', '2200-01-01', 0, 1, 0, 1) RETURNING \"Id\"");
            var creating = Scalar("INSERT INTO \"Exams\" (\"ExamName\", \"ExamStartTime\", \"ExamEndTime\", \"ExamMode\", \"PaperType\", \"ExamState\", \"State\") VALUES ('创建中的考试', '2199-01-01', '2199-06-01', 0, 1, 1, 1) RETURNING \"Id\"");
            // a row that cannot be formatted (no start time) between them leaves the rows after it formatted
            var unformatted = Scalar("INSERT INTO \"Exams\" (\"ExamName\", \"ExamEndTime\", \"ExamMode\", \"PaperType\", \"ExamState\", \"State\") VALUES ('无开始时间的考试', '2199-09-01', 0, 1, 0, 1) RETURNING \"Id\"");
            // The page is captured before the setting below is changed, so it shows the list as
            // the default setting renders it.
            var page = Page(Admin, "ExamMgr/ExamMgr.aspx");
            // another edition lists on a filter's change before any refresh
            SiteHost.Instance.Setting("ExamMgr/ExamMgr.aspx", "SystemInfo.Version", "Registered");
            string filtered;
            // Naming ExamStateSelect as __EVENTTARGET makes the server run the dropdown's change
            // handler with the value "Created". The page is fetched again first, so the postback
            // carries its current hidden state.
            try { filtered = PostBack(Admin, "ExamMgr/ExamMgr.aspx", Page(Admin, "ExamMgr/ExamMgr.aspx"), "__EVENTTARGET", "ExamStateSelect", "ExamStateSelect", "Created"); }
            finally
            {
                SiteHost.Instance.Setting("ExamMgr/ExamMgr.aspx", "SystemInfo.Version", "InternatedUnregistered");
                // The three ids are joined into one IN list, so one statement removes all three
                // rows, even when the postback throws.
                SiteHost.Scalar("DELETE FROM \"Exams\" WHERE \"Id\" IN (" + exam + ", " + creating + ", " + unformatted + ")");
            }
            Assert.Contains("页面考试", filtered);
            Assert.Contains("showExamCreateLoading();", page);
            // The open-exam link id carries the exam id followed by "_0".
            Assert.Contains("_openexam-" + exam + "_0\" href", page);
            Assert.Contains("<a id=\"exam" + exam + "\"", page);
            // This is the jQuery selector the page uses to find the open, close and exam links
            // built above.
            Assert.Contains("a[id*=\"openexam-\"], a[id*=\"closeexam-\"], a[id^=\"exam\"]", page);
            foreach (var f in new[] { "ShowExamInfo(id)", "InitAddExamShow(id, mode, callback)", "showErrMsg(id)", "openBigExam(roomId, id)", "showExamCreateLoading()" }) Assert.Contains("function " + f, page);

            var papers = Page(Admin, "CreateUniPaper.aspx");
            // Both pages must load jQuery through the handler checked in the first test, not from
            // a static path.
            foreach (var p in new[] { page, papers }) Assert.Contains("<script src=\"/Load.ashx?jquery\"></script>", p);
            Assert.Contains("function chooseSolution(radio)", papers);
            Assert.Contains("function showInfo(type, id)", papers);

            // The exam id travels in the query string and must come back in a hidden form field
            // named examid.
            var center = Page(Admin, "centerExamview.aspx?examid=" + exam);
            Assert.Contains("name=\"examid\" value=\"" + exam + "\"", center);
            // Each method is a submit button named "method", so the chosen action reaches the
            // server as that field's value.
            foreach (var m in new[] { "getcenterinfo", "download", "checkDownload", "import", "checkCanOpenExam", "ensureOpenExam", "ExportResultPackage", "checkResultPackage", "upload", "downLoadAccount", "downloadExamCenterExamInfo" })
                Assert.Contains("<button name=\"method\" value=\"" + m + "\">", center);
        }
    }
}
