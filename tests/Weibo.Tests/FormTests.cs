/*
 * Checks SendForm's posting and refusals, and ContentForm's plain text and link list, against the
 * shared server fixture. The submit tests read the dialogs collected in dialogs.Seen and the posts
 * the server stored.
 */
using System.Linq;
using System.Windows.Forms;
using Pellerio;
using StandIn;
using Xunit;

namespace Weibo.Tests
{
    public class FormTests : ServerTest
    {
        [Fact]
        public void SendFormPostsWithVisibilityAndRefusesEmptyText()
        {
            var form = new SendForm(MainForm.myUserInfo.st);
            form.Show();
            var submit = Ui.Find<Button>(form, "submitButton");
            {
                // A click before any text is entered shows the empty-text warning and leaves the
                // form open, so the second click is the one that posts.
                submit.PerformClick();
                Ui.Find<RichTextBox>(form).Text = "新微博 <测试>";
                // Visibility index 1 is expected to be stored as visible 6, and the angle brackets
                // reach the server as entities.
                Ui.Find<ComboBox>(form).SelectedIndex = 1;
                submit.PerformClick();
                Ui.WaitFor(() => form.IsDisposed);
                Assert.Equal(new[] { "MessageBoxForm|提示|正文内容不能为空！", "MessageBoxForm|OK|发布微博成功！" }, dialogs.Seen);
            }
            Assert.True(form.result);
            Post post = server.posts.Last();
            Assert.Equal("新微博 &lt;测试&gt;", post.text);
            Assert.Equal(6, post.visible);
        }

        [Fact]
        public void WriteWithWrongStIsRefused()
        {
            // An st the server rejects shows the failure box and keeps the form open, and nothing
            // is stored.
            var form = new SendForm("wrong");
            form.Show();
            Ui.Find<RichTextBox>(form).Text = "不会发出";
            {
                Ui.Find<Button>(form, "submitButton").PerformClick();
                Ui.WaitFor(() => dialogs.Seen.Count == 1);
                Assert.Equal("MessageBoxForm|抱歉|发布微博失败！", dialogs.Seen[0]);
            }
            Assert.False(form.IsDisposed);
            Assert.DoesNotContain(server.posts, p => p.text == "不会发出");
            form.Close();
        }

        [Fact]
        public void ContentFormShowsPlainTextAndLinks()
        {
            Post post = Post("推荐两个网站");
            // The post's HTML is shown as plain text in the box. The link list starts with the
            // given source address, followed by each link in the text, with its URL in subitem 1.
            var form = new ContentForm("小红", post.text, true, false, "https://m.weibo.cn/detail/1");
            Assert.Equal("推荐两个网站：例子一 和 例子二 & 更多", Ui.Find<RichTextBox>(form).Text);
            var links = Ui.Find<MSListView>(form);
            Assert.Equal(new[] { "原文地址", "例子一", "例子二" }, Ui.Texts(links));
            Assert.Equal(new[] { "https://m.weibo.cn/detail/1", "https://example.com/a", "https://example.org/b" }, links.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
            form.Dispose();
        }
    }
}
