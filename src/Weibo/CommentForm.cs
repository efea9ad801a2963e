/*
 * Shows a post's comments page by page, lets the user post a new comment, reply to a listed one or
 * delete one of their own, and inserts emoji into the text box. The constructor builds the first
 * hot-comment URL from the post's id and mid and loads it. getCommentList turns each JSON page
 * into list rows whose Tag is the comment record, and selecting the last row fetches the next
 * page. Reply, delete and send each post form data carrying the user's st value through
 * MainForm.submit, then act on the JSON ok field inside the callback.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pellerio;
using Htmls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Web;
using WeiboFeed;

namespace Weibo
{
    public class CommentForm : Form
    {
        /// <summary>
        /// Supplies the id and mid that every request in this form sends.
        /// </summary>
        private Mblog mblog;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RichTextBox contentRichTextBox;
        private System.Windows.Forms.Button sendButton;
        private MSListView commentListView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem 回复评论HToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 删除评论DToolStripMenuItem;
        private System.Windows.Forms.ListView emojiListView;
        private System.Windows.Forms.CheckBox isRepostCheckBox;
        /// <summary>
        /// URL of the first page; a successful reply clears the list and reloads from here, so
        /// paging starts over.
        /// </summary>
        private string curUrl = "";
        public CommentForm(Mblog mblog, string title="发表评论")
        {
            InitializeComponent();
            this.mblog = mblog;
            this.Text = title;
            EmojiList.setEmojiList(emojiListView);
            // max_id=0 requests the first page; getCommentList swaps this number for the server's
            // max_id to build later page URLs.
            curUrl = string.Format("https://m.weibo.cn/comments/hotflow?id={0}&mid={1}&max_id=0&max_id_type=0",mblog.id, mblog.mid);
            this.getCommentList(curUrl);
        }
        private void getCommentList(string url)
        {
            MainForm.submit(url, (cbData) => {
                try {
                    // The comments field of a comment can arrive as false instead of a list;
                    // rewriting it to null lets it deserialize, and the loop below skips null
                    // reply lists.
                    UserComment comment = JsonConvert.DeserializeObject<UserComment>(cbData.content.Replace(@"""comments"":false", @"""comments"":null"));
                    // A failed or empty page adds nothing and does not touch the list's stored
                    // UserComment, so the previous next-page link stays in place.
                    if (comment == null || comment.ok != 1 || comment.data.data.Length < 1) { return; }
                    if (comment.data.max_id != null && comment.data.max_id != "0") {
                        // Example: with max_id=0 in the URL and a returned max_id of "4900", the
                        // next URL carries max_id=4900; a missing or "0" max_id means there is no
                        // further page.
                        comment.nextUrl = Regex.Replace(url, @"max_id=\d+", "max_id=" + comment.data.max_id);
                    }
                    else {
                        comment.nextUrl = null;
                    }
                    HtmlToText h2t = new HtmlToText();
                    List<ListViewItem> lvitems = new List<ListViewItem>();
                    foreach (UserComment.Datum dm in comment.data.data)
                    {
                        ListViewItem lvitem = new ListViewItem();
                        string comments = "";
                        // Nested replies are joined as "name:text//" for each one, so replies by A
                        // "hi" and B "ok" give "A:hi//B:ok//".
                        if (dm.comments != null) {
                            foreach (UserComment.Datum com in dm.comments)
                            {
                                comments = comments + com.user.screen_name + ":" + com.text + "//";
                            }
                        }
                        // Only the nested-reply prefix goes through HtmlToText; the comment's own
                        // plaintext is used as is. Continuing the example, author C with text "x"
                        // gives "A:hi//B:ok//C： x， 发表时间： " followed by created_at.
                        lvitem.Text = h2t.Convert(comments) + dm.user.screen_name + @"： " + dm.plaintext + @"， 发表时间： " + dm.created_at;
                        // The reply, delete and context-menu handlers read the comment back from
                        // Tag; rows without a Datum in Tag are ignored by them.
                        lvitem.Tag = dm;
                        lvitems.Add(lvitem);
                    }
                    // Passes -1 when the list already has rows and 0 when it is empty. The
                    // selection handler expects commentListView.Tag to hold a UserComment with
                    // nextUrl, and this response object is the only UserComment the form hands to
                    // the list.
                    this.commentListView.setRange(lvitems.ToArray(), (commentListView.Items.Count > 0 ? -1 : 0), false, false, null, "", comment, false);
                }
                catch (Exception ex) {
                    MessageBox.Show(ex.Message);
                }
            }, true, "", null, null, "utf-8", null);
        }
        private void CommentForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) this.Close();
        }

        private void commentListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            //如果是最后一项的话，那么获取下一页
            if (commentListView.SelectedItems.Count == 0 || commentListView.SelectedItems[0].Index < commentListView.Items.Count-1) return;
            // nextUrl was set in getCommentList: null means the last page was already loaded.
            UserComment comment = commentListView.Tag as UserComment;
            if (comment.nextUrl != null)
            {
                getCommentList(comment.nextUrl);
            }
            else
            {
                string nopage = "已经没有了...";
                // The end marker is a plain string row, and selecting it makes it the last item
                // again, so this check keeps it from being added twice.
                if (commentListView.Items[commentListView.Items.Count-1].Text != nopage) {
                    commentListView.Items.Add(nopage);
                }
            }
        }

        private void 回复评论HToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The focused row's Datum supplies the comment id; the end marker row has no Datum and
            // makes this return.
            UserComment.Datum datum = commentListView.FocusedItem?.Tag as UserComment.Datum;
            if (datum == null) return;
            string content = contentRichTextBox.Text;
            if (String.IsNullOrEmpty(content)) {
                MessageBox.Show("请先填写要回复的内容哦！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                contentRichTextBox.Focus();
                return;
            }
            MSSound.ding();
            string url = "https://m.weibo.cn/api/comments/reply";
            // The comment id is sent as both reply and cid, dualPost is 1 when the repost box is
            // ticked and 0 otherwise, and the text is URL-encoded for the form body.
            string postData = string.Format("id={0}&reply={1}&content={2}&withReply=1&dualPost={3}&mid={4}&cid={5}&st={6}&_spr=screen%3A1600x900", mblog.id, datum.id, HttpUtility.UrlEncode(content), isRepostCheckBox.Checked ? 1 : 0, mblog.mid, datum.id, MainForm.myUserInfo.st);
            MainForm.submit(url, (cbData) =>
            {
                try {
                    JObject jRoot = JObject.Parse(cbData.content);
                    if (jRoot["ok"].ToString() == "1") {
                        MessageBox.Show((jRoot["msg"] != null ? jRoot["msg"].ToString() : "回复评论成功！"), "OK", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        contentRichTextBox.Clear();
                        // Clearing first makes getCommentList append from an empty list, so the
                        // thread, now including the new reply, is rebuilt from the first page.
                        this.commentListView.Items.Clear();
                        this.getCommentList(this.curUrl);
                    }
                    else
                        MessageBox.Show((jRoot["msg"] != null ? jRoot["msg"].ToString() : "回复评论失败！"), "抱歉", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                catch (Exception ex) {
                    MessageBox.Show(ex.Message, "未知错误");
                }
            }, true, postData, null, null, "utf-8", null);
        }

        private void 删除评论DToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ListViewItem item = commentListView.FocusedItem;
            // The callback removes this captured row, not whatever row is focused when the
            // response arrives.
            UserComment.Datum datum = item?.Tag as UserComment.Datum;
            if (datum == null) return;
            if (MessageBox.Show("确定删除该评论吗？", "删除评论", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;

            string url= "https://m.weibo.cn/comments/destroy";
            string postData = string.Format("cid={0}&st={1}&_spr=screen%3A1600x900",datum.id, MainForm.myUserInfo.st);
            MainForm.submit(url, (cbData) =>
            {
                try {
                    JObject jRoot = JObject.Parse(cbData.content);
                    if (jRoot["ok"].ToString() == "1") {
                        this.commentListView.Items.Remove(item);
                        MessageBox.Show((jRoot["msg"] != null ? jRoot["msg"].ToString() : "删除评论成功！"), "OK", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                        MessageBox.Show((jRoot["msg"] != null ? jRoot["msg"].ToString() : "删除评论失败！"), "抱歉", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                catch (Exception ex) {
                    MessageBox.Show(ex.Message, "未知错误");
                }
            }, true, postData, null, null, "utf-8", null);

        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            // The menu opens only for a selected row that carries a comment with a user; otherwise
            // opening is cancelled.
            if (commentListView.SelectedItems.Count < 1)
            {
                e.Cancel = true;
                return;
            }
            UserComment.Datum datum = commentListView.FocusedItem.Tag as UserComment.Datum;
            if (datum == null || datum.user == null) { e.Cancel = true; return; }
            // Delete is enabled only when the comment's author id equals the logged-in user's id.
            if (datum.user.id == MainForm.myUserInfo.data.user.id) {
                this.删除评论DToolStripMenuItem.Enabled = true;
            } else {
                this.删除评论DToolStripMenuItem.Enabled = false;
            }
        }

        private void sendButton_Click(object sender, EventArgs e)
        {
            string content = contentRichTextBox.Text;
            if (String.IsNullOrEmpty(content)) {
                MessageBox.Show("评论内容不能为空！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                contentRichTextBox.Focus();
                return;
            }
            MSSound.ding();
            string url = "https://m.weibo.cn/api/comments/create";
            // Posts a new top-level comment on mblog; dualPost follows the repost box as 1 or 0.
            string postData = string.Format("id={0}&mid={1}&content={2}&dualPost={3}&st={4}&_spr=screen%3A1600x900", mblog.id, mblog.mid, HttpUtility.UrlEncode(content), isRepostCheckBox.Checked ? 1 : 0, MainForm.myUserInfo.st);
            MainForm.submit(url, (cbData) =>
            {
                try {
                    JObject jRoot = JObject.Parse(cbData.content);
                    if (jRoot["ok"].ToString() == "1")
                    {
                        MessageBox.Show((jRoot["msg"] != null ? jRoot["msg"].ToString() : "发表评论成功！"), "OK", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        // On success the form closes instead of reloading the list.
                        this.Close();
                    }
                    else
                        MessageBox.Show((jRoot["msg"] != null ? jRoot["msg"].ToString() : "发表评论失败！"), "抱歉", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                catch (Exception ex) {
                    MessageBox.Show(ex.Message, "未知错误");
                }
            }, true, postData, null, null, "utf-8", null);
        }

        /// <summary>
        /// Enter on the emoji list inserts the selected emoji into the text box through EmojiList,
        /// the same as a left double click.
        /// </summary>
        private void emojiListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter) {
                EmojiList.setEmojiText(emojiListView, contentRichTextBox);
            }
        }

        private void emojiListView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) {
                EmojiList.setEmojiText(emojiListView, contentRichTextBox);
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
        /// KeyPreview is set here so the form's KeyDown sees Escape even when a child control has
        /// focus.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contentRichTextBox = new System.Windows.Forms.RichTextBox();
            this.sendButton = new System.Windows.Forms.Button();
            this.commentListView = new Pellerio.MSListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.回复评论HToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.删除评论DToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.emojiListView = new System.Windows.Forms.ListView();
            this.isRepostCheckBox = new System.Windows.Forms.CheckBox();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentRichTextBox
            // 
            this.contentRichTextBox.AccessibleName = "评论内容";
            this.contentRichTextBox.Location = new System.Drawing.Point(0, 0);
            this.contentRichTextBox.Name = "contentRichTextBox";
            this.contentRichTextBox.Size = new System.Drawing.Size(539, 288);
            this.contentRichTextBox.TabIndex = 0;
            this.contentRichTextBox.Text = "";
            // 
            // sendButton
            // 
            this.sendButton.Location = new System.Drawing.Point(692, 257);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new System.Drawing.Size(80, 23);
            this.sendButton.TabIndex = 3;
            this.sendButton.Text = "确认发表(&S)";
            this.sendButton.UseVisualStyleBackColor = true;
            this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
            // 
            // commentListView
            // 
            this.commentListView.AccessibleName = "用户评论";
            this.commentListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.commentListView.ContextMenuStrip = this.contextMenuStrip1;
            this.commentListView.Location = new System.Drawing.Point(0, 294);
            this.commentListView.Name = "commentListView";
            this.commentListView.Size = new System.Drawing.Size(788, 356);
            this.commentListView.TabIndex = 4;
            this.commentListView.UseCompatibleStateImageBehavior = false;
            this.commentListView.View = System.Windows.Forms.View.Details;
            this.commentListView.SelectedIndexChanged += new System.EventHandler(this.commentListView_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "用户评论";
            this.columnHeader1.Width = 3000;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.AccessibleName = "上下文";
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.回复评论HToolStripMenuItem,
            this.删除评论DToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(142, 48);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // 回复评论HToolStripMenuItem
            // 
            this.回复评论HToolStripMenuItem.Name = "回复评论HToolStripMenuItem";
            this.回复评论HToolStripMenuItem.Size = new System.Drawing.Size(141, 22);
            this.回复评论HToolStripMenuItem.Text = "回复评论(&H)";
            this.回复评论HToolStripMenuItem.Click += new System.EventHandler(this.回复评论HToolStripMenuItem_Click);
            // 
            // 删除评论DToolStripMenuItem
            // 
            this.删除评论DToolStripMenuItem.Name = "删除评论DToolStripMenuItem";
            this.删除评论DToolStripMenuItem.Size = new System.Drawing.Size(141, 22);
            this.删除评论DToolStripMenuItem.Text = "删除评论(&D)";
            this.删除评论DToolStripMenuItem.Click += new System.EventHandler(this.删除评论DToolStripMenuItem_Click);
            // 
            // emojiListView
            // 
            this.emojiListView.AccessibleName = "表情";
            this.emojiListView.Location = new System.Drawing.Point(558, 0);
            this.emojiListView.Name = "emojiListView";
            this.emojiListView.ShowItemToolTips = true;
            this.emojiListView.Size = new System.Drawing.Size(230, 240);
            this.emojiListView.TabIndex = 1;
            this.emojiListView.UseCompatibleStateImageBehavior = false;
            this.emojiListView.View = System.Windows.Forms.View.SmallIcon;
            this.emojiListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.emojiListView_KeyDown);
            this.emojiListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.emojiListView_MouseDoubleClick);
            // 
            // isRepostCheckBox
            // 
            this.isRepostCheckBox.AutoSize = true;
            this.isRepostCheckBox.Location = new System.Drawing.Point(610, 261);
            this.isRepostCheckBox.Name = "isRepostCheckBox";
            this.isRepostCheckBox.Size = new System.Drawing.Size(72, 16);
            this.isRepostCheckBox.TabIndex = 2;
            this.isRepostCheckBox.Text = "同时转发";
            this.isRepostCheckBox.UseVisualStyleBackColor = true;
            // 
            // CommentForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 641);
            this.Controls.Add(this.isRepostCheckBox);
            this.Controls.Add(this.emojiListView);
            this.Controls.Add(this.commentListView);
            this.Controls.Add(this.sendButton);
            this.Controls.Add(this.contentRichTextBox);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "CommentForm";
            this.Text = "评论微博";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CommentForm_KeyDown);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
