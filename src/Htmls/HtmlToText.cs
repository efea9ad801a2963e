using System.Net;
using System.Text.RegularExpressions;

namespace Htmls
{
    /// <summary>
    /// Turns a post's HTML into plain text: a line break for each br, an image's alt text (the
    /// service's emoticons) in its place, other tags dropped and entities decoded.
    /// </summary>
    public class HtmlToText
    {
        public string Convert(string html)
        {
            if (html == null)
            {
                return "";
            }
            string text = Regex.Replace(html, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<img[^>]*?\balt\s*=\s*[""']([^""']*)[""'][^>]*>", "$1", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]+>", "", RegexOptions.Singleline);
            return WebUtility.HtmlDecode(text);
        }
    }
}
