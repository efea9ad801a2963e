/*
 * Unit checks for the model layer with no server or form: HTML to plain text, the display strings
 * of cards, comments and reposts, the CommonFunctions helpers, and ShortcutCreator writing through
 * the shell shortcut object. Each test builds its input inline, so the tests do not depend on each
 * other.
 */
using System.IO;
using Htmls;
using Newtonsoft.Json;
using Pellerio;
using WeiboFeed;
using Xunit;

namespace Weibo.Tests
{
    public class ModelTests
    {
        [Fact]
        public void HtmlToTextKeepsLineBreaksEmoticonsAndEntities()
        {
            // Images become their alt text, br becomes a newline, other tags are dropped and
            // entities are decoded. Null gives an empty string.
            string html = "天气<img alt=\"[太开心]\" src=\"/f.png\"><br/>走<a href=\"x\">走</a> &amp; &lt;玩&gt;";
            Assert.Equal("天气[太开心]\n走走 & <玩>", new HtmlToText().Convert(html));
            Assert.Equal("", new HtmlToText().Convert(null));
        }

        [Fact]
        public void CardGroupShowsRemarkRepostAndCounts()
        {
            // A card with a user remark and a nested card is shown as a repost with the remark in
            // parentheses, followed by counts, time and source. Clearing both leaves the plain
            // text and the counts.
            var card = JsonConvert.DeserializeObject<CardGroup>("{\"text\":\"<b>好</b>\",\"user\":{\"remark\":\"明明\"},\"comments_count\":1,\"reposts_count\":2,\"attitudes_count\":3,\"created_at\":\"t\",\"source\":\"s\",\"card\":{\"page_title\":\"@红\",\"page_desc\":\"原文\"}}");
            Assert.Equal("[转发](明明)好 - [原文]@红：原文， 评论：1， 转发：2， 点赞：3， 时间：t， 来自：s", card.ToString());
            card.user.remark = "";
            card.card = null;
            Assert.StartsWith("好， 评论", card.ToString());
        }

        [Fact]
        public void CommentAndRepostTextArePlain()
        {
            // A comment with a stream URL gets a video prefix, and the quoted status is appended
            // after //@ with its author. Without a user, the fixed unknown-user name is shown
            // instead.
            var comment = JsonConvert.DeserializeObject<MblogComment>("{\"text\":\"赞<br>\",\"status\":{\"text\":\"原<i>文</i>\",\"user\":{\"screen_name\":\"红\"}},\"page_info\":{\"media_info\":{\"stream_url\":\"u\"}}}");
            Assert.Equal("[视频]赞\n //@红：原文", comment.ToString());
            comment.status.user = null;
            comment.page_info = null;
            Assert.Equal("赞\n //@未知用户：原文", comment.ToString());
            Assert.Equal("a[哈哈]", new RetweetedStatus { text = "a<img alt='[哈哈]'>" }.plaintext);
        }

        [Fact]
        public void CommonFunctions()
        {
            // base64Encode with false decodes, and text that is not valid base64 comes back
            // unchanged.
            Assert.Equal("中文", Pellerio.CommonFunctions.base64Encode(Pellerio.CommonFunctions.base64Encode("中文"), false));
            Assert.Equal("not base64!", Pellerio.CommonFunctions.base64Encode("not base64!", false));
            Assert.True(Pellerio.CommonFunctions.checkArgs("b", new[] { "a", "b" }));
            Assert.False(Pellerio.CommonFunctions.checkArgs("c", new[] { "a", "b" }));
            // trimJson keeps everything from the first brace to the end, including the closing
            // parenthesis, and returns an empty string when there is no brace.
            Assert.Equal("{\"a\":1})", Pellerio.CommonFunctions.trimJson("cb({\"a\":1})"));
            Assert.Equal("", Pellerio.CommonFunctions.trimJson("none"));
            // Characters that are not allowed in file names are removed.
            Assert.Equal("abc.txt", Pellerio.CommonFunctions.filterFileName("a/b:c?.txt"));
            // One day after the epoch is 86400 seconds, and timestampToDateTime counts from the
            // epoch in local time.
            Assert.Equal(86400, Pellerio.CommonFunctions.GetTimeStamp(new System.DateTime(1970, 1, 2)));
            Assert.Equal(new System.DateTime(1970, 1, 1).ToLocalTime().AddSeconds(90), Pellerio.CommonFunctions.timestampToDateTime(90));
        }

        [Fact]
        public void ShortcutIsSavedWhereAsked()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The shortcut is written as the given name plus .lnk in a folder that did not exist
            // yet. Its working directory is the target's folder and its icon is the target itself.
            ShortcutCreator.CreateShortcut(folder, "微博", "/opt/weibo/Weibo.exe", "说明");
            string saved = File.ReadAllText(Path.Combine(folder, "微博.lnk"));
            Assert.Contains("TargetPath=/opt/weibo/Weibo.exe", saved);
            Assert.Contains("WorkingDirectory=/opt/weibo", saved);
            Assert.Contains("IconLocation=/opt/weibo/Weibo.exe", saved);
            Directory.Delete(folder, true);
        }
    }
}
