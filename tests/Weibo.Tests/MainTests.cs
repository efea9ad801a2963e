/*
 * Runs MainForm against the shared server fixture. SignInTests starts without a stored cookie and
 * checks that the typed cookie and the st derived from it are saved. MainTests opens the form
 * signed in and waits for the eight entry rows. It then walks into timelines with enter, which
 * focuses a row, presses Return and waits until the list has the expected AccessibleName and a new
 * first row. Back pops the list history, F5 reloads the current page, and the context menu opens
 * forms that dialogs.Answer records and closes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Pellerio;
using StandIn;
using Xunit;

namespace Weibo.Tests
{
    public class SignInTests : ServerTest
    {
        /// <summary>
        /// With base(false), the form asks for a cookie through the login InputBox, as the first
        /// check shows.
        /// </summary>
        public SignInTests() : base(false)
        {
        }

        [Fact]
        public void WithoutCookieAsksForItAndKeepsItWithItsSt()
        {
            // The only dialog is answered by typing the cookie into it.
            dialogs.Answer = f => Ui.Fill(f, "SUB=new");
            var form = new MainForm();
            form.Show();
            var list = Ui.Find<MSListView>(form);
            Ui.WaitFor(() => list.Items.Count == 8);
            Assert.Equal(new[] { "InputBox|登录|" }, dialogs.Seen);
            // The cookie and the st the server derives from it end up both in the registry and in
            // myUserInfo.
            Assert.Equal("SUB=new", MainForm.regedit.ReadRegeditKeyToString("cookie"));
            Assert.Equal(StandInServer.stOf("SUB=new"), MainForm.regedit.ReadRegeditKeyToString("st"));
            Assert.Equal(StandInServer.stOf("SUB=new"), MainForm.myUserInfo.st);
            Assert.Equal("小白", MainForm.myUserInfo.data.user.screen_name);
            form.Close();
        }
    }

    public class MainTests : ServerTest
    {
        /// <summary>
        /// The field initializer builds the form, so it already exists when the constructor body
        /// clears myUserInfo and shows it.
        /// </summary>
        private readonly MainForm form = new MainForm();
        private readonly MSListView list;

        public MainTests()
        {
            MainForm.myUserInfo = null;
            form.Show();
            list = Ui.Find<MSListView>(form);
            // On a signed-in start, no dialog may appear.
            Ui.WaitFor(() => list.Items.Count == 8);
            Assert.Empty(dialogs.Seen);
            Assert.Equal(new[] { "首页", "我的微博", "提到我的", "写微博", "同学", "同事", "热门", "视频" }, Ui.Texts(list));
        }

        /// <summary>
        /// Closes the form before the fixture is torn down.
        /// </summary>
        public override void Dispose()
        {
            form.Close();
            base.Dispose();
        }

        /// <summary>
        /// Enter on the entry that starts with text, then waits for the list it opens.
        /// </summary>
        private void enter(string text, string listName)
        {
            // The old first row tells a reloaded list from the current one. This matters when
            // paging inside the same timeline, where AccessibleName already matches before the new
            // page arrives.
            string before = list.Items[0].Text;
            Ui.Focus(list, Ui.Texts(list).ToList().FindIndex(t => t.StartsWith(text)));
            Ui.Key(list, Keys.Return);
            Ui.WaitFor(() => list.AccessibleName == listName && list.Items.Count > 0 && list.Items[0].Text != before);
        }

        /// <summary>
        /// Gives the expected page texts, newest first by id. Callers pass skip 3 for the second
        /// page, since the first page shows three posts ahead of the Next row.
        /// </summary>
        private string[] posts(IEnumerable<Post> all, int skip = 0)
        {
            return all.OrderByDescending(p => p.id).Skip(skip).Take(StandInServer.PageSize).Select(p => p.text).ToArray();
        }

        [Fact]
        public void HomePagesGoesBackAndRefreshesInPlace()
        {
            enter("首页", "首页");
            Assert.StartsWith("[转发](明明)再转 - [原文]@小明：今天天气不错出去走走， 评论：0， 转发：0， 点赞：0， 时间：", Ui.Texts(list)[0]);
            // Row 3 is the Next row, so one page holds three posts.
            Assert.Equal("下一页", Ui.Texts(list)[3]);
            string first = Ui.Texts(list)[0];
            enter("下一页", "首页");
            Assert.Contains(posts(server.posts, 3)[0], Ui.Texts(list)[0]);

            // Back restores the first page with focus on the Next row that was used.
            Ui.Key(list, Keys.Back);
            Assert.Equal(first, Ui.Texts(list)[0]);
            Assert.Equal(3, list.FocusedItem.Index);
            // F5 must reload in place with exactly one request. It replaces the row objects but
            // keeps the focused index and the first post.
            int asked = server.requests.Count;
            ListViewItem before = list.Items[1];
            Ui.Focus(list, 1);
            Ui.Key(list, Keys.F5);
            Ui.WaitFor(() => list.Items[1] != before);
            Assert.Equal(asked + 1, server.requests.Count);
            Assert.Equal(1, list.FocusedItem.Index);
            Assert.Equal(first, Ui.Texts(list)[0]);

            // Back from the timeline shows the entry list again, and a further Back at that level
            // keeps its eight rows.
            Ui.Key(list, Keys.Back);
            Assert.Equal("首页", Ui.Texts(list)[0]);
            Ui.Key(list, Keys.Back);
            Assert.Equal(8, list.Items.Count);
        }
    
        [Fact]
        public void MyPostsWithoutNextPage()
        {
            enter("我的微博", "我的微博");
            // Two posts and no pager row.
            Assert.Equal(2, list.Items.Count);
            Assert.StartsWith("[转发]转发一下 - [原文]@小明", Ui.Texts(list)[0]);
            Assert.StartsWith("我的第一条微博， 评论：0， 转发：0， 点赞：5", Ui.Texts(list)[1]);
        }

        [Fact]
        public void MentionsPageWithPagerAndRefuseAWrongPage()
        {
            enter("提到我的", "提到我的");
            // Entering mentions is expected to show exactly this one message box.
            Assert.Equal(new[] { "MessageBoxForm|-1|1" }, dialogs.Seen);
            // The mentions pager adds a next row and a page-jump row after three posts. On page 2,
            // a previous row takes the place of next and only two posts remain.
            Assert.Equal(new[] { "下一页 2", "输入页数跳转，当前第1页，共2页" }, Ui.Texts(list).Skip(3));
            Assert.Contains("@小白 收到请回复", Ui.Texts(list)[0]);
            enter("下一页 2", "提到我的");
            Assert.Equal(new[] { "上一页 1", "输入页数跳转，当前第2页，共2页" }, Ui.Texts(list).Skip(2));

            // Answers for the page-jump box: 9 exceeds the two pages, x is not a number, and 1 is
            // valid. Message boxes are closed with no other action.
            var answers = new Queue<string>(new[] { "9", "x", "1" });
            dialogs.Seen.Clear();
            dialogs.Answer = f => { if (f is InputBox) Ui.Fill(f, answers.Dequeue()); else f.Close(); };
            Ui.Focus(list, 3);
            // The two Returns use the first two answers and produce their warnings. The later
            // enter uses the third answer and goes back to page 1.
            Ui.Key(list, Keys.Return);
            Ui.Key(list, Keys.Return);
            Assert.Equal(new[] { "InputBox|输入页数跳转|", "MessageBoxForm|提示|页数最大不能超过2！", "InputBox|输入页数跳转|", "MessageBoxForm|提示|请输入正确的页数！" }, dialogs.Seen);
            enter("输入页数跳转", "提到我的");
            Assert.Equal("下一页 2", Ui.Texts(list)[3]);
        }

        [Fact]
        public void GroupAndChannelFeedsPage()
        {
            enter("同学", "同学");
            // The group feed shows only the two members' posts, and the first one is prefixed with
            // the remark in parentheses.
            var members = server.posts.Where(p => p.user.screen_name == "小明" || p.user.screen_name == "小红");
            Assert.StartsWith("(明明)" + posts(members)[0], Ui.Texts(list)[0]);
            Assert.Equal("下一页", Ui.Texts(list)[3]);
            enter("下一页", "同学");
            Assert.Contains(posts(members, 3)[0], Ui.Texts(list)[0]);
            // Two Backs lead to the entry list, so the video channel can be entered.
            Ui.Key(list, Keys.Back);
            Ui.Key(list, Keys.Back);
            enter("视频", "视频");
            Assert.Equal(1, list.Items.Count);
            Assert.StartsWith("我拍的小视频", Ui.Texts(list)[0]);
        }

        [Fact]
        public void PostMenuShowsWhatAppliesAndOpensTheFormsForTheFocusedPost()
        {
            enter("热门", "热门");
            Assert.StartsWith("我拍的小视频", Ui.Texts(list)[2]);
            Ui.Focus(list, 2);
            ContextMenuStrip menu = Ui.Menu(list);
            // All five menu items show for the video post.
            Assert.Equal(new[] { true, true, true, true, true }, menu.Items.Cast<ToolStripItem>().Select(i => i.Visible));
            menu.Close();
            var opened = new List<string>();
            // Each form the menu opens is recorded by type and a text sample, then closed. List
            // forms first get time to load a row, the group form reports its remark box, and the
            // content form reports its text box.
            dialogs.Answer = f =>
            {
                MSListView formList = f.Controls.OfType<MSListView>().FirstOrDefault();
                if (f is CommentForm || f is RepostForm)
                {
                    Ui.WaitFor(() => formList.Items.Count > 0);
                }
                opened.Add(f.GetType().Name + ":" + (f is SelectGroupForm ? f.Controls.OfType<TextBox>().First().Text : f is ContentForm ? f.Controls.OfType<RichTextBox>().First().Text : formList?.Items[0].Text));
                f.Close();
            };
            // Item 3 opens the player for the video post, which records an empty sample because it
            // has no list.
            menu.Items[3].PerformClick();

            Ui.Focus(list, 1);
            Ui.Menu(list);
            // Item 3 is hidden for the post at row 1.
            Assert.Equal(new[] { true, true, true, false, true }, menu.Items.Cast<ToolStripItem>().Select(i => i.Visible));
            menu.Close();
            // Items 0, 1, 2 and 4 open content, comment, repost and group forms for row 1, and
            // Return then opens its content again.
            foreach (int item in new[] { 0, 1, 2, 4 })
            {
                menu.Items[item].PerformClick();
            }
            Ui.Key(list, Keys.Return);
            // Only the part before the first full-width comma is compared, which drops the time
            // and count suffixes.
            Assert.Equal(new[] { "PlayerForm:", "ContentForm:今天天气不错[太开心]\n出去走走", "CommentForm:小明： 明天也不错", "RepostForm:小明： 再转", "SelectGroupForm:明明", "ContentForm:今天天气不错[太开心]\n出去走走" }, opened.Select(o => o.Split('，')[0]));
        }
    }
}
