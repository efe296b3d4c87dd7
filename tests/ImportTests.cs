/*
 * Tests user and organisation import. CSV files are posted to the upload handler or page as
 * hand-built multipart bodies, rows are corrected through the preview grid's postbacks, and the
 * tests assert on the rendered counts and the database. `Multipart`, `PostBack` and `Target` are
 * shared helpers, and `Multipart` and `PostBack` are also used by other test classes. Each test
 * changes the preview's edition setting, so the constructor and `Dispose` reset it around every
 * test.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so every test starts
    /// on the edition the constructor sets. Tests that switch to Standard or School are reset by
    /// `Dispose`.
    /// </summary>
    public class ImportTests : System.IDisposable
    {
        /// <summary>The preview's rules of an edition other than Standard (which Web.config ships) and Company.</summary>
        public ImportTests() { SiteHost.Instance.Setting("ImportUser/preview.aspx", "SystemInfo.Version", "普通"); }

        /// <summary>
        /// Runs even when a test's assertions fail, so a later test never inherits another test's
        /// edition.
        /// </summary>
        public void Dispose() { SiteHost.Instance.Setting("ImportUser/preview.aspx", "SystemInfo.Version", "InternatedUnregistered"); }

        /// <summary>
        /// Builds a multipart body with the fixed boundary `B`, so the caller must send the content
        /// type "multipart/form-data; boundary=B". `fields` holds name/value pairs written before
        /// the file part. An odd count throws `IndexOutOfRangeException` when the last name has no
        /// value.
        /// </summary>
        internal static byte[] Multipart(string field, string fileName, byte[] file, params string[] fields)
        {
            var body = new MemoryStream();
            // The encoding has no byte order mark, so nothing is written before the first
            // boundary.
            var w = new StreamWriter(body, new UTF8Encoding(false));
            for (int i = 0; i < fields.Length; i += 2)
                w.Write("--B\r\nContent-Disposition: form-data; name=\"" + fields[i] + "\"\r\n\r\n" + fields[i + 1] + "\r\n");
            w.Write("--B\r\nContent-Disposition: form-data; name=\"" + field + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            // The writer is flushed before the raw file bytes go straight into the stream, so the
            // part headers come before the file instead of after it.
            w.Flush();
            body.Write(file, 0, file.Length);
            // The file part ends with CRLF and the closing boundary `--B--`, then a second flush
            // pushes that text into `body` before `ToArray` reads it.
            w.Write("\r\n--B--\r\n");
            w.Flush();
            return body.ToArray();
        }

        /// <summary>
        /// Posts the page's form back with the given name/value pairs, sent as UTF-8 bytes of what
        /// `SiteHost.Form` returns.
        /// </summary>
        internal static string PostBack(string path, string page, params string[] fields)
        {
            return SiteHost.Instance.Browse(path, "", Encoding.UTF8.GetBytes(SiteHost.Form(page, fields)));
        }

        private static string Target(string page, string id, int n = 0)
        {
            // The page renders postback targets with `&#39;` for apostrophes. `[^&]*` keeps the
            // match inside one target name ending in `id`. `n` picks the n-th such link, so `n =
            // 4` is the fifth, and an index past the last match throws.
            return Regex.Matches(page, "__doPostBack\\(&#39;([^&]*" + id + ")&#39;")[n].Groups[1].Value;
        }

        /// <summary>Clicks the first edit link in the view filter shows and saves that row with number, name, gender, class, grade and school.</summary>
        private static string EditRow(string page, string filter, params string[] cells)
        {
            // Clicks the edit link while posting the chosen filter, so the row opened is the first
            // one that view lists.
            page = PostBack("ImportUser/preview.aspx", page, "__EVENTTARGET", Target(page, "LinkButton_Edit"), "DropDownList_Filter", filter);
            // Takes the first input named like "...$ctlNN$ctl00" and keeps it up to and including
            // the trailing "$ctl". The cells' inputs then follow as ctl00 to ctl04.
            var row = Regex.Match(page, "name=\"([^\"]+\\$ctl\\d+\\$ctl)00\"").Groups[1].Value;
            // The grade drop-down must already show the grade being saved, so a row whose grade
            // was not recognised fails here.
            Assert.Contains("<option selected=\"selected\" value=\"" + cells[4] + "\">", page);
            // The update is always posted with filter `3`, whatever filter opened the row. Taking
            // three characters off the prefix turns "...$ctl02$ctl" into "...$ctl02$", the parent
            // of `DropDownList1`, which carries the grade (`cells[4]`). The school (`cells[5]`)
            // goes in ctl04.
            return PostBack("ImportUser/preview.aspx", page, "__EVENTTARGET", Target(page, "LinkButton_Update"), "DropDownList_Filter", "3",
                row + "00", cells[0], row + "01", cells[1], row + "02", cells[2], row + "03", cells[3], row.Substring(0, row.Length - 3) + "DropDownList1", cells[4], row + "04", cells[5]);
        }

        [Fact]
        public void StudentsAreUploadedCheckedCorrectedAndImported()
        {
            // A fresh browser session keeps uploads and view state from other tests out of this
            // one.
            SiteHost.Instance.NewBrowser();
            // Five rows: S1002 has no name, S1003 appears twice with different names, and one
            // S1003 row gives its grade as `1`.
            var csv = "学号,姓名,性别,班级,年级\nS1001,张三,男,一班,初一\nS1002,,女,一班,初二\nS1003,王五,男,一班,1\nS1003,赵六,男,一班,初一\nS1004,钱四,女,二班,初二\n";
            // The handler answers the upload with a redirect, shown by the status text starting
            // with `302`.
            var up = SiteHost.Instance.Browse("ImportUser/UploadHandler.ashx", "", Multipart("file", "a.csv", Encoding.UTF8.GetBytes(csv)), "multipart/form-data; boundary=B");
            Assert.StartsWith("302", up);
            // The preview is opened by a fixed `fileid` rather than one read from the redirect.
            var page = SiteHost.Instance.Browse("ImportUser/preview.aspx", "fileid=F90484E1-6920-4B14-9C3D-BD3E8067F8F1");
            // Expects one error in the non-relation count and two in the relation count before any
            // corrections.
            Assert.Contains("<span id=\"nonrelation_error\">1个</span>", page);
            Assert.Contains("<span id=\"relation_error\">2个</span>", page);
            Assert.Contains("<span id=\"warn\">10个</span>", page);

            // Filter `1` lists three rows with edit links, one for each error row.
            page = PostBack("ImportUser/preview.aspx", page, "__EVENTTARGET", "DropDownList_Filter", "DropDownList_Filter", "1");
            Assert.Equal(3, Regex.Matches(page, "编辑").Count);
            // Giving S1002 the name 孙七 clears the non-relation count, which then shows `：)`
            // instead of a number.
            page = EditRow(page, "1", "S1002", "孙七", "女", "一班", "初二", "");
            Assert.Contains("<span id=\"nonrelation_error\">：)</span>", page);
            // The last row is in edit mode when the view shows only the two error rows.
            page = PostBack("ImportUser/preview.aspx", page, "__EVENTTARGET", Target(page, "LinkButton_Edit", 4), "DropDownList_Filter", "3");
            // Switching back to filter `1` after the last row was put in edit mode leaves two edit
            // links.
            page = PostBack("ImportUser/preview.aspx", page, "__EVENTTARGET", "DropDownList_Filter", "DropDownList_Filter", "1");
            Assert.Equal(2, Regex.Matches(page, "编辑").Count);

            // Import takes the three usable rows (S1001, S1002 and S1004) and marks each one
            // `（已导入）`. The warning count rises from 10 to 13.
            page = PostBack("ImportUser/preview.aspx", page, "__EVENTTARGET", "LinkButton_Import", "DropDownList_Filter", "3");
            Assert.Contains("成功导入3条数据", page);
            Assert.Equal(3, Regex.Matches(page, "（已导入）").Count);
            Assert.Contains("<span id=\"warn\">13个</span>", page);
            // Checks that the corrected name 孙七 was stored rather than the empty one from the
            // file.
            Assert.Equal(3L, SiteHost.Scalar("SELECT COUNT(*) FROM \"StudentUser\" WHERE \"PersonNumber\" IN ('S1001', 'S1002', 'S1004') AND \"RealName\" IN ('张三', '孙七', '钱四')"));
            // A second import finds no rows left to take.
            page = PostBack("ImportUser/preview.aspx", page, "__EVENTTARGET", "LinkButton_Import", "DropDownList_Filter", "3");
            Assert.Contains("未导入任何数据，因为没有可用数据", page);

            // Opens the second edit link, then deletes through the first delete link. That removes
            // 王五, so no text inputs stay open.
            page = PostBack("ImportUser/preview.aspx", page, "__EVENTTARGET", Target(page, "LinkButton_Edit", 1), "DropDownList_Filter", "3");
            page = PostBack("ImportUser/preview.aspx", page, "__EVENTTARGET", Target(page, "LinkButton_Delete"), "DropDownList_Filter", "3");
            Assert.DoesNotContain("type=\"text\"", page);
            Assert.DoesNotContain("王五", page);
            Assert.Contains("赵六", page);
            // With its duplicate gone, 赵六 becomes the one row that can still be imported.
            Assert.Contains("成功导入1条数据", PostBack("ImportUser/preview.aspx", page, "__EVENTTARGET", "LinkButton_Import", "DropDownList_Filter", "3"));
        }

        [Fact]
        public void StandardEditionGivesARowWithoutASchoolThisSitesOwnSchool()
        {
            // `Dispose` puts this edition back after the test.
            SiteHost.Instance.Setting("ImportUser/preview.aspx", "SystemInfo.Version", "Standard");
            SiteHost.Instance.NewBrowser();
            // This row has no school column, so the Standard edition fills in this site's own
            // school, shown as `本校`.
            SiteHost.Instance.Browse("ImportUser/UploadHandler.ashx", "", Multipart("file", "c.csv", Encoding.UTF8.GetBytes("学号,姓名,性别,班级,年级\nS3001,吴九,男,一班,初一\n")), "multipart/form-data; boundary=B");
            var page = SiteHost.Instance.Browse("ImportUser/preview.aspx", "fileid=F90484E1-6920-4B14-9C3D-BD3E8067F8F1");
            Assert.Contains(">本校<", page);

            // A school typed by its code shows its name, and keeps it when another cell of the row is edited later.
            SiteHost.Scalar("INSERT INTO \"ComGroup\" (\"Name\", \"Code\", \"Group_Flag\") VALUES ('四六中', 'X46', 1) RETURNING \"Id\"");
            // The school cell takes the code X46 of the `ComGroup` row inserted above, and the
            // grid shows that row's name instead.
            page = EditRow(page, "3", "S3001", "吴九", "男", "一班", "初一", "X46");
            Assert.Contains(">四六中<", page);
            // Saving the row again with the name in the school cell, and a changed student name,
            // still shows 四六中.
            Assert.Contains(">四六中<", EditRow(page, "3", "S3001", "吴十", "男", "一班", "初一", "四六中"));
        }

        [Fact]
        public void UploadPageHandsItsFileToThePreviewWhichRefusesRowsAlreadyInTheLibrary()
        {
            // Puts the student into the library first, so the uploaded row clashes on its number
            // and name.
            SiteHost.Scalar("INSERT INTO \"StudentUser\" (\"PersonNumber\", \"RealName\") VALUES ('S2001', '周八')");
            SiteHost.Instance.NewBrowser();
            var page = SiteHost.Instance.Browse("ImportUser/upload.aspx");
            // The upload page posts to itself, so its own hidden fields go with the file under the
            // field name `AjaxFileUpload1`.
            var up = Multipart("AjaxFileUpload1", "b.csv", Encoding.UTF8.GetBytes("S2001,周八,男,一班,初一\n"), SiteHost.Hidden(page));
            var moved = SiteHost.Instance.Browse("ImportUser/upload.aspx", "", up, "multipart/form-data; boundary=B");
            // The reply carries a `preview.aspx?` link with `&amp;` entities, which are decoded
            // before the query string is reused.
            var query = WebUtility.HtmlDecode(Regex.Match(moved, "preview.aspx\\?([^\"']+)").Groups[1].Value);
            Assert.Contains("fileid=", query);
            page = SiteHost.Instance.Browse("ImportUser/preview.aspx", query);
            // The one relation error is the clash with the row already in the library.
            Assert.Contains("<span id=\"relation_error\">1个</span>", page);
            page = PostBack("ImportUser/preview.aspx", page, "__EVENTTARGET", "LinkButton_Import", "DropDownList_Filter", "3");
            Assert.Contains("未导入任何数据，因为没有可用数据", page);

            // The school edition fills the school and 高一 needs no adjusting: the row's only flags are its number and name in the library.
            SiteHost.Instance.Setting("ImportUser/preview.aspx", "SystemInfo.Version", "School");
            // Goes through the handler this time, under the School edition set on the line above.
            SiteHost.Instance.Browse("ImportUser/UploadHandler.ashx", "", Multipart("file", "b.csv", Encoding.UTF8.GetBytes("S2001,周八,男,一班,高一\n")), "multipart/form-data; boundary=B");
            page = SiteHost.Instance.Browse("ImportUser/preview.aspx", "fileid=F90484E1-6920-4B14-9C3D-BD3E8067F8F1");
            Assert.Contains("未导入任何数据，因为没有可用数据", PostBack("ImportUser/preview.aspx", page, "__EVENTTARGET", "LinkButton_Import", "DropDownList_Filter", "3"));
        }

        [Fact]
        public void OrganisationsAreImportedFromExcelAndBadRowsReported()
        {
            // Builds an .xlsx file in memory with NPOI. The header row counts as sheet row 1 in
            // the messages checked below.
            var wb = new NPOI.XSSF.UserModel.XSSFWorkbook();
            var sheet = wb.CreateSheet();
            // Row 4 points to a parent code J99 that does not exist, row 5 has no name, and row 6
            // reuses the code J01.
            var rows = new[] { new[] { "名称", "代码", "上级代码" }, new[] { "教育局", "J01", "" }, new[] { "一中", "J0101", "J01" }, new[] { "二中", "J0102", "J99" }, new[] { "", "J0103", "J01" }, new[] { "重复", "J01", "" } };
            for (int i = 0; i < rows.Length; i++)
            {
                var row = sheet.CreateRow(i);
                for (int c = 0; c < 3; c++) row.CreateCell(c).SetCellValue(rows[i][c]);
            }
            var file = new MemoryStream();
            wb.Write(file);

            SiteHost.Instance.NewBrowser();
            var page = SiteHost.Instance.Browse("OrgImport.aspx");
            // `SiteHost.Hidden` is also given the button name and caption, so the post counts as a
            // click on `Button1`.
            page = SiteHost.Instance.Browse("OrgImport.aspx", "", Multipart("FileUpload1", "org.xlsx", file.ToArray(), SiteHost.Hidden(page, "Button1", "导入")), "multipart/form-data; boundary=B");
            // Bad rows are reported one by one, and only 教育局 and 一中 are imported, so the count is
            // 2.
            Assert.Contains("第4行：上级代码J99不存在<br/>第5行：名称和代码不能为空<br/>第6行：代码J01已存在<br/>导入2个组织", page);
            // 一中's parent resolves through code J01 to 教育局 in the same import, so a parent listed
            // earlier in the sheet can be referenced.
            Assert.Equal("教育局", SiteHost.Scalar("SELECT p.\"Name\" FROM \"ComGroup\" g JOIN \"ComGroup\" p ON p.\"Id\" = g.\"Parent_ID\" WHERE g.\"Code\" = 'J0101'"));
        }

        [Fact]
        public void UploadBoxRendersItsFileInput()
        {
            // Fetched with `Get`, whose reply starts with the status code.
            var page = SiteHost.Instance.Get("scripts/boxes/baseinfo_upload.aspx");
            Assert.StartsWith("200", page);
            // The file input is named `file`, the same field name the handler uploads above use.
            Assert.Matches("<div id=\"form\">\\s*<input type=\"file\" name=\"file\"", page);
        }
    }
}
