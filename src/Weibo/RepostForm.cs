/*
 * Shows a dialog that reposts one post and lists the post's existing reposts page by page. The
 * constructor stores the post and the st code, fills the emoji list and loads page 1.
 * getRepostList parses each reply, works out the next page URL and appends rows to msListView,
 * keeping the newest reply in msListView.Tag. Selecting the last row reads that tag to fetch the
 * next page or to add an end marker. The send button posts the text, a visibility code and the
 * comment flag, and closes the form on success.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using Pellerio;
using WeiboFeed;

namespace Weibo
{
    /// <summary>
    /// 转发微博表单。
    /// </summary>
    public class RepostForm : Form
    {
        /// <summary>
        /// Supplies id for the repost list URL, and both id and mid for the repost request.
        /// </summary>
        private Mblog mblog;
        /// <summary>
        /// Sent as the st field of the repost request body.
        /// </summary>
        private string st;

        private IContainer components = null;
        private RichTextBox contentRichTextBox;
        private Button sendButton;
        private MSListView msListView;
        private ColumnHeader columnHeader1;
        private ListView emojiListView;
        private CheckBox isCommentCheckBox;
        private ComboBox visibleComboBox;

        /// <summary>
        /// 构造。
        /// </summary>
        /// <param name="mblog">微博对象。</param>
        /// <param name="st">st码。</param>
        public RepostForm(Mblog mblog, string st)
        {
            InitializeComponent();

            this.mblog = mblog;
            this.st = st;

            // Selects the first visibility entry, so an untouched box maps to visible=0 when
            // sending.
            visibleComboBox.SelectedIndex = 0;

            EmojiList.setEmojiList(emojiListView);

            // Only page 1 is built here; each later URL is made by rewriting the page number of
            // the one before it.
            string url = $"https://m.weibo.cn/api/statuses/repostTimeline?id={mblog.id}&page=1";
            getRepostList(url);
        }

        /// <summary>
        /// 获取转发列表。
        /// </summary>
        /// <param name="url">请求路径。</param>
        private void getRepostList(string url)
        {
            MainForm.submit(url, (cbData) =>
            {
                try
                {
                    UserRepost json = Newtonsoft.Json.JsonConvert.DeserializeObject<UserRepost>(cbData.content);

                    // A null reply, an ok other than 1 or an empty page adds no rows and leaves
                    // msListView.Tag on the earlier reply, so that reply's nextUrl is reused the
                    // next time the last row is selected; a missing data object throws and lands
                    // in the catch.
                    if (json == null || json.ok != 1 || json.data.data.Length < 1)
                    {
                        return;
                    }

                    // 设置下一页链接地址。
                    var m = Regex.Match(url, @"page=(\d+)", RegexOptions.IgnoreCase);
                    if (m.Groups.Count > 1)
                    {
                        // Example: for a URL ending page=1 with data.max 3, 1 < 3 gives a nextUrl
                        // ending page=2; at page=3, 3 < 3 fails and nextUrl becomes null, which
                        // the selection handler treats as the end.
                        int page = Convert.ToInt32(m.Groups[1].Value);
                        if (page < json.data.max)
                        {
                            json.nextUrl = Regex.Replace(url, @"page=\d+", @"page=" + (page + 1));
                        }
                        else
                        {
                            json.nextUrl = null;
                        }
                    }

                    List<ListViewItem> items = new List<ListViewItem>();

                    foreach (UserRepost.Datum item in json.data.data)
                    {
                        ListViewItem lvi = new ListViewItem();
                        // Each row shows the screen name, the plain text and the creation time;
                        // the whole datum is kept in Tag.
                        lvi.Text = string.Format("{0}： {1}， 发表时间： {2}", item.user.screen_name, item.plaintext, item.created_at);
                        lvi.Tag = item;
                        items.Add(lvi);
                    }

                    // Pages are appended: the first batch is passed 0 and later batches -1 for an
                    // empty list versus a filled one; the reply object goes in as the tag, which
                    // the selection handler reads back from msListView.Tag.
                    msListView.setRange(items.ToArray(), msListView.Items.Count > 0 ? -1 : 0, false, tag: json, clear: false);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
            }, true);
        }

        /// <summary>
        /// 列表选中项改变事件。
        /// </summary>
        private void msListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // More is loaded only when the selection reaches the last row, so moving within earlier
            // rows never sends a request.
            if ((msListView.SelectedItems.Count == 0) || (msListView.SelectedItems[0].Index < msListView.Items.Count - 1))
            {
                return;
            }

            UserRepost nextTag = msListView.Tag as UserRepost;

            // nextUrl was worked out when that page loaded, so null here means the page at
            // data.max has already been shown.
            if (nextTag.nextUrl != null)
            {
                getRepostList(nextTag.nextUrl);
            }
            else
            {
                string lastTip = "已经没有了...";
                // The end marker is added at most once, however often the last row is reselected.
                if (msListView.Items[msListView.Items.Count - 1].Text != lastTip)
                    msListView.Items.Add(lastTip);
            }
        }

        /// <summary>
        /// 表单按键事件。
        /// </summary>
        private void RepostForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set, so Escape closes the form even while a child control has focus.
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// 转发微博单击事件。
        /// </summary>
        private void sendButton_Click(object sender, EventArgs e)
        {
            string content = contentRichTextBox.Text;

            bool isComment = isCommentCheckBox.Checked;
            int visible = 0;
            
            // Maps the combo position to the visible value that is sent: index 1 (朋友圈) sends 6,
            // index 2 (私密) sends 1, and any other index sends 0.
            switch (visibleComboBox.SelectedIndex)
            {
                case 1:
                    visible = 6;
                    break;

                case 2:
                    visible = 1;
                    break;

                default:
                    visible = 0;
                    break;
            }

            MSSound.start();

            string url = "https://m.weibo.cn/api/statuses/repost";
            // The content is URL-encoded, and dualPost is 1 when 同时评论 is checked, otherwise 0.
            // Empty text is not rejected here, unlike in SendForm.
            string param = $"id={mblog.id}&mid={mblog.mid}&content={HttpUtility.UrlEncode(content)}&visible={visible}&dualPost={(isComment ? 1 : 0)}&st={st}&_spr=screen%3A1600x900";

            MainForm.submit(url, (cbData) =>
            {
                try
                {
                    JObject jo = JObject.Parse(cbData.content);
                    // A reply with no ok field makes jo["ok"] null, so the ToString call throws
                    // and the catch reports it as 未知错误.
                    if (jo["ok"].ToString() == "1")
                    {
                        // The server's msg is shown when present. Only ok == 1 closes the form, so
                        // after a failure the typed text stays for another try.
                        MessageBox.Show(jo["msg"] != null ? jo["msg"].ToString() : "转发成功！", "OK", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        Close();
                    }
                    else
                    {
                        MessageBox.Show(jo["msg"] != null ? jo["msg"].ToString() : "转发失败！", "抱歉", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "未知错误");
                }
            }, true, param);
        }

        /// <summary>
        /// 表情按键事件。
        /// </summary>
        private void emojiListView_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the emoji list acts like a left double-click, so an emoji can be inserted
            // from the keyboard.
            if (e.KeyCode == Keys.Return)
            {
                EmojiList.setEmojiText(emojiListView, contentRichTextBox);
            }
        }

        /// <summary>
        /// 表情双击事件。
        /// </summary>
        private void emojiListView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                EmojiList.setEmojiText(emojiListView, contentRichTextBox);
            }
        }

        /// <summary>
        /// 释放资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 初始化控件。
        /// </summary>
        private void InitializeComponent()
        {
            this.contentRichTextBox = new RichTextBox();
            this.sendButton = new Button();
            this.emojiListView = new ListView();
            this.isCommentCheckBox = new CheckBox();
            this.visibleComboBox = new ComboBox();
            this.msListView = new MSListView();
            this.columnHeader1 = new ColumnHeader();
            this.SuspendLayout();

            this.contentRichTextBox.AccessibleName = "说点什么……";
            this.contentRichTextBox.Location = new Point(0, 0);
            this.contentRichTextBox.Name = "contentRichTextBox";
            this.contentRichTextBox.Size = new Size(544, 293);
            this.contentRichTextBox.TabIndex = 0;
            this.contentRichTextBox.Text = "";

            this.sendButton.Location = new Point(681, 273);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new Size(80, 23);
            this.sendButton.TabIndex = 4;
            this.sendButton.Text = "确认转发(&S)";
            this.sendButton.UseVisualStyleBackColor = true;
            this.sendButton.Click += new EventHandler(this.sendButton_Click);

            this.emojiListView.AccessibleName = "表情";
            this.emojiListView.Location = new Point(561, 0);
            this.emojiListView.Name = "emojiListView";
            this.emojiListView.ShowItemToolTips = true;
            this.emojiListView.Size = new Size(230, 220);
            this.emojiListView.TabIndex = 1;
            this.emojiListView.UseCompatibleStateImageBehavior = false;
            this.emojiListView.View = View.SmallIcon;
            this.emojiListView.KeyDown += new KeyEventHandler(this.emojiListView_KeyDown);
            this.emojiListView.MouseDoubleClick += new MouseEventHandler(this.emojiListView_MouseDoubleClick);

            this.isCommentCheckBox.AutoSize = true;
            this.isCommentCheckBox.Location = new Point(593, 277);
            this.isCommentCheckBox.Name = "isCommentCheckBox";
            this.isCommentCheckBox.Size = new Size(72, 16);
            this.isCommentCheckBox.TabIndex = 3;
            this.isCommentCheckBox.Text = "同时评论";
            this.isCommentCheckBox.UseVisualStyleBackColor = true;

            this.visibleComboBox.AccessibleName = "可见性";
            this.visibleComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.visibleComboBox.FormattingEnabled = true;
            this.visibleComboBox.Items.AddRange(new object[] {
                "公开",
                "朋友圈",
                "私密"});
            this.visibleComboBox.Location = new Point(593, 236);
            this.visibleComboBox.Name = "visibleComboBox";
            this.visibleComboBox.Size = new Size(179, 20);
            this.visibleComboBox.TabIndex = 2;

            this.msListView.Columns.AddRange(new ColumnHeader[] {
                this.columnHeader1});
            this.msListView.Location = new Point(0, 311);
            this.msListView.Name = "msListView";
            this.msListView.Size = new Size(791, 250);
            this.msListView.TabIndex = 5;
            this.msListView.UseCompatibleStateImageBehavior = false;
            this.msListView.View = View.Details;
            this.msListView.SelectedIndexChanged += new EventHandler(this.msListView_SelectedIndexChanged);

            this.columnHeader1.Text = "转发列表";
            this.columnHeader1.Width = 3000;

            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(784, 561);
            this.Controls.Add(this.visibleComboBox);
            this.Controls.Add(this.isCommentCheckBox);
            this.Controls.Add(this.emojiListView);
            this.Controls.Add(this.msListView);
            this.Controls.Add(this.sendButton);
            this.Controls.Add(this.contentRichTextBox);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "RepostForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "转发微博";
            this.KeyDown += new KeyEventHandler(this.RepostForm_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
