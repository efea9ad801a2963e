/*
 * Covers RepostForm and SelectGroupForm against the shared server fixture. The tests page through
 * the reposts list, repost with a visibility choice and an added comment, create a group, and save
 * only the changed memberships and remark.
 */
using System.Linq;
using System.Windows.Forms;
using Pellerio;
using StandIn;
using Xunit;

namespace Weibo.Tests
{
    public class RepostGroupTests : ServerTest
    {
        [Fact]
        public void RepostsPageAndRepostWithVisibilityAndComment()
        {
            Post post = Post("今天天气");
            var form = new RepostForm(Mblog(post), MainForm.myUserInfo.st);
            form.Show();
            var list = Ui.Find<MSListView>(form);
            Ui.WaitFor(() => list.Items.Count == 3);
            Assert.StartsWith("小明： 再转， 发表时间： ", Ui.Texts(list)[0]);
            // As in the comment list, focusing row 1 leads to a second page, and focusing row 3
            // twice leaves a single end marker.
            Ui.Focus(list, 1);
            NextPageOnce(list, 4);
            Ui.Focus(list, 3);
            Ui.Focus(list, 3);
            Assert.Equal(new[] { "已经没有了..." }, Ui.Texts(list).Skip(4));

            Ui.Find<RichTextBox>(form).Text = "转给大家";
            // Visibility index 2 is stored as visible 1, and the checked box also adds the text as
            // a comment on the original post.
            Ui.Find<ComboBox>(form).SelectedIndex = 2;
            Ui.Find<CheckBox>(form).Checked = true;
            Ui.Find<Button>(form).PerformClick();
            Ui.WaitFor(() => form.IsDisposed);
            Assert.Equal("MessageBoxForm|OK|转发成功！", dialogs.Seen.Single());
            Post repost = server.posts.Last();
            Assert.Equal(post, repost.repostOf);
            Assert.Equal(1, repost.visible);
            Assert.Contains(post.comments, c => c.text == "转给大家");
        }

        [Fact]
        public void GroupsAndRemarkSendOnlyWhatChanged()
        {
            StandIn.User ming = server.users.First(u => u.screen_name == "小明");
            // The form opens with the groups listed, the current memberships checked and the
            // remark filled in.
            var form = new SelectGroupForm(ming.id.ToString(), MainForm.myUserInfo.st, ming.remark);
            form.Show();
            var list = Ui.Find<ListView>(form);
            Assert.Equal(new[] { "同学", "同事" }, Ui.Texts(list));
            Assert.Equal(new[] { true, false }, list.Items.Cast<ListViewItem>().Select(i => i.Checked));
            Assert.Equal("明明", Ui.Find<TextBox>(form).Text);

            // The create-group box gets a new name and the success box is closed, after which the
            // new group is added to the list.
            dialogs.Answer = f => { if (f is InputBox) Ui.Fill(f, "家人"); else f.Close(); };
            Ui.Find<Button>(form, "button1").PerformClick();
            Assert.Equal(new[] { "InputBox|创建分组|", "MessageBoxForm|OK|新建分组成功！" }, dialogs.Seen);
            Assert.Equal(new[] { "同学", "同事", "家人" }, Ui.Texts(list));

            // Requests are cleared so only the save is counted.
            server.requests.Clear();
            list.Items[0].Checked = false;
            list.Items[2].Checked = true;
            Ui.Find<TextBox>(form).Text = "阿明";
            Ui.Find<Button>(form, "button2").PerformClick();
            Assert.True(form.IsDisposed);
            // Saving sends one removal, one addition and one remark update, in that order, and
            // closes the form.
            Assert.Equal(new[] { "/friendships/groupsMemberDestory", "/friendships/groupsMemberAdd", "/friendships/remarkUpdate" }, server.requests.Select(r => r.Split(' ')[1]));
            Assert.Equal(new[] { "家人" }, server.groups.Where(g => g.members.Contains(ming.id)).Select(g => g.name));
            Assert.Equal("阿明", ming.remark);
        }
    }
}
