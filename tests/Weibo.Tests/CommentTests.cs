/*
 * Drives a CommentForm for one seeded post through the shared server fixture. The constructor
 * opens the form and waits for the first three comment rows. Each test then focuses rows by index
 * or by a text fragment, uses the context menu or the form's controls, and checks both the list
 * text and what the fixture recorded. Dialogs are answered through dialogs.Answer and collected in
 * dialogs.Seen, which the last test compares in full, so the order of the steps in each test
 * matters.
 */
using System.Linq;
using System.Windows.Forms;
using Pellerio;
using StandIn;
using Xunit;

namespace Weibo.Tests
{
    public class CommentTests : ServerTest
    {
        /// <summary>
        /// These are set again for every fact, because xUnit builds a new instance per test, so
        /// each test starts with its own open form and list.
        /// </summary>
        private readonly Post post;
        private readonly CommentForm form;
        private readonly MSListView list;

        /// <summary>
        /// Waiting for three rows lets every test index rows 0 to 2 without racing the form's
        /// loading.
        /// </summary>
        public CommentTests()
        {
            post = Post("今天天气");
            form = new CommentForm(Mblog(post));
            form.Show();
            list = Ui.Find<MSListView>(form, "commentListView");
            Ui.WaitFor(() => list.Items.Count == 3);
        }

        /// <summary>
        /// Focuses the first row whose text contains the fragment. FindIndex gives -1 when no row
        /// matches, and that value goes straight to Ui.Focus.
        /// </summary>
        private void focus(string text)
        {
            Ui.Focus(list, Ui.Texts(list).ToList().FindIndex(t => t.Contains(text)));
        }

        [Fact]
        public void CommentsPageWithNestedRepliesAndOneEndMarker()
        {
            // After the first three rows, NextPageOnce is expected to grow the list to four rows,
            // and the fourth row carries the nested reply chain joined by //.
            Assert.StartsWith("小明： 明天也不错， 发表时间： ", Ui.Texts(list)[0]);
            Ui.Focus(list, 1);
            Assert.Equal(3, list.Items.Count);
            NextPageOnce(list, 4);
            Assert.StartsWith("小白:回复@小红:谢谢//小明:回复@小红:哈哈//小红： 写得好", Ui.Texts(list)[3]);
            // Focusing row 3 twice leaves the end marker as the last row. The count check after
            // focusing row 4 shows the list stays at five rows, so the marker is added only once.
            Ui.Focus(list, 3);
            Ui.Focus(list, 3);
            Assert.Equal("已经没有了...", Ui.Texts(list).Last());
            Ui.Focus(list, 4);
            Assert.Equal(5, list.Items.Count);
            form.Close();
        }

        [Fact]
        public void MenuOffersDeleteOnlyOnOwnComments()
        {
            // The test waits for a fourth row before reading the menu, so the focused comment is
            // in place when the menu is built.
            focus("我也觉得");
            Ui.WaitFor(() => list.Items.Count == 4);
            ContextMenuStrip menu = Ui.Menu(list);
            Assert.True(menu.Visible);
            // Menu item 1 is enabled on the signed-in user's own comment.
            Assert.True(menu.Items[1].Enabled);
            menu.Close();
            focus("明天也不错");
            // The menu is reopened on the other comment, and the earlier reference to the same
            // menu is checked again.
            Ui.Menu(list);
            // Item 1 is disabled on another user's comment, while item 0 stays enabled.
            Assert.False(menu.Items[1].Enabled);
            Assert.True(menu.Items[0].Enabled);
            menu.Close();
            form.Close();
        }

        [Fact]
        public void ReplyDeleteAndPostComment()
        {
            var text = Ui.Find<RichTextBox>(form);
            ContextMenuStrip menu = list.ContextMenuStrip;
            // Every dialog shown from here on is answered with Yes, which covers the delete
            // confirmation as well as the success messages.
            dialogs.Answer = f => f.DialogResult = DialogResult.Yes;
            {
                focus("明天也不错");
                text.Text = "好的";
                // Item 0 replies to the focused comment with the box text. The reply then appears
                // first in the list with the quoted chain, and the box is cleared.
                menu.Items[0].PerformClick();
                Ui.WaitFor(() => list.Items.Count == 3 && Ui.Texts(list)[0].StartsWith("小白:回复@小明:好的//小明： 明天也不错"));
                Assert.Equal("", text.Text);

                focus("我也觉得");
                // Item 1 deletes the focused comment after the Yes confirmation. The check on
                // post.comments shows it is gone on the server, not only from the list.
                menu.Items[1].PerformClick();
                Ui.WaitFor(() => !Ui.Texts(list).Any(t => t.Contains("我也觉得")));
                Assert.DoesNotContain(post.comments, c => c.text == "我也觉得");

                text.Text = "新评论";
                // With the checkbox set, the new comment is also posted as a repost, as the checks
                // on server.posts below show, and a successful post closes the form.
                Ui.Find<CheckBox>(form).Checked = true;
                Ui.Find<Button>(form).PerformClick();
                Ui.WaitFor(() => form.IsDisposed);
                // Seen must hold exactly these four dialogs, in the order they appeared: reply
                // result, delete prompt, delete result and post result.
                Assert.Equal(new[] { "MessageBoxForm|OK|回复评论成功！", "MessageBoxForm|删除评论|确定删除该评论吗？", "MessageBoxForm|OK|删除评论成功！", "MessageBoxForm|OK|发表评论成功！" }, dialogs.Seen);
            }
            Assert.Contains(post.comments, c => c.text == "新评论" && c.user == server.me);
            Assert.Contains(server.posts, p => p.repostOf == post && p.text == "新评论");
            // The reply request must carry, as reply=, the id of the comment that was focused.
            Assert.Contains(server.requests, r => r.StartsWith("POST /api/comments/reply ") && r.Contains("reply=" + post.comments.First(c => c.text == "明天也不错").id));
        }
    }
}
