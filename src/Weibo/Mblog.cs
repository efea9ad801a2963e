using System.Text.RegularExpressions;
using Htmls;

namespace Weibo
{
    /// <summary>
    /// A post. As a list item's Tag it is also the item's action.
    /// </summary>
    public class Mblog : BaseAction
    {
        public string id { get; set; }
        public string mid { get; set; }
        public string text { get; set; }

        public string plaintext
        {
            get
            {
                return Regex.Replace(new HtmlToText().Convert(text), "<[^>]+>", "", RegexOptions.Singleline);
            }
        }

        public string created_at { get; set; }
        public string source { get; set; }
        public User user { get; set; }
        public string comments_count { get; set; }
        public string reposts_count { get; set; }
        public string attitudes_count { get; set; }
        public PageInfo page_info { get; set; }

        /// <summary>
        /// A list item's text, as CardGroup shows a post: the author's remark, the text and the
        /// counts, with the tags stripped.
        /// </summary>
        public override string ToString()
        {
            string remark = string.IsNullOrEmpty(user?.remark) ? "" : "(" + user.remark + ")";
            string content = string.Format("{0}{1}， 评论：{2}， 转发：{3}， 点赞：{4}， 时间：{5}， 来自：{6}", remark, text, comments_count, reposts_count, attitudes_count, created_at, source);
            return Regex.Replace(content, "<[^>]+>", "");
        }
    }

    public class PageInfo : WeiboFeed.PageInfo
    {
        public string page_desc { get; set; }
    }
}
