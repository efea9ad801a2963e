/*
 * General Windows helpers for a WinForms program that tracks the selected item and the
 * AccessibleName of its lists. Win32API wraps user32 and kernel32 calls so that another window can
 * be brought to the front. ShortcutCreator writes .lnk files. CommonFunctions holds string and
 * time helpers, and Ini reads and writes INI files through kernel32. MSListBox and MSListView keep
 * stacks of snapshots of their contents, so a caller can replace a list and later return to the
 * earlier one. AsyncRequest runs one HTTP request at a time; its connectState drives a 1.5-second
 * timer that starts a connection sound for slow requests, while Request and MSSound give blocking
 * requests and short cue sounds.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Media;
using System.Net;
using System.Net.Cache;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows.Forms;
using SelneVik;
using IWshRuntimeLibrary;
using Weibo;

namespace Pellerio
{
    /// <summary>
    /// Static P/Invoke declarations for window handling; SetTopWindow is the only member with logic
    /// of its own.
    /// </summary>
    public static class Win32API
    {
        //窗口消息类型
        public static IntPtr HWND_TOPMOST = new IntPtr(-1);

        /// <summary>
        /// The special insert-after handles, -1 for topmost and -2 for not topmost, are passed to
        /// SetWindowPos by SetTopWindow.
        /// </summary>
        public static IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        //枚举窗口
        public delegate bool EnumWindowsProc(IntPtr hWnd, int lParam);

        //---------------------获取窗体类型句柄列表---------------------------

        /// <summary>
        /// 获取窗体类型句柄列表
        /// </summary>
        /// <returns>返回窗口句柄列表字符串</returns>
        [DllImport("user32.dll")]
        public static extern int EnumWindows(EnumWindowsProc ewp, int lParam);

        /// <summary>
        /// 根据窗口句柄获取窗口的标题栏名称
        /// </summary>
        /// <param name="hWnd">窗口句柄</param>
        /// <param name="title">窗口标题栏名称(传出参数)</param>
        /// <param name="size">长度</param>
        /// <returns>返回成功或</returns>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder title, int size);

        /// <summary>
        /// 获取窗口标题栏是否可见
        /// </summary>
        /// <param name="hWnd">窗口句柄</param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);
        /// <summary>
        /// 获取窗口标题栏的长度
        /// </summary>
        /// <param name="hWnd">窗口句柄</param>
        /// <returns>成功则返回标题长度，失败返回0</returns>
        [DllImport("user32.dll")]
        public static extern int GetWindowTextLength(IntPtr hWnd);
        [DllImport("USER32.DLL")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);//引入windows系统API 用以查找窗口句柄
        [DllImport("USER32.DLL")]
        public static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);
        public const int SW_SHOWNORMAL = 1;

        //获取窗口线程
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, ref uint lpdwProcessId);

        //检查句柄是否有效
        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);
        //判断出错
        [DllImport("kernel32.dll")]
        public static extern void SetLastError(uint dwErrCode);

        //模拟键盘按起
        [DllImport("user32.dll", SetLastError = true)]
        public static extern void keybd_event(Keys bVk, byte bScan, uint dwFlags, uint dwExtraInfo);

        /// <summary>
        /// Binds to the ANSI entry point, which matters only for messages that carry string
        /// pointers.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessageA", SetLastError = true)]
        public static extern int PostMessage(IntPtr hWnd, int Msg, uint  wParam, uint lParam);

        [DllImport("User32.dll")]
        public extern static int SendMessage(IntPtr hwnd, int msg, int wParam, int IParam);

        [DllImport("User32.dll")]
        public static extern IntPtr GetParent(IntPtr hwnd);

        [DllImport("User32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        [DllImport("User32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("User32.dll")]
        public static extern bool AttachThreadInput(int idAttach, int idAttachTo, bool fAttach);

        [DllImport("kernel32.dll")]
        public static extern int GetCurrentThreadId();

        [DllImport("User32.dll")]
        public extern static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        public const int SWP_NOSIZE = 0x0001;

        public const int SWP_NOMOVE = 0x0002;

        /// <summary>
        /// Retrieves a handle to the foreground window (the window with . the key
        /// focus). The foreground window can be NULL in certain circumstances,
        /// such as when a window is losing activation.
        /// </summary>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Retrieves the window styles for a window.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern long GetWindowLongW(IntPtr hwnd, int nIndex);

        /// <summary>
        /// Changes an attribute of the specified window. The function also sets
        /// the value at a specified offset in the extra window memory.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="nIndex"></param>
        /// <param name="dwNewLong"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern long SetWindowLongW(IntPtr hwnd, int nIndex, long dwNewLong);

        /// <summary>
        /// This overload returns the thread id of the window and writes the process id to the out
        /// parameter; SetTopWindow needs only the thread id.
        /// </summary>
        [DllImport("User32.dll")]
        public extern static int GetWindowThreadProcessId(IntPtr hwnd, out int ID);

        /// <summary>
        /// Brings the thread that created the specified window into the
        /// foreground and activates the window.
        /// </summary>
        /// <param name="hwnd">
        /// Handle to the window that should be activated and brought to the
        /// foreground.
        /// </param>
        public static void SetTopWindow(IntPtr hwnd)
        {
            // Windows normally refuses SetForegroundWindow from a thread that does not own the
            // current foreground window, so the thread ids are gathered here so this thread's
            // input can be attached to the foreground thread.
            IntPtr hWndForeground = GetForegroundWindow();
            int currentThread = GetCurrentThreadId();
            int foregroundThread = GetWindowThreadProcessId(hWndForeground, out int foregroundProcess);

            // While attached, this thread shares input state with the foreground thread, which
            // lets the later SetForegroundWindow take effect; it is released at the end of the
            // method.
            AttachThreadInput(currentThread, foregroundThread, true);

            //如果窗口不可见
            if ((GetWindowLongW(hwnd, -16) & 0x10000000) == 0)
            {
                ShowWindow(hwnd, 0x10000000);
            }

            //如果是最小化则还原窗口
            if ((GetWindowLongW(hwnd, -16) & 0x20000000) != 0)
            {
                // Index -16 is GWL_STYLE and 0x20000000 is WS_MINIMIZE, so a minimized window is
                // restored; any other window gets ShowWindow with 5, which is SW_SHOW.
                ShowWindow(hwnd, SW_SHOWNORMAL);
            }
            else
            {
                ShowWindow(hwnd, 0x5);
            }

            // Index -20 is GWL_EXSTYLE and 8 is WS_EX_TOPMOST. A window that is not already
            // topmost is made topmost and then not topmost, which lifts it to the top of the
            // normal z-order without leaving it pinned there; SWP_NOMOVE and SWP_NOSIZE keep its
            // position and size.
            if ((GetWindowLongW(hwnd, -20) & 8) == 0)
            {
                SetWindowPos(hwnd, HWND_TOPMOST, 0, 0, 0, 0, (SWP_NOMOVE | SWP_NOSIZE));
                SetWindowPos(hwnd, HWND_NOTOPMOST, 0, 0, 0, 0, (SWP_NOMOVE | SWP_NOSIZE));
            }
            SetForegroundWindow(hwnd);
            // Detaches the input that was attached at the start; this must run after
            // SetForegroundWindow.
            AttachThreadInput(currentThread, foregroundThread, false);
        }
        /// <summary>
        /// 回调函数显示所有窗口的标题信息
        /// </summary>
        /// <param name="hWnd">顶层窗口句柄</param>
        /// <param name="lParam">如果该参数不为0则调用成功</param>
        /// <returns></returns>
        public static bool ADA_EnumWindowsProc(IntPtr hWnd, int lParam)
        {
            // Only visible windows are read; the text length is increased by one to leave room for
            // the terminating null that GetWindowText writes.
            if (IsWindowVisible(hWnd))
            {
                int nLength = GetWindowTextLength(hWnd) + 1;
                StringBuilder sTitle = new StringBuilder(nLength);
                GetWindowText(hWnd, sTitle, nLength);
                sTitle.ToString().ToUpper();
            }
            // Returning true tells EnumWindows to go on to the next top-level window, so every
            // window is visited.
            return true;
        }
    }

    public class ShortcutCreator
    {
        /// <summary>
        /// Creates the target directory first if it is missing, then writes
        /// directory\shortcutName.lnk. The shortcut starts in the folder of the target and uses the
        /// target itself as its icon when iconLocation is null or whitespace.
        /// </summary>
        public static void CreateShortcut(string directory, string shortcutName, string targetPath,string description = null,string iconLocation = null)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            string shortcutPath = Path.Combine(directory, string.Format("{0}.lnk", shortcutName));
            WshShell shell = new WshShell();
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);//创建快捷方式对象
            shortcut.TargetPath = targetPath;//指定目标路径
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);//设置起始位置
            shortcut.WindowStyle = 1;//设置运行方式，默认为常规窗口
            shortcut.Description = description;//设置备注
            shortcut.IconLocation = string.IsNullOrWhiteSpace(iconLocation) ? targetPath : iconLocation;//设置图标路径
            shortcut.Save();//保存快捷方式
        }

        public static void CreateShortcutOnDesktop(string shortcutName, string targetPath, string description = null, string iconLocation = null)
        {
            // Resolves the current user's desktop folder and passes it on to CreateShortcut.
            CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), shortcutName, targetPath, description, iconLocation);
        }
    }

    /// <summary>
    /// 常用的方法函数都放在这个类,暂时。
    /// </summary>
    public class CommonFunctions
    {
        //打开浏览器
        public static void openBrowser(string url)
        {
            // Process.Start with a URL hands it to the shell, which opens it with the default
            // handler for its scheme.
            Process.Start(url);
        }

        /// <summary>
        /// Encodes or decodes with Encoding.Default, which is the system ANSI code page on .NET
        /// Framework; both sides must use the same machine setting. For example, "abc" becomes
        /// "YWJj".
        /// </summary>
        public static string base64Encode(string str, bool enc = true)
        {
            if (enc)
            {
                str = Convert.ToBase64String(Encoding.Default.GetBytes(str));
            }
            else {
                try
                {
                    // When the input is not valid Base64, the exception is swallowed and the input
                    // string is returned unchanged.
                    str = Encoding.Default.GetString(Convert.FromBase64String(str));
                }
                catch (Exception)
                {
                }
            }
            return str;
        }

        //判断Array中是否包含某个元素，有就返回为真，否则为假
        public static bool checkArgs(string param, string[] args) {
            // Uses ordinal string equality and stops at the first match; a null param matches only
            // a null element.
            foreach (string item in args)
            {
                if (param == item) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 截取从第一个"{"开始的字符串
        /// </summary>
        /// <param name="json">待处理的字符串</param>
        /// <returns>找不到"{"时返回空字符串</returns>
        public static string trimJson(string json)
        {

            // Cuts away everything before the first "{". For example, the input callback({"a":1})
            // gives {"a":1}). Trailing text is kept, and a null input throws.
            var i = json.IndexOf("{");
            if (i >= 0)
            {
                json = json.Substring(i);
                return json;
            }
            else
            {
                return "";
            }
        }

        //替换文件名称非法字符
        public static string filterFileName(string fileName)
        {
            // Strips CR, LF, tab and the characters ? * | \ : / < > and ". For example, "a:b?.txt"
            // becomes "ab.txt".
            string r = Regex.Replace(fileName, @"[\r\n\t\?\*\|\\\:\/<>\""]", "");
            return r;
        }

        /// <summary>
        /// 返回longTimestamp，精确到整数秒
        /// </summary>
        /// <returns></returns>
        public static long GetTimeStamp()
        {
            // Subtracts a fixed reference DateTime from local DateTime.Now. Because the reference
            // carries an eight-hour offset, the result equals Unix seconds only when local time is
            // UTC+8.
            TimeSpan ts = DateTime.Now - new DateTime(1970, 1, 1, 8, 0, 0, 0);

            // Convert.ToInt64 rounds to the nearest value, and halves go to the even value: 10.5
            // seconds gives 10, while 11.5 gives 12.
            return Convert.ToInt64(ts.TotalSeconds);
        }

        /// <summary>
        /// 返回longTimestamp，精确到整数秒
        /// </summary>
        /// <returns></returns>
        public static long GetTimeStamp(DateTime date)
        {
            // Takes the date as given, whatever its Kind, with no offset in the reference, unlike
            // the overload without parameters.
            TimeSpan ts = date - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalSeconds);
        }

        public static DateTime timestampToDateTime(long timestamp)
        {
            //创建10位的DateTime，10位后面加7个"0"变为17位
            DateTime time_start = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            // Appending seven zeros multiplies the seconds by 10^7, which turns them into
            // 100-nanosecond ticks. For example, 60 becomes 600000000 ticks, which is 60 seconds
            // added to the locally converted epoch.
            long lTime = long.Parse(timestamp + "0000000");
            TimeSpan toNow = new TimeSpan(lTime);
            return time_start.Add(toNow);
        }
    }

    /// <summary>
    /// A ListBox that can save its items and selection before they are replaced and restore them
    /// later, working like a Back button.
    /// </summary>
    public class MSListBox : ListBox
    {
        /// <summary>
        /// Holds historyCache entries; the newest snapshot is on top.
        /// </summary>
        public Stack history = new Stack();

        public void historyClear()
        {
            history.Clear();
        }


        /// <summary>
        /// One snapshot: the selected index and the list items at the time of the snapshot.
        /// </summary>
        public class historyCache
        {
            public int curIndex;
            public Object[] obj;
            public historyCache(int curIndex, Object[] obj)
            {
                this.curIndex = curIndex;
                this.obj = obj;
            }
        }

        /// <summary>
        /// Pushes a snapshot only when the list has items, so entering from an empty list adds no
        /// history. The list is cleared in either case, ready for new content.
        /// </summary>
        public void historyEnter(bool cacheList = true)
        {
            if (cacheList)
            {
                Object[] objs = getListData();
                if (objs.Length > 0)
                {
                    historyCache cache = new historyCache(SelectedIndex, objs);
                    history.Push(cache);
                }
            }
            Items.Clear();
        }
        public bool historyBack()
        {
            if (history.Count <= 0)
            {
                return false;
            }
            else {
                // Passes false so the current contents are cleared without being pushed; otherwise
                // going back would add a history entry again.
                historyEnter(false);
                historyCache cache = (historyCache)history.Pop();
                Items.AddRange(cache.obj);
                // Restores the saved selection, which can be -1 if nothing was selected when the
                // snapshot was taken.
                SelectedIndex = cache.curIndex;
                return true;
            }
        }

        /// <summary>
        /// Copies the items into a new array, so the snapshot stays valid after Items.Clear; the
        /// array holds the same item objects.
        /// </summary>
        private Object[] getListData()
        {
            int count = Items.Count;
            Object[] list = new Object[count];
            for (var i = 0; i < count; i++)
            {
                list[i] = Items[i];
            }
            return list;
        }
    }

    /// <summary>
    /// A ListView whose snapshots also keep columns, AccessibleName and Tag, so that returning to
    /// an earlier view brings back its headers and its accessible label as well.
    /// </summary>
    public class MSListView : ListView
    {
        private Stack historyStack = new Stack();

        public MSListView() : base()
        {
            // Double buffering with AllPaintingInWmPaint paints into a buffer during WM_PAINT,
            // which cuts flicker when the items are replaced in bulk.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.EnableNotifyMessage, true);//强制重绘
        }

        public void historyClear()
        {
            historyStack.Clear();
        }

        /// <summary>
        /// Snapshot entry. The ListViewItem instances are shared with the live view, so the view
        /// must be cleared before they are added back.
        /// </summary>
        private class HistoryCache
        {
            public int curIndex { get; set; }
            public ListViewItem[] lvItems { get; set; }
            public ColumnHeader[] lvColumns { get; set; }
            public string accessible { get; set; }
            public object tag { get; set; }
            public HistoryCache(int curIndex, ListViewItem[] items, ColumnHeader[] columns = null, string accName = "", object tag = null)
            {
                this.curIndex = curIndex;
                this.lvItems = items;
                this.lvColumns = columns;
                this.accessible = accName;
                this.tag = tag;
            }
            public void clear()
            {
            }
        }

        /// <summary>
        /// Pushes the current view onto the stack. It returns false and pushes nothing when the
        /// list is empty. With no selection, the saved index is 0.
        /// </summary>
        public bool historyGo()
        {
            ListViewItem[] items = getItems();
            if (items.Length < 1)
            {
                return false;
            }
            int curIndex = SelectedItems.Count > 0 ? SelectedItems[0].Index : -1;
            if (curIndex == -1)
            {
                curIndex = 0;
            }
            HistoryCache history = new HistoryCache(curIndex, items, getColumns(), AccessibleName, this.Tag);
            historyStack.Push(history);
            return true;
        }

        public bool historyBack()
        {
            if (historyStack.Count < 1)
            {
                return false;
            }
            // Restores through setRange with history false, so the restore is not pushed again,
            // and active false, so focus does not move.
            HistoryCache cache = historyStack.Pop() as HistoryCache;
            // An empty saved accessible name or a null tag leaves the current AccessibleName or
            // Tag unchanged, because of the checks in setRange.
            setRange(cache.lvItems, cache.curIndex, false, false, cache.lvColumns, cache.accessible, cache.tag);
            return true;
        }
        private ListViewItem[] getItems()
        {
            int count = Items.Count;
            ListViewItem[] list = new ListViewItem[count];
            for (var i = 0; i < Items.Count; i++)
            {
                list[i] = Items[i];
            }
            return list;
        }

        /// <summary>
        /// An index of -1 means nothing is selected. An index beyond the new array goes back to 0:
        /// 5 with three items selects item 0. The index applies to the whole Items collection, so
        /// with clear false it counts existing rows first.
        /// </summary>
        public void setItems(ListViewItem[] items, int selIndex = 0, bool clear = true)
        {
            if (clear)
            {
                Items.Clear();
            }
            Items.AddRange(items);
            if (selIndex != -1 && items.Length > 0)
            {
                if (selIndex >= items.Length)
                {
                    selIndex = 0;
                }
                Items[selIndex].Selected = true;
                Items[selIndex].Focused = true;
            }

        }

        /// <summary>
        /// Copies the column headers into a new array; the result is empty rather than null when
        /// there are no columns.
        /// </summary>
        private ColumnHeader[] getColumns()
        {
            int count = Columns.Count;
            ColumnHeader[] list = new ColumnHeader[count];
            for (var i = 0; i < Columns.Count; i++)
            {
                list[i] = Columns[i];
            }
            return list;
        }

        public void setColumns(ColumnHeader[] columns)
        {
            Columns.Clear();
            Columns.AddRange(columns);
        }

        /// <summary>
        /// string[,]标题数组转ColumnHeader[]列头数组
        /// </summary>
        /// <param name="szColumns"></param>
        /// <returns></returns>
        public ColumnHeader[] arrayToColumns(String[,] szColumns)
        {
            // Length counts every cell, so dividing by 2 gives the number of rows when each row is
            // {text, width}. For example, {{"Name","120"},{"Size","80"}} gives two headers with
            // widths 120 and 80. A width that is not a number throws from int.Parse.
            int rows = szColumns.Length / 2;
            ColumnHeader[] columns = new ColumnHeader[rows];
            for (var i = 0; i < rows; i++)
            {
                columns[i] = new ColumnHeader();
                columns[i].Text = szColumns[i, 0];
                columns[i].Width = int.Parse(szColumns[i, 1]);
            }
            return columns;
        }

        /// <summary>
        /// Replaces the view's contents. Snapshotting comes first so that the old contents are
        /// saved before Items.Clear. Null columns keep the current headers, and active decides
        /// whether the control takes focus at the end.
        /// </summary>
        public void setRange(ListViewItem[] listItem, int selIndex = 0, bool history = true, bool active = true, ColumnHeader[] columns = null, string accessibleName = "", object tag = null, bool clear = true)
        {
            if (history)
            {
                historyGo();
            }
            if (clear)
            {
                Items.Clear();
            }
            if (columns != null)
            {
                setColumns(columns);
            }
            if (accessibleName != "")
            {
                AccessibleName = accessibleName;
            }
            if (tag != null)
            {
                Tag = tag;
            }
            // setItems clears again when clear is true; that does no harm, since Items was already
            // emptied above.
            setItems(listItem, selIndex, clear);
            if (active)
            {
                Select();
            }
        }
    }
    /// <summary>
    /// Serializes HTTP requests: starting a new one aborts any request still running. When
    /// isPlaySong is set, a request that lasts past the timer interval starts a looping connection
    /// sound, which stops when the request ends.
    /// </summary>
    public sealed class AsyncRequest : IDisposable
    {
        System.Timers.Timer timer = new System.Timers.Timer();
        /// <summary>
        /// Setting true starts the 1500 ms timer for the delayed sound. Setting false stops both
        /// the timer and any sound playing, so every completion or abort silences the connection
        /// sound.
        /// </summary>
        public bool connectState
        {
            get
            {
                return _connectState;
            }
            set
            {
                _connectState = value;
                if (connectState)
                {
                    timer.Start();
                }
                else
                {
                    bgSoundStop();
                }
            }
        }

        public bool isPlaySong
        {
            get
            {
                return _isPlaySong;
            }
            set
            {
                // _isPlaySong guards the event wiring so the handler is attached at most once. If
                // a request is already running, the sound starts at once instead of waiting for
                // the timer.
                if (value)
                {
                    if (!_isPlaySong)
                    {
                        timer.Elapsed += new ElapsedEventHandler(bgSoundPlay);
                        _isPlaySong = true;
                        if (connectState)
                        {
                            bgSoundPlay(timer, EventArgs.Empty);
                        }
                    }
                }
                else
                {
                    if (_isPlaySong)
                    {
                        bgSoundStop();
                        // A new delegate built over the same method and target compares equal, so
                        // this removes the handler that was added earlier.
                        timer.Elapsed -= new ElapsedEventHandler(bgSoundPlay);
                        _isPlaySong = false;
                    }
                }
            }
        }
        private Weibo.BassPlayer player = new Weibo.BassPlayer();
        private SelneVik.HttpHelper helper = new SelneVik.HttpHelper();
        public AsyncRequest(bool isPlaySong = false)
        {
            // The sound starts only for requests that last longer than 1.5 seconds.
            timer.Interval = 1500;
            this.isPlaySong = isPlaySong;
        }
        private bool _connectState;
        private bool _isPlaySong;
        /// <summary>
        /// Runs on a thread-pool thread, because the timer has no SynchronizingObject. Stopping the
        /// timer first makes the sound start once per connection, not every 1.5 seconds.
        /// </summary>
        private void bgSoundPlay(object sender, EventArgs e)
        {
            timer.Stop();
            player.play(Path.Combine(System.Windows.Forms.Application.StartupPath, "WAV", "connect.wav"), true);
        }
        private void bgSoundStop()
        {
            timer.Stop();
            player.stop();
        }

        /// <summary>
        /// 异步Get方式获取Url返回类:CallBackData
        /// </summary>
        /// <param name="url">待请求地址</param>
        /// <param name="callbackMethod">回调方法.成功时会先在这里回调</param>
        /// <param name="moreData">额外数据,回调方法能收到.string[0]是否使用base64编码</param>
        /// <param name="charset">编码,空就使用response的编码</param>
        /// <param name="headers">附加的Http请求头</param>
        public void asyncGet(string url, Action<CallBackData> callbackMethod = null, object moreData = null, string charset = null, Dictionary<string, string> headers = null)
        {
            // Any request still running is cancelled first; asyncRequest also checks this and
            // marks the new connection.
            if (connectState)
            {
                Abort();
            }
            SelneVik.HttpItem item = SelneVik.HttpItem.getItem(url, charset, headers);
            // Wraps the raw HttpResult in CallBackData. content holds the same Html, which is
            // empty when the status was not 200.
            asyncRequest(item, (result) =>
            {
                CallBackData data = new CallBackData();
                data.httpResult = result;
                data.currentUrl = url;
                data.moreData = moreData;
                data.content = result.Html;
                if (callbackMethod != null)
                {
                    callbackMethod(data);
                }
            });
        }

        public void asyncPost(string url, string postData, Action<CallBackData> callbackMethod = null, object moreData = null, string charset = null, Dictionary<string, string> headers = null)
        {
            if (connectState)
            {
                Abort();
            }
            connectState = true;
            SelneVik.HttpItem item = SelneVik.HttpItem.getPostItem(url, postData, charset, headers);
            asyncRequest(item, (SelneVik.HttpResult result) =>
            {
                CallBackData data = new CallBackData();
                data.httpResult = result;
                data.currentUrl = url;
                data.currentData = postData;
                data.moreData = moreData;
                data.content = result.Html;
                if (callbackMethod != null)
                {
                    callbackMethod(data);
                }
            });
        }

        /// <summary>
        /// Captures the caller's SynchronizationContext, which on a WinForms UI thread is the
        /// form's context, so the callback runs back on that thread. Without a context, the
        /// callback runs on whichever thread completes the request.
        /// </summary>
        public void asyncRequest(SelneVik.HttpItem item, Action<SelneVik.HttpResult> callbackMethod)
        {
            if (connectState)
            {
                Abort();
            }
            connectState = true;
            SynchronizationContext syncContext = SynchronizationContext.Current;
            helper.GetHtmlAsync(item, (result) =>
            {
                // Cleared before the callback runs, so a new request can be started from inside
                // the callback without aborting anything, and the connection sound stops.
                connectState = false;
                if (result.StatusCode != HttpStatusCode.OK)
                {
                    // Any non-200 response is reduced to an empty body; callers treat "" as
                    // failure and must look at httpResult for details.
                    result.Html = "";
                }
                if (callbackMethod == null)
                {
                    return;
                }
                if (syncContext != null)
                {
                    syncContext.Post(c =>
                    {
                        callbackMethod(result);
                    }, null);
                }
                else
                {
                    callbackMethod(result);
                }
            });
        }

        /// <summary>
        /// Cancels the helper's pending request and sets connectState false, which also stops the
        /// timer and the sound.
        /// </summary>
        public void Abort()
        {
            if (helper != null)
            {
                helper.CancelAsync();
            }
            connectState = false;
        }

        /// <summary>
        /// Result passed to asyncGet and asyncPost callbacks; currentData is set only by asyncPost,
        /// and moreData is the caller's object passed through unchanged.
        /// </summary>
        public class CallBackData
        {
            public HttpResult httpResult { get; set; }
            public string currentUrl { get; set; }
            public string currentData { get; set; }
            public string content { get; set; }
            public Object moreData { get; set; }

            public CallBackData()
            {

            }
            public CallBackData(string url, string content, Object data)
            {
                this.currentUrl = url;
                this.content = content;
                this.moreData = data;
            }
        }
        public void Dispose()
        {
            timer.Dispose();
        }
    }
    /// <summary>
    /// Blocking counterparts of AsyncRequest with the same rule that any non-200 response gives an
    /// empty body; each call uses a new HttpHelper.
    /// </summary>
    public static class Request
    {
        public static string get(string url, string charset = null, Dictionary<string, string> headers = null)
        {
            return request(HttpItem.getItem(url, charset, headers)).Html;
        }
        public static string post(string url, string postData, string charset = null, Dictionary<string, string> headers = null)
        {
            return request(HttpItem.getPostItem(url, postData, charset, headers)).Html;
        }
        public static HttpResult request(SelneVik.HttpItem item)
        {
            HttpHelper helper = new HttpHelper();
            var result = helper.GetHtml(item);
            if (result.StatusCode != HttpStatusCode.OK)
            {
                result.Html = "";
            }
            return result;
        }
    }

    /// <summary>
    /// Plays short cue sounds from a wav folder through one shared static SoundPlayer.
    /// </summary>
    public class MSSound
    {
        private static string wavPath = "wav";

        private static string WAVPATH
        {
            // The relative path is resolved against the current working directory; when no "wav"
            // folder exists there, the fallback ..\wav\others is used.
            get { return !Directory.Exists(wavPath) ? @"..\wav\others" : wavPath; }
        }

        private static SoundPlayer player = new SoundPlayer();

        //暂无账号时
        public static void notLogin()
        {
            Play(WAVPATH + @"\notlogin.wav");
        }

        //开始界面.
        public static void start()
        {
            Play(WAVPATH + @"\ding1.wav");
        }

        //导航
        public static void navigation()
        {
            Play(WAVPATH + @"\ding2.wav");
        }

        //拨号音
        public static void ding()
        {
            Play(WAVPATH + @"\ding3.wav");
        }

        /// <summary>
        /// A missing file falls back to the system beep and returns false, so the user still hears
        /// a cue. File.Exists also returns false for a null path.
        /// </summary>
        public static bool Play(string filePath)
        {
            if (!System.IO.File.Exists(filePath))
            {
                System.Media.SystemSounds.Beep.Play();
                return false;
            }
            player.SoundLocation = filePath;
            player.Play();
            return true;
        }
    }

    /// <summary>
    /// INI access through the kernel32 profile functions; with no CharSet these imports use the
    /// ANSI versions.
    /// </summary>
    class Ini
    {
        //写入INI文件
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern uint GetPrivateProfileSection(string lpAppName, IntPtr lpReturnedString, uint nSize, string lpFileName);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileSectionNames(IntPtr lpszReturnBuffer, int nSize, string filePath);

        /// <summary>
        /// 读Ini文件
        /// </summary>
        /// <param name="section">键名</param>
        /// <param name="key">之下的子键</param>
        /// <param name="def">默认值</param>
        /// <param name="filePath">文件路径</param>
        /// <returns></returns>
        private static string ReadString(string section,string key,string def,string filePath)
        {
            // Values longer than 1023 characters are cut off by the API. When the key is missing,
            // def is copied into the buffer instead. An exception is swallowed and leaves the
            // buffer empty.
            var temp = new StringBuilder(1024);
            try
            {
                GetPrivateProfileString(section, key, def, temp, 1024, filePath);
            } catch
            {

            }
            return temp.ToString();
        }
        /// <summary>
        /// 读Ini文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="section">键名</param>
        /// <param name="key">之下的子键</param>
        /// <param name="defValue">值</param>
        /// <returns></returns>
        public static string Read(string filePath, string section, string key, string defValue = "")
        {
            return ReadString(section, key, defValue, filePath);
        }

        /// <summary>
        /// 写Ini文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="section">键名</param>
        /// <param name="key">子键</param>
        /// <param name="value">之下的值</param>
        public static void Write(string filePath, string section, string key, string value)
        {
            WritePrivateProfileString(section, key, value, filePath);
        }

        /// <summary>
        /// 删除section或key
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="section">键名</param>
        /// <param name="key">子键</param>
        public static void Delete(string filePath, string section, string key = null)
        {
            // A null value deletes the key; a null key as well deletes the whole section.
            WritePrivateProfileString(section, key, null, filePath);
        }

        /// <summary>
        /// 读取section
        /// </summary>
        /// <param name="path">文件</param>
        /// <returns></returns>
        public static string[] ReadNames(string path)
        {
            var arr = new string[] { };
            // The API fills the buffer with names, each ended by a null, plus one more null at the
            // end, and returns the count without that last null. For example, "A\0B\0\0" gives 4,
            // and "A\0B\0" is trimmed and split into A and B.
            var bufPtr = Marshal.AllocCoTaskMem(32767);
            int read = GetPrivateProfileSectionNames(bufPtr, 32767, path);
            // Zero means the file has no sections or does not exist; the buffer is freed on both
            // paths.
            if (read == 0)
            {
                Marshal.FreeCoTaskMem(bufPtr);
                return arr;
            }
            var buf = Marshal.PtrToStringAnsi(bufPtr, read);
            Marshal.FreeCoTaskMem(bufPtr);
            arr = buf.Substring(0, buf.Length - 1).Split('\0');
            return arr;
        }
        /// <summary>
        /// 读取section下所有键值对.第一列是key,第二列是value
        /// </summary>
        /// <param name="filePath">文件</param>
        /// <param name="section">例如:Section1</param>
        /// <returns></returns>
        public static string[,] ReadSections(string filePath, string section)
        {
            uint MAX_BUFFER = 32767;

            string[] entries = new string[0];
           
            // nSize is counted in characters, so the byte allocation is doubled to hold 32767
            // UTF-16 characters.
            IntPtr pReturnedString = Marshal.AllocCoTaskMem((int)MAX_BUFFER * sizeof(char));

            uint bytesReturned = GetPrivateProfileSection(section, pReturnedString, MAX_BUFFER, filePath);
            // A return of the buffer size minus 2 means the section did not fit; it is then
            // treated like an empty section, and an empty array is returned.
            if ((bytesReturned != MAX_BUFFER - 2) && (bytesReturned != 0))
            {
                // Splitting on the null character with RemoveEmptyEntries turns "a=1\0b=2\0\0"
                // into the entries a=1 and b=2.
                entries = Marshal.PtrToStringAuto(pReturnedString, (int)bytesReturned).Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
            }
            // 释放非托管内存
            Marshal.FreeCoTaskMem(pReturnedString);
            // Rows follow the order of the entries in the file; column 0 is the key and column 1
            // is the value.
            string[,] pairs = new string[entries.Length, 2];
            for (int i = 0; i < entries.Length; i++)
            {
                var index = entries[i].IndexOf('=');
                // Only the first "=" splits an entry. For example, "a=b=c" gives key "a" and value
                // "b=c". A line without "=" is a key with an empty value.
                if (index < 0) index = entries[i].Length;
                pairs[i, 0] = entries[i].Substring(0, index);
                pairs[i, 1] = entries[i].Substring(Math.Min(index + 1, entries[i].Length));
            }

            return pairs;
        }
    }
}
