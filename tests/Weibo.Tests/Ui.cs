using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using StandIn;
using WeiboFeed;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Weibo.Tests
{
    /// <summary>
    /// Drives the program's windows in-process: replies come through the WinForms
    /// synchronization context, so the tests pump messages until what they wait for is there.
    /// xunit waits for every reply posted during a test, so a test waits for all it asked for.
    /// </summary>
    public static class Ui
    {
        public static void Setup()
        {
            if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }
        }

        public static void WaitFor(Func<bool> done, int milliseconds = 15000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    throw new TimeoutException("the window did not get there in time");
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            WaitFor(() => watch.ElapsedMilliseconds >= milliseconds, milliseconds + 1000);
        }

        public static void Key(Control control, Keys keys)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(keys) });
        }

        /// <summary>
        /// Opens a control's context menu as the menu key does (WM_CONTEXTMENU).
        /// </summary>
        public static ContextMenuStrip Menu(Control control)
        {
            Message message = Message.Create(control.Handle, 0x7B, control.Handle, (IntPtr)(-1));
            typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { message });
            return control.ContextMenuStrip;
        }

        public static T Find<T>(Control parent, string name = null) where T : Control
        {
            return name != null ? (T)parent.Controls.Find(name, true)[0] : parent.Controls.OfType<T>().First();
        }

        public static string[] Texts(ListView list)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        /// <summary>
        /// Moves to a row as a key press does in Mono's list: the old row is deselected and the
        /// new one selected while focus is still on the old row, then focus follows.
        /// </summary>
        public static void Focus(ListView list, int index)
        {
            list.SelectedItems.Clear();
            list.Items[index].Selected = true;
            list.Items[index].Focused = true;
        }

        /// <summary>
        /// Types text into an InputBox and confirms it.
        /// </summary>
        public static void Fill(Form box, string text)
        {
            Find<TextBox>(box).Text = text;
            ((Button)box.AcceptButton).PerformClick();
        }
    }

    /// <summary>
    /// Answers the modal windows (message boxes, input boxes, forms) that open while it lives:
    /// each is noted as "Type|caption|message" and handed to the answer, which closes it by default.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        public readonly List<string> Seen = new List<string>();
        public Action<Form> Answer;
        private readonly HashSet<Form> known = new HashSet<Form>();
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };

        public Dialogs(Action<Form> answer = null)
        {
            Answer = answer;
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!form.Modal || !form.Visible || !known.Add(form))
                    {
                        continue;
                    }
                    Seen.Add(form.GetType().Name + "|" + form.Text + "|" + Message(form));
                    (Answer ?? (f => f.Close()))(form);
                }
            };
            timer.Start();
        }

        public static string Message(Form form)
        {
            return form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string ?? "";
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }

    /// <summary>
    /// A fresh stand-in server on a free port, the program pointed at it through its setting,
    /// and the user signed in through MyUserInfo as the program does.
    /// </summary>
    public abstract class ServerTest : IDisposable
    {
        public const string Cookie = "SUB=test-cookie";
        protected readonly StandInServer server = new StandInServer();
        /// <summary>
        /// Every modal window of the test, so that none is left waiting.
        /// </summary>
        protected readonly Dialogs dialogs;
        protected readonly string baseUrl;

        protected ServerTest(bool signIn = true)
        {
            Ui.Setup();
            dialogs = new Dialogs();
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server.Start(port);
            baseUrl = "http://127.0.0.1:" + port;
            Properties.Settings.Default["serviceBase"] = baseUrl;
            MainForm.regedit.WriteRegeditKey("cookie", signIn ? Cookie : "");
            MainForm.regedit.WriteRegeditKey("st", signIn ? StandInServer.stOf(Cookie) : "");
            MainForm.myUserInfo = null;
            if (signIn)
            {
                new MyUserInfo().Back_GetST(info => MainForm.myUserInfo = info);
                Ui.WaitFor(() => MainForm.myUserInfo != null);
            }
        }

        protected Post Post(string text)
        {
            return server.posts.First(p => p.text.StartsWith(text));
        }

        protected static Mblog Mblog(Post post)
        {
            return new Mblog { id = post.id.ToString(), mid = post.id.ToString() };
        }

        /// <summary>
        /// From the row before the last: down to the last row asks for the next page once, and
        /// back up from it asks for nothing, so the list ends with the given rows.
        /// </summary>
        protected void NextPageOnce(ListView list, int rows)
        {
            int asked = server.requests.Count;
            int last = list.Items.Count - 1;
            Ui.Focus(list, last);
            Ui.Focus(list, last - 1);
            Ui.WaitFor(() => list.Items.Count >= rows);
            Ui.Pump(300);
            Assert.Equal(asked + 1, server.requests.Count);
            Assert.Equal(rows, list.Items.Count);
        }

        public virtual void Dispose()
        {
            dialogs.Dispose();
            server.Stop();
        }
    }
}
