/*
 * Shows a dialog that publishes a new post. The constructor keeps the st code, sets visibility to
 * the first entry and fills the emoji list. The emoji handlers insert into the text box. The
 * submit handler checks the text, maps the visibility choice and posts it, setting result and
 * closing the form only when the reply has ok == 1.
 */
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using Pellerio;
using WeiboFeed;

namespace Weibo
{
    /// <summary>
    /// 发布微博表单。
    /// </summary>
    public class SendForm : Form
    {
        /// <summary>
        /// Set to true only in the success branch of submitButton_Click, so a caller reading it
        /// after the dialog closes can tell whether a post was made.
        /// </summary>
        public bool result;
        private string st;

        private IContainer components = null;
        private RichTextBox contentRichTextBox;
        private ListView emojiListView;
        private ComboBox visibleComboBox;
        private Button submitButton;

        /// <summary>
        /// 构造。
        /// </summary>
        /// <param name="st">验证码。</param>
        public SendForm(string st)
        {
            InitializeComponent();

            // 保存验证码。
            this.st = st;

            // 设置可见性（默认：公开）。
            visibleComboBox.SelectedIndex = 0;

            // 初始化表情。
            EmojiList.setEmojiList(emojiListView);
        }

        /// <summary>
        /// 表单按键事件。
        /// </summary>
        private void SendForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// 确认发布单击事件。
        /// </summary>
        private void submitButton_Click(object sender, EventArgs e)
        {
            string content = contentRichTextBox.Text;

            // Empty text is refused before any request is sent, and focus goes back to the text
            // box.
            if (string.IsNullOrEmpty(content))
            {
                MessageBox.Show("正文内容不能为空！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                contentRichTextBox.Focus();
                return;
            }

            // Same mapping as in the repost form: index 1 sends 6, index 2 sends 1, and anything
            // else sends 0.
            int visible = visibleComboBox.SelectedIndex;
            if (visible == 1)
            {
                visible = 6;
            }
            else if (visible == 2)
            {
                visible = 1;
            }
            else
            {
                visible = 0;
            }

            string url = "https://m.weibo.cn/api/statuses/update";
            // The content is URL-encoded, and the st code travels in the request body.
            string param = $"content={HttpUtility.UrlEncode(content)}&visible={visible}&st={st}";

            MainForm.submit(url, (cbData) =>
            {
                try
                {
                    JObject jo = JObject.Parse(cbData.content);
                    // A missing ok field throws on ToString and is reported by the catch; a
                    // failure reply keeps the form open with the text intact.
                    if (jo["ok"].ToString() == "1")
                    {
                        result = true;
                        MessageBox.Show("发布微博成功！", "OK", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        Close();
                    }
                    else
                    {
                        MessageBox.Show("发布微博失败！", "抱歉", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "未知错误");
                }
            }, true, param);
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
        /// 表情按键事件。
        /// </summary>
        private void emojiListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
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
            this.emojiListView = new ListView();
            this.visibleComboBox = new ComboBox();
            this.submitButton = new Button();
            this.SuspendLayout();

            this.contentRichTextBox.AccessibleName = "内容";
            this.contentRichTextBox.Location = new Point(0, 0);
            this.contentRichTextBox.Name = "contentRichTextBox";
            this.contentRichTextBox.Size = new Size(480, 293);
            this.contentRichTextBox.TabIndex = 0;
            this.contentRichTextBox.Text = "";

            this.emojiListView.AccessibleName = "表情";
            this.emojiListView.Location = new Point(493, 0);
            this.emojiListView.Name = "emojiListView";
            this.emojiListView.ShowItemToolTips = true;
            this.emojiListView.Size = new Size(230, 220);
            this.emojiListView.TabIndex = 1;
            this.emojiListView.UseCompatibleStateImageBehavior = false;
            this.emojiListView.View = View.SmallIcon;
            this.emojiListView.KeyDown += new KeyEventHandler(this.emojiListView_KeyDown);
            this.emojiListView.MouseDoubleClick += new MouseEventHandler(this.emojiListView_MouseDoubleClick);

            this.visibleComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.visibleComboBox.FormattingEnabled = true;
            this.visibleComboBox.Items.AddRange(new object[] {
                "公开",
                "朋友圈",
                "私密"});
            this.visibleComboBox.Location = new Point(493, 242);
            this.visibleComboBox.Name = "visibleComboBox";
            this.visibleComboBox.Size = new Size(100, 20);
            this.visibleComboBox.TabIndex = 3;

            this.submitButton.Location = new Point(624, 240);
            this.submitButton.Name = "submitButton";
            this.submitButton.Size = new Size(80, 23);
            this.submitButton.TabIndex = 4;
            this.submitButton.Text = "确认发布(&S)";
            this.submitButton.UseVisualStyleBackColor = true;
            this.submitButton.Click += new EventHandler(this.submitButton_Click);

            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(721, 289);
            this.Controls.Add(this.submitButton);
            this.Controls.Add(this.visibleComboBox);
            this.Controls.Add(this.emojiListView);
            this.Controls.Add(this.contentRichTextBox);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "SendForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "写微博";
            this.KeyDown += new KeyEventHandler(this.SendForm_KeyDown);
            this.ResumeLayout(false);
        }
    }
}
