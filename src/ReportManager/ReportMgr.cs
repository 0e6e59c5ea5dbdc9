using System.Text.RegularExpressions;

namespace ReportManager
{
    public static class ReportMgr
    {
        /// <summary>
        /// Points every PNG image source of the page into subDir/.
        /// </summary>
        public static string AlterLogoPath(string subDir, string html)
        {
            return Regex.Replace(html, @"(src\s*=\s*[""']?)[^""'\s>]*?([^/\\""'\s>]+\.png)",
                                 "${1}" + subDir + "/${2}", RegexOptions.IgnoreCase);
        }
    }
}
