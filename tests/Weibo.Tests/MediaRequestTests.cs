/*
 * Tests the video player form, the cursor-based mentions request, MainForm.submit in its
 * synchronous and callback forms, the connecting sound of a slow AsyncRequest, and emoji insertion
 * in SendForm, all against the shared server fixture. videoUrl points at the fixture's media path
 * for the seeded video post. server.videoMilliseconds sets how long that media runs or takes to
 * answer, which the player and slow-request tests rely on.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AxWMPLib;
using Pellerio;
using StandIn;
using Un4seen.Bass;
using Weibo_Atme;
using Xunit;

namespace Weibo.Tests
{
    public class MediaRequestTests : ServerTest
    {
        /// <summary>
        /// Looks up the video post on every read, so each use gives the URL for that same post.
        /// </summary>
        private string videoUrl
        {
            get { return baseUrl + "/media/" + Post("我拍的小视频").id + ".mp4"; }
        }

        [Fact]
        public void PlayerTogglesFullScreenAndClosesWhenPlaybackStops()
        {
            // A one-second video lets the form close on its own once playback stops.
            server.videoMilliseconds = 1000;
            var form = new PlayerForm(videoUrl);
            form.Show();
            var player = Ui.Find<AxWindowsMediaPlayer>(form);
            Assert.Equal(WMPLib.WMPPlayState.wmppsPlaying, player.playState);
            // Alt+Enter enters full screen, and Escape leaves it without closing the form.
            Ui.Key(form, Keys.Alt | Keys.Enter);
            Assert.True(player.fullScreen);
            Ui.Key(form, Keys.Escape);
            Assert.False(player.fullScreen);
            Assert.False(form.IsDisposed);
            Ui.WaitFor(() => form.IsDisposed);

            var second = new PlayerForm(videoUrl);
            second.Show();
            // Back closes the player at once.
            Ui.Key(second, Keys.Back);
            Assert.True(second.IsDisposed);
        }

        [Fact]
        public void MentionsByCursorReachTheCallback()
        {
            long newest = server.posts.Where(p => p.text.Contains("@小白")).Max(p => p.id);
            // An id above the 32-bit range checks that user ids are carried as long values.
            server.users.Single(u => u.screen_name == "老王").id = 5123456789;
            AtmeCards page = null;
            // The result only reaches the callback, so the test waits for it to set page.
            new AtmeCards().getAtmeTimeline(p => page = p);
            Ui.WaitFor(() => page != null);
            // Two fixed message boxes are expected around one that carries the newest mention's
            // id.
            Assert.Equal(new[] { "MessageBoxForm||OK", "MessageBoxForm||" + newest, "MessageBoxForm||OK" }, dialogs.Seen);
            Assert.Equal("atme", page.cate);
            Assert.Equal(newest, page.card_group[0].mblog.id);
            Assert.Equal(2, page.maxPage);
            Assert.Equal(5123456789, page.card_group[2].mblog.user.id);

            AtmeCards next = null;
            // Passing next_cursor fetches page 2, which holds the two remaining mentions.
            new AtmeCards().getAtmeTimeline(p => next = p, page.next_cursor);
            Ui.WaitFor(() => next != null);
            Assert.Equal(2, next.page);
            Assert.Equal(2, next.card_group.Length);

            // With every mention removed, the callback still runs, with an empty card_group.
            server.posts.RemoveAll(p => p.text.Contains("@小白"));
            AtmeCards none = null;
            new AtmeCards().getAtmeTimeline(p => none = p);
            Ui.WaitFor(() => none != null);
            Assert.Empty(none.card_group);
        }

        [Fact]
        public void SubmitGetsAndPostsWithTheCookieAndEmptiesFailedReplies()
        {
            string st = StandInServer.stOf(Cookie);
            // Without a callback, submit returns the body: a GET when no data is given, a POST
            // when data is given. A failing page yields an empty string.
            Assert.Contains(st, MainForm.submit("https://m.weibo.cn/api/config", null, false));
            Assert.StartsWith("{\"ok\":1", MainForm.submit("https://m.weibo.cn/friendships/groupscreate", null, false, "name=x&st=" + st));
            Assert.Equal("", MainForm.submit("https://m.weibo.cn/no/such/page", null, false));

            var answers = new List<string>();
            // With a callback, the answers arrive on the calling thread and are prefixed with its
            // id. So the failed request's answer is the bare id, and the good one is the id
            // followed by the body.
            int thread = Thread.CurrentThread.ManagedThreadId;
            MainForm.submit("https://m.weibo.cn/api/config", d => answers.Add(Thread.CurrentThread.ManagedThreadId + d.content));
            MainForm.submit("https://m.weibo.cn/no/such/page", d => answers.Add(Thread.CurrentThread.ManagedThreadId + d.content), true, "st=" + st);
            Ui.WaitFor(() => answers.Count == 2);
            Assert.Contains(thread.ToString(), answers);
            Assert.Contains(answers, a => a.StartsWith(thread + "{\"ok\":1") && a.Contains(st));
        }

        [Fact]
        public void SlowRequestPlaysTheConnectingSoundUntilItEnds()
        {
            // BASS is initialised before the request builds its own player.
            new BassPlayer().Init();
            server.videoMilliseconds = 4000;
            var request = new AsyncRequest(true);
            // Reads the request's private player field to watch its channel.
            var player = (BassPlayer)typeof(AsyncRequest).GetField("player", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(request);
            bool done = false;
            request.asyncGet(videoUrl, d => done = true);
            // No sound is loaded during the first 700 ms. By about 2.2 s the connecting sound is
            // loaded, and once the 4 s response arrives the length is negative again.
            Ui.Pump(700);
            Assert.True(player.getChannelLength() < 0);
            Ui.Pump(1500);
            Assert.True(player.getChannelLength() > 0);
            Ui.WaitFor(() => done);
            Assert.True(player.getChannelLength() < 0);
        }

        [Fact]
        public void EmojiGoesInAtTheCaret()
        {
            // The working directory is set to the app's folder so the form finds its emoji files.
            Directory.SetCurrentDirectory(Application.StartupPath);
            var form = new SendForm(MainForm.myUserInfo.st);
            form.Show();
            var emoji = Ui.Find<ListView>(form, "emojiListView");
            Assert.Equal(84, emoji.Items.Count);
            var text = Ui.Find<RichTextBox>(form);
            text.Text = "你好吗";
            // Return with no emoji focused inserts nothing. After item 12 is focused, its code
            // goes in at caret 2, between the second and third characters.
            text.SelectionStart = 2;
            Ui.Key(emoji, Keys.Return);
            Assert.Equal("你好吗", text.Text);
            Ui.Focus(emoji, 12);
            Ui.Key(emoji, Keys.Return);
            Assert.Equal("你好[微笑]吗", text.Text);
            form.Close();
        }
    }
}
