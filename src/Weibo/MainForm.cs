/*
 * Main window of a client for the mobile Weibo site, and home of submit, through which every
 * request carries the stored cookie. When shown, it signs in, asking for a cookie if none is
 * stored, then loads the main menu. Each page is built by a loader that fetches data and turns
 * each entry into a list item whose Tag carries its action. The loader hands those items to
 * setList, which puts them into the list view's history and keeps the loader so F5 can rebuild the
 * page. Backspace goes back, and the context menu acts on the focused post.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using ConfigInfo;
using Pellerio;
using WeiboFeed;
using static Weibo.RefreshListHelper;

namespace Weibo
{
    /// <summary>
    /// 主窗口：一个列表，Enter 打开，Backspace 返回，F5 刷新。
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Set first, since MyUserInfo's constructor reads it.
        /// </summary>
        public static Regedit regedit = new Regedit();

        /// <summary>
        /// The signed-in user, set once the profile has been read.
        /// </summary>
        public static MyUserInfo myUserInfo;

        /// <summary>
        /// Sends a request to the service with the signed-in cookie. An empty postData is a GET,
        /// any other a form POST. Async replies come to callBack on the UI thread, and each call
        /// gets its own AsyncRequest unless one is passed, so one job's request never aborts
        /// another's. isAsync false blocks and returns the body, "" for a failed request.
        /// </summary>
        public static string submit(string url, Action<AsyncRequest.CallBackData> callBack, bool isAsync = true, string postData = "", object moreData = null, AsyncRequest request = null, string charset = null, Dictionary<string, string> headers = null)
        {
            url = url.Replace("https://m.weibo.cn", Properties.Settings.Default.serviceBase);
            // Copying first keeps the caller's dictionary free of the Cookie entry added below.
            headers = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
            string cookie = regedit.ReadRegeditKeyToString("cookie");
            // Regedit returns "" for a missing value, so an unsigned-in request goes without a
            // Cookie header.
            if (cookie != "")
            {
                headers["Cookie"] = cookie;
            }

            if (!isAsync)
            {
                // In the blocking path, callBack runs on the calling thread before submit returns.
                string html = string.IsNullOrEmpty(postData) ? Request.get(url, charset, headers) : Request.post(url, postData, charset, headers);
                callBack?.Invoke(new AsyncRequest.CallBackData(url, html, moreData));
                return html;
            }

            if (request == null)
            {
                request = new AsyncRequest(true);
            }
            if (string.IsNullOrEmpty(postData))
            {
                request.asyncGet(url, callBack, moreData, charset, headers);
            }
            else
            {
                request.asyncPost(url, postData, callBack, moreData, charset, headers);
            }
            // The async path always returns "", and the reply reaches the caller only through
            // callBack.
            return "";
        }

        private IContainer components = null;
        private MSListView listView;
        private ColumnHeader columnHeader1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem 查看VToolStripMenuItem;
        private ToolStripMenuItem 评论CToolStripMenuItem;
        private ToolStripMenuItem 转发RToolStripMenuItem;
        private ToolStripMenuItem 播放视频PToolStripMenuItem;
        private ToolStripMenuItem 分组备注GToolStripMenuItem;

        private RefreshListHelper refreshHelper = new RefreshListHelper();
        private BassPlayer player = new BassPlayer();

        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            // The connecting sound of slow requests plays through BASS.
            player.Init();
            signIn();
        }

        /// <summary>
        /// 登录：没有 cookie 时请用户输入，并保存它和服务给它的 st。
        /// </summary>
        private void signIn()
        {
            // Its constructor reads the stored values through regedit, which is why regedit is
            // initialized first.
            MyUserInfo userInfo = new MyUserInfo();
            if (string.IsNullOrEmpty(userInfo.cookie))
            {
                MSSound.notLogin();
                InputBox box = new InputBox("登录", "请输入 Cookie：");
                box.ShowDialog();
                // Closing the main form here ends the program, since Program runs it as the
                // application's main form.
                if (box.dlgResult != DialogResult.OK || box.value == "")
                {
                    Close();
                    return;
                }
                // The cookie must be stored before the config call below, because submit reads it
                // from the registry, not from the box.
                regedit.WriteRegeditKey("cookie", box.value);
                string st = "";
                try
                {
                    // Any failure gives st "": a failed request's "" makes JObject.Parse throw,
                    // and a reply with no data or st member throws when indexed.
                    st = JObject.Parse(submit("https://m.weibo.cn/api/config", null, false))["data"]["st"].ToString();
                }
                catch (Exception)
                {
                }
                regedit.WriteRegeditKey("st", st);
                userInfo.initial();
            }
            // myUserInfo is set even when info is null. In that case no list is loaded and the
            // window stays empty.
            userInfo.Back_GetST(info =>
            {
                myUserInfo = info;
                if (info != null)
                {
                    showMainList(new ListMoreData());
                }
            });
        }

        /// <summary>
        /// Shows the list, and when it is a new one keeps the page being left in the history and
        /// its loader for F5.
        /// </summary>
        private void setList(List<ListViewItem> items, string name, ListMoreData data, Action<ListMoreData> loader)
        {
            // Only a new page replaces the F5 loader; redisplaying a page with isSaveHistory false
            // keeps the one already stored.
            if (data.isSaveHistory)
            {
                refreshHelper.lastGetListAction = loader;
            }
            listView.setRange(items.ToArray(), data.index, data.isSaveHistory, data.isActive, null, name);
        }

        private static ListViewItem actionItem(string text, Action activation)
        {
            // The BaseAction handlers attached to listView in InitializeComponent read this Tag to
            // run the item.
            return new ListViewItem { Text = text, Tag = new BaseAction { activation = activation } };
        }

        /// <summary>
        /// An empty cursor or max_id, or "0", marks the last page.
        /// </summary>
        private static bool hasMore(string cursor)
        {
            // For example, "" and "0" give false, while any other cursor string gives true.
            return !string.IsNullOrEmpty(cursor) && cursor != "0";
        }

        private void showMainList(ListMoreData data)
        {
            // If config is null or lacks groups or channels, the empty arrays below still leave
            // the four fixed entries.
            new Config().getConfig(config =>
            {
                List<ListViewItem> items = new List<ListViewItem>();
                items.Add(actionItem("首页", () => showTimeline("首页", (callBack, cursor) => new Cards().getHomeTimeline(callBack, cursor), "0", new ListMoreData())));
                items.Add(actionItem("我的微博", () => showTimeline("我的微博", new Cards().getMyTimeline, "0", new ListMoreData())));
                items.Add(actionItem("提到我的", () => showAtme(1, -1, new ListMoreData())));
                items.Add(actionItem("写微博", () => new SendForm(myUserInfo.st).ShowDialog()));
                foreach (Group group in config?.data?.groups ?? new Group[0])
                {
                    // The foreach variable is a fresh variable on each pass in C# 5 and later, so
                    // each item opens its own group, not the last one.
                    items.Add(actionItem(group.name, () => showFeed(group.name, group.getData, "", new ListMoreData())));
                }
                foreach (Channel channel in config?.data?.channel ?? new Channel[0])
                {
                    items.Add(actionItem(channel.name, () => showFeed(channel.name, channel.getData, "", new ListMoreData())));
                }
                setList(items, "主菜单", data, showMainList);
            });
        }

        /// <summary>
        /// Home or my posts; getTimeline is Cards.getHomeTimeline or Cards.getMyTimeline.
        /// </summary>
        private void showTimeline(string name, Action<Action<Cards>, string> getTimeline, string cursor, ListMoreData data)
        {
            getTimeline(cards =>
            {
                List<ListViewItem> items = postItems(cards.card_group);
                if (hasMore(cards.next_cursor))
                {
                    // The next-page item loads next_cursor, while the F5 loader below keeps this
                    // page's cursor, so F5 reloads the page shown.
                    items.Add(actionItem("下一页", () => showTimeline(name, getTimeline, cards.next_cursor, new ListMoreData())));
                }
                setList(items, name, data, d => showTimeline(name, getTimeline, cursor, d));
            }, cursor);
        }

        private void showAtme(int page, int maxPage, ListMoreData data)
        {
            new Cards().getAtmeTimeline(cards =>
            {
                List<ListViewItem> items = postItems(cards.card_group);
                // Each page number p reloads with the iMaxPage from this reply as maxPage.
                Pager.setPagerInfo(new Pager { now = cards.iPage, total = cards.iMaxPage }, p => showAtme(p, cards.iMaxPage, new ListMoreData()), ref items);
                setList(items, "提到我的", data, d => showAtme(page, maxPage, d));
            }, page, maxPage);
        }

        /// <summary>
        /// A group's or a channel's feed; getData is Group.getData or Channel.getData.
        /// </summary>
        private void showFeed(string name, Action<string, Action<Feed>> getData, string url, ListMoreData data)
        {
            getData(url, feed =>
            {
                List<ListViewItem> items = postItems(feed.data.statuses);
                if (hasMore(feed.data.max_id_str))
                {
                    // The first page is requested with url "", and later pages follow the feed's
                    // nextUrl.
                    items.Add(actionItem("下一页", () => showFeed(name, getData, feed.nextUrl, new ListMoreData())));
                }
                setList(items, name, data, d => showFeed(name, getData, url, d));
            });
        }

        /// <summary>
        /// Each post is its own item's action: Enter views it, and its menu shows what applies.
        /// </summary>
        private List<ListViewItem> postItems(IEnumerable<Mblog> posts)
        {
            List<ListViewItem> items = new List<ListViewItem>();
            foreach (Mblog post in posts ?? new Mblog[0])
            {
                // Each Mblog carries its own actions, so the same object works both as the list
                // item's Tag and as the handler of its menu.
                post.activation = () => viewPost(post);
                post.menuStripOpening = (sender, e) =>
                {
                    查看VToolStripMenuItem.Visible = true;
                    评论CToolStripMenuItem.Visible = true;
                    转发RToolStripMenuItem.Visible = true;
                    播放视频PToolStripMenuItem.Visible = videoUrl(post) != null;
                    // This matches the user check in the group and remark handler, so that item
                    // only appears when it can act.
                    分组备注GToolStripMenuItem.Visible = post.user != null;
                };
                items.Add(new ListViewItem { Text = post.ToString(), Tag = post });
            }
            return items;
        }

        private static string videoUrl(Mblog post)
        {
            string url = post.page_info?.media_info?.stream_url;
            return string.IsNullOrEmpty(url) ? null : url;
        }

        private Mblog focusedPost
        {
            // Main menu and next-page items carry a plain BaseAction, so this gives null for them
            // and the post menu actions do nothing.
            get { return listView.FocusedItem?.Tag as Mblog; }
        }

        private void viewPost(Mblog post)
        {
            // A post without a user is titled "微博".
            new ContentForm(post.user?.screen_name ?? "微博", post.text, true, true, "https://m.weibo.cn/detail/" + post.id).ShowDialog();
        }

        private void 查看VToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (focusedPost != null) viewPost(focusedPost);
        }

        private void 评论CToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (focusedPost != null) new CommentForm(focusedPost).ShowDialog();
        }

        private void 转发RToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // myUserInfo is not null here, because post lists are reachable only after sign-in
            // returned a non-null info.
            if (focusedPost != null) new RepostForm(focusedPost, myUserInfo.st).ShowDialog();
        }

        private void 播放视频PToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (focusedPost != null && videoUrl(focusedPost) != null) new PlayerForm(videoUrl(focusedPost)).ShowDialog();
        }

        private void 分组备注GToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Mblog post = focusedPost;
            if (post?.user != null) new SelectGroupForm(post.user.id, myUserInfo.st, post.user.remark).ShowDialog();
        }

        private void listView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Back)
            {
                // The loader of the page left goes with it, so F5 reloads the page shown.
                if (listView.historyBack())
                {
                    refreshHelper.lastGetListAction = null;
                }
                // The key is suppressed whether or not there was a page to go back to.
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.F5)
            {
                refreshHelper.refresh(listView);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// BaseAction.listView_KeyDown is attached before the form's own KeyDown handler, so it
        /// runs first for every key.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.listView = new MSListView();
            this.columnHeader1 = new ColumnHeader();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.查看VToolStripMenuItem = new ToolStripMenuItem();
            this.评论CToolStripMenuItem = new ToolStripMenuItem();
            this.转发RToolStripMenuItem = new ToolStripMenuItem();
            this.播放视频PToolStripMenuItem = new ToolStripMenuItem();
            this.分组备注GToolStripMenuItem = new ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();

            this.listView.AccessibleName = "主菜单";
            this.listView.Columns.AddRange(new ColumnHeader[] {
                this.columnHeader1});
            this.listView.ContextMenuStrip = this.contextMenuStrip1;
            this.listView.Dock = DockStyle.Fill;
            this.listView.FullRowSelect = true;
            this.listView.HideSelection = false;
            this.listView.MultiSelect = false;
            this.listView.Name = "listView";
            this.listView.TabIndex = 0;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = View.Details;
            this.listView.KeyDown += new KeyEventHandler(BaseAction.listView_KeyDown);
            this.listView.KeyDown += new KeyEventHandler(this.listView_KeyDown);
            this.listView.DoubleClick += new EventHandler(BaseAction.listView_DoubleClick);

            this.columnHeader1.Text = "内容";
            this.columnHeader1.Width = 3000;

            this.contextMenuStrip1.AccessibleName = "上下文";
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
                this.查看VToolStripMenuItem,
                this.评论CToolStripMenuItem,
                this.转发RToolStripMenuItem,
                this.播放视频PToolStripMenuItem,
                this.分组备注GToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Opening += new CancelEventHandler(BaseAction.contextMenuStrip_Opening);

            this.查看VToolStripMenuItem.Name = "查看VToolStripMenuItem";
            this.查看VToolStripMenuItem.Text = "查看(&V)";
            this.查看VToolStripMenuItem.Click += new EventHandler(this.查看VToolStripMenuItem_Click);

            this.评论CToolStripMenuItem.Name = "评论CToolStripMenuItem";
            this.评论CToolStripMenuItem.Text = "评论(&C)";
            this.评论CToolStripMenuItem.Click += new EventHandler(this.评论CToolStripMenuItem_Click);

            this.转发RToolStripMenuItem.Name = "转发RToolStripMenuItem";
            this.转发RToolStripMenuItem.Text = "转发(&R)";
            this.转发RToolStripMenuItem.Click += new EventHandler(this.转发RToolStripMenuItem_Click);

            this.播放视频PToolStripMenuItem.Name = "播放视频PToolStripMenuItem";
            this.播放视频PToolStripMenuItem.Text = "播放视频(&P)";
            this.播放视频PToolStripMenuItem.Click += new EventHandler(this.播放视频PToolStripMenuItem_Click);

            this.分组备注GToolStripMenuItem.Name = "分组备注GToolStripMenuItem";
            this.分组备注GToolStripMenuItem.Text = "设置分组和备注(&G)";
            this.分组备注GToolStripMenuItem.Click += new EventHandler(this.分组备注GToolStripMenuItem_Click);

            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(784, 561);
            this.Controls.Add(this.listView);
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "微博";
            this.Shown += new EventHandler(this.MainForm_Shown);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
