/*
 * Exercises the list controls' history stacks, the Error helper's callback and message logic, and
 * BassPlayer on a generated wave file, all without the server fixture. Each test builds its own
 * control or player, and the constructor only calls Ui.Setup. The history tests show that a list
 * keeps earlier pages with their focus and labels and hands them back one at a time through
 * historyBack, which returns false once nothing is left.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Pellerio;
using Un4seen.Bass;
using Xunit;

namespace Weibo.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// This runs before every fact, since xUnit builds a new instance per test.
        /// </summary>
        public ControlTests()
        {
            Ui.Setup();
        }

        [Fact]
        public void ListViewHistoryRestoresItemsFocusNameAndTag()
        {
            var list = new MSListView();
            list.CreateControl();
            // The second argument of setRange is the row to focus: 1 focuses "b". In the next
            // call, 5 on a one-row list still ends with that row selected.
            list.setRange(new[] { new ListViewItem("a"), new ListViewItem("b") }, 1, true, false, null, "first", "tag1");
            // The first setRange leaves nothing to go back to.
            Assert.False(list.historyBack());
            list.setRange(new[] { new ListViewItem("c") }, 5, true, false, null, "second", "tag2");
            Assert.Equal(new[] { "c" }, Ui.Texts(list));
            Assert.True(list.Items[0].Selected);
            // Going back restores the items, the focused row, AccessibleName and Tag of the first
            // page together.
            Assert.True(list.historyBack());
            Assert.Equal(new[] { "a", "b" }, Ui.Texts(list));
            Assert.Equal("b", list.FocusedItem.Text);
            Assert.Equal("first", list.AccessibleName);
            Assert.Equal("tag1", list.Tag);
            Assert.False(list.historyBack());
        }

        [Fact]
        public void ListBoxHistoryKeepsOnlyFilledPages()
        {
            var list = new MSListBox();
            // historyEnter on the empty list stores nothing, which is why the second historyBack
            // below returns false.
            list.historyEnter();
            list.Items.AddRange(new object[] { "a", "b" });
            list.SelectedIndex = 1;
            // This call saves "a" and "b" with the selected index and empties the list for the
            // next page.
            list.historyEnter();
            Assert.Empty(list.Items);
            list.Items.Add("c");
            Assert.True(list.historyBack());
            Assert.Equal(new object[] { "a", "b" }, new object[] { list.Items[0], list.Items[1] });
            Assert.Equal(1, list.SelectedIndex);
            Assert.False(list.historyBack());
        }

        [Fact]
        public void ErrorShowsReplyOutcomeAfterTheCallback()
        {
            string calls = "";
            using (var dialogs = new Dialogs())
            {
                // errno 0 shows the success box and calls the plain callback.
                Error.showErr(new AsyncRequest.CallBackData("u", "{\"errno\":0}", null), () => calls += "ok;");
                // A nonzero errno shows errmsg and calls the two-argument callback with false and
                // the parsed error.
                Error.showErr<Error>(new AsyncRequest.CallBackData("u", "{\"errno\":3,\"errmsg\":\"坏了\"}", null), (bool ok, Error err) => calls += ok + err.errmsg + ";");
                // Unparsable JSON shows a convert error and then a generic failure box. The
                // callback is never invoked, so calls stays unchanged.
                Error.showErr<Error>(new AsyncRequest.CallBackData("u", "{oops", null), (Error err) => calls += "never;");
                Assert.Equal("ok;False坏了;", calls);
                Assert.Equal(new[] { "MessageBoxForm|恭喜|操作成功！", "MessageBoxForm|提示|坏了", "MessageBoxForm||convert error", "MessageBoxForm|提示|操作失败，请重试。" }, dialogs.Seen);
            }
        }

        [Fact]
        public void BassPlayerPlaysPausesSeeksAndStopsAFile()
        {
            string wav = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".wav");
            using (var writer = new BinaryWriter(File.Create(wav)))
            {
                // 2 s of 8 kHz 16-bit mono silence.
                writer.Write("RIFF".ToCharArray()); writer.Write(36 + 32000); writer.Write("WAVEfmt ".ToCharArray());
                // The header holds a total size of 36 plus 32000 data bytes, PCM format 1, one
                // channel, 8000 samples per second, 16000 bytes per second and 2-byte blocks.
                // 32000 bytes at 16000 per second gives the 2.0 s length checked below.
                writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(16000);
                writer.Write((short)2); writer.Write((short)16); writer.Write("data".ToCharArray()); writer.Write(32000);
                writer.Write(new byte[32000]);
            }
            var player = new BassPlayer();
            player.Init();
            // A missing file returns false and does not stop the next play.
            Assert.False(player.play("/no/such.wav"));
            Assert.True(player.play(wav));
            Assert.Equal(2.0, player.getChannelLength());
            Assert.Equal(BASSActive.BASS_ACTIVE_PLAYING, player.getPlayState());
            // play() without a path while a file is already playing returns false.
            Assert.False(player.play());
            // pause toggles: the first call pauses and the second resumes.
            Assert.True(player.pause());
            Assert.Equal(BASSActive.BASS_ACTIVE_PAUSED, player.getPlayState());
            Assert.True(player.pause());
            Assert.Equal(BASSActive.BASS_ACTIVE_PLAYING, player.getPlayState());
            // position is clamped to the range 0 to the 2 s length.
            player.position = 9;
            Assert.Equal(2.0, player.position, 1);
            player.position = -1;
            Assert.Equal(0.0, player.position, 1);
            // volume is clamped to the range 0 to 100.
            player.volume = 150;
            Assert.Equal(100, player.volume);
            player.volume = -5;
            Assert.Equal(0, player.volume);
            player.volume = 40;
            Assert.Equal(40, player.volume);
            // The test expects two device entries, and an index past them yields null.
            Assert.Equal(2, player.getDeviceInfos().Length);
            Assert.True(player.setDevice(0));
            Assert.Equal(0, player.getDevice());
            Assert.Null(player.getDeviceInfo(7));
            Assert.True(player.stop());
            Assert.Equal(BASSActive.BASS_ACTIVE_STOPPED, player.getPlayState());
            // After free, play fails until Init is called again, and Init returns true at that
            // point.
            player.free();
            Assert.False(player.play(wav));
            Assert.True(player.Init());
            File.Delete(wav);
        }
    }
}
