/*
 * Starts the site through SiteHost and fetches the version page. It then checks what application
 * start leaves behind: version spans, the version.txt text, the working folders under
 * SiteHost.Root, and seeded rows for the admin account, the current academic year and the problem
 * types.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class StartupTests
    {
        [Fact]
        public void ApplicationStartPreparesDatabaseFoldersAndVersion()
        {
            var page = SiteHost.Instance.Get("showVersion.aspx");

            Assert.StartsWith("200", page);
            // The page must hold exactly six spans whose id ends in Version, each containing a
            // four-part dotted number.
            Assert.Equal(6, Regex.Matches(page, @"<span id=""\w+Version"">\d+\.\d+\.\d+\.\d+</span>").Count);
            Assert.Equal("版本： 1.0.0101.000", File.ReadAllText(Path.Combine(SiteHost.Root, "version.txt")));
            foreach (var dir in new[] { "DBBackup", "packages/exam", "packages/result", "temp", "answerFiles" })
                Assert.True(Directory.Exists(Path.Combine(SiteHost.Root, dir)), dir);
            Assert.Equal(1L, SiteHost.Scalar("SELECT COUNT(*) FROM \"UserInfo\" WHERE \"UserName\" = 'admin' AND \"Password\" = md5('123456')"));
            Assert.Equal(1L, SiteHost.Scalar("SELECT COUNT(*) FROM \"AcademicYear\" WHERE \"IsCurrent\""));
            Assert.True((long)SiteHost.Scalar("SELECT COUNT(*) FROM \"ProblemType\"") > 0);
        }
    }
}
