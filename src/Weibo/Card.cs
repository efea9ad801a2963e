/*
 * CardGroup turns one feed entry into a single readable line with repost details, counts, time and
 * source, with HTML tags stripped. Card adds nothing to PageInfo.
 */
using System;
using System.Text.RegularExpressions;

namespace Weibo
{
    public class CardGroup:Mblog
    {
        public override string ToString()
        {
            // Only an empty remark is skipped, so a null remark still produces "()".
            string content = string.Format("{0}{1}", user.remark != "" ? "(" + user.remark + ")" : "", text);
            if (card != null)
            {
                content = string.Format("[转发]{0} - [原文]{1}：{2}", content, card.page_title, card.page_desc);
            }
            content += string.Format("， 评论：{0}， 转发：{1}， 点赞：{2}， 时间：{3}， 来自：{4}", comments_count, reposts_count, attitudes_count, created_at, source);
            // Strips anything shaped like a tag; for example "<a href=x>@abc</a> hi" becomes "@abc
            // hi".
            content = Regex.Replace(content, "<[^>]+>", @"");
            return content;
        }
        public int card_type
        {
            get;
            set;
        }
        public Mblog mblog
        {
            get;
            set;
        }

        public Card card
        {
            get;
            set;
        }
    }
    public class Card : PageInfo
    {
      

    }
}
