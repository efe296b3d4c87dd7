/*
 * Thin wrappers over ProblemContentHtmlHelper for question HTML. FixImageSrc passes the TempPath
 * app setting with every ~ removed, so ~/Temp/ becomes /Temp/; GetPrueText always passes false as
 * its second argument.
 */
using System;
using System.Configuration;
using BELDARIO.Exam.BLL;

namespace Web.Utility
{
    public static class HTMLHelper
    {
        public static string FixImageSrc(string input)
        {
            string tempPath = ConfigurationManager.AppSettings["TempPath"];
            
            return BELDARIO.Exam.BLL.ProblemContentHtmlHelper.FixImageSrc(input, tempPath.Replace("~",""));
        }
        public static string GetPrueText(string htmlStr)
        {
            return BELDARIO.Exam.BLL.ProblemContentHtmlHelper.GetPrueText(htmlStr, false);
        }

        public static string[] GetHtmlImageUrlList(string htmlText)
        {
            return BELDARIO.Exam.BLL.ProblemContentHtmlHelper.GetHtmlImageUrlList(htmlText);
        }
    }
}
