/*
 * Edits which friend groups one user belongs to, and that user's remark. The constructor stores
 * uid, st and remark and calls groupsSelect. groupsSelect fetches all groups plus the user's
 * current groups and shows them as checkable rows, each tagged with its name, gid and original
 * checked state. Confirming compares each row with that snapshot and sends one add or remove
 * request per changed row, then updates the remark if either the old or the new remark is
 * non-empty. Creating a group asks for a name, posts it and reloads the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using Pellerio;
using System.Web;

namespace Weibo
{
    public class SelectGroupForm : Form
    {
        public DialogResult dlgResult;

        private IContainer components = null;
        private Button button1;
        private Button button2;
        private Button button3;
        private ListView listView1;
        private ColumnHeader columnHeader1;
        private TextBox textBox1;
        private Label label1;

        private string userId = "";
        private string stCode = "";
        private string userRemark = "";

        public SelectGroupForm(string uid, string st, string remark)
        {
            InitializeComponent();

            this.dlgResult = DialogResult.Cancel;

            this.stCode = st;
            this.userId = uid;
            this.userRemark = remark;

            // A null remark becomes an empty string, so the text box and the empty-string tests in
            // button2_Click get a value they can compare.
            if (userRemark == null) userRemark = "";

            groupsSelect(userId, stCode, userRemark);
        }

        /// <summary>
        /// 分组选择
        /// </summary>
        private void groupsSelect(string uid, string st, string remark)
        {
            MSSound.navigation();

            string post_url = "https://m.weibo.cn/friendships/groups?uid=" + uid + "&st=" + st;
            // The returned text is deserialized directly below; a reply that cannot be parsed
            // throws, and its message is shown instead of a list.
            string html = MainForm.submit(post_url, null, false);

            GroupList json = null;
            try
            {
                json = JsonConvert.DeserializeObject<GroupList>(html);
                // A null result throws here and is caught below. Either failure returns before the
                // list is filled or the remark box is set.
                if (json.ok != 1)
                {
                    System.Windows.Forms.MessageBox.Show("获取分组列表失败！", "抱歉", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    return;
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, "获取分组列表失败");
                return;
            }

            string isChecked = "0";
            listView1.Items.Clear();
            List<ListViewItem> lsItems = new List<ListViewItem>();
            // Each group is checked against every group the user is already in, so the cost grows
            // with both list lengths.
            foreach (GroupList.List row in json.data.lists)
            {
                ListViewItem lsi = new ListViewItem();
                isChecked = "0";
                foreach (GroupList.List2 row1 in json.data.listed.lists)
                {
                    // Membership is decided by matching a group's gid to the idstr of the user's
                    // groups; the first match checks the row and records "1".
                    if (row.gid == row1.idstr)
                    {
                        lsi.Checked = true;
                        isChecked = "1";
                        break;
                    }
                }
                lsi.Text = row.name;
                // Tag is a 1x3 array {name, gid, isChecked}; setFriendGroup reads the gid at [0,1]
                // and the original state at [0,2].
                lsi.Tag = new string[,] { { row.name, row.gid, isChecked } };

                lsItems.Add(lsi);
            }

            // The first row is selected and focused so that pressing Enter in the list, which
            // confirms, works right away.
            if (lsItems.Count > 0)
            {
                listView1.Items.AddRange(lsItems.ToArray());
                listView1.Items[0].Selected = true;
                listView1.Items[0].Focused = true;
                listView1.Select();

                MSSound.navigation();
            }

            // Reached only after a successful load, since both failure paths return earlier.
            textBox1.Text = remark;
        }

        /// <summary>
        /// 创建分组
        /// </summary>
        private bool groupsCreate(string st)
        {

            InputBox ib = new InputBox("创建分组", "输入分组名称：");
            ib.ShowDialog();

            // A cancelled dialog or an empty name ends here without sending any request.
            if (ib.dlgResult != DialogResult.OK || ib.value == "")
            {
                return false;
            }

            MSSound.start();

            // 建立请求
            string url = "https://m.weibo.cn/friendships/groupscreate";
            string param = "name=" + HttpUtility.UrlEncode(ib.value) + "&st=" + st;
            string html = MainForm.submit(url, null, false, param);

            // Success is judged by finding the text "ok":1 in the raw reply, not by parsing it.
            if (html.IndexOf("\"ok\":1") > 0)
            {
                // 重新加载列表
                groupsSelect(userId, stCode, userRemark);
                System.Windows.Forms.MessageBox.Show("新建分组成功！", "OK", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                return true;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("新建分组失败，请稍后再试！", "抱歉", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return false;
            }
        }

        /// <summary>
        /// 设置好友分组
        /// </summary>
        private void setFriendGroup()
        {
            string post_url = "";
            string post_param = "";

            string post_url_add = "https://m.weibo.cn/friendships/groupsMemberAdd";
            string post_url_del = "https://m.weibo.cn/friendships/groupsMemberDestory";
            foreach (ListViewItem row in listView1.Items)
            {
                string[,] gid = row.Tag as string[,];
                if (gid != null)
                {
                    // Example: a row loaded as "0" and now checked goes to groupsMemberAdd; a row
                    // loaded as "1" and now unchecked goes to groupsMemberDestory; an unchanged
                    // row sends nothing.
                    if (row.Checked == true && gid[0, 2] == "0")
                    {
                        post_url = post_url_add;
                    }
                    else if (row.Checked != true && gid[0, 2] == "1")
                    {
                        post_url = post_url_del;
                    }
                    else
                    {
                        continue;
                    }

                    post_param = "gid=" + gid[0, 1] + "&uid=" + userId + "&st=" + stCode;
                    // One request is sent per changed row. The replies are not examined, so a
                    // failed change shows no message.
                    MainForm.submit(post_url, null, false, post_param);
                }
            }
        }

        /// <summary>
        /// 设置粉丝备注名称
        /// </summary>
        private void setRemark(string newRemark, string remark)
        {
            string url = "https://m.weibo.cn/friendships/remarkUpdate";
            string param = "uid=" + userId + "&st=" + stCode;
            // An empty new remark leaves out the remark field entirely; this is the request sent
            // when an existing remark is cleared.
            if (newRemark != "")
            {
                param += "&remark=" + HttpUtility.UrlEncode(newRemark);
            }

            string html = MainForm.submit(url, null, false, param);

            if (html.IndexOf("\"ok\":1") < 0)
            {
                System.Windows.Forms.MessageBox.Show("设置备注名称失败！", "抱歉", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            groupsCreate(stCode);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            MSSound.start();

            setFriendGroup();

            //  设置粉丝备注
            string newRemark = textBox1.Text;
            // Example: old "a" with new "" still calls setRemark, to clear the remark; old "" with
            // new "" skips the request.
            if (newRemark != "" || userRemark != "")
            {
                setRemark(newRemark, userRemark);
            }

            Close();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void SelectGroupForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        private void listView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Enter in the group list confirms exactly as the 确定 button does.
                button2_Click(sender, e);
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

        private void InitializeComponent()
        {
            this.button1 = new Button();
            this.button2 = new Button();
            this.button3 = new Button();
            this.listView1 = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.textBox1 = new TextBox();
            this.label1 = new Label();
            this.SuspendLayout();

            this.button1.Location = new Point(190, 20);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "新建分组";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);

            this.button2.Location = new Point(90, 49);
            this.button2.Name = "button2";
            this.button2.Size = new Size(75, 23);
            this.button2.TabIndex = 3;
            this.button2.Text = "确定(&O)";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);

            this.button3.Location = new Point(160, 50);
            this.button3.Name = "button3";
            this.button3.Size = new Size(75, 23);
            this.button3.TabIndex = 4;
            this.button3.Text = "取消(&C)";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new EventHandler(this.button3_Click);

            this.listView1.CheckBoxes = true;
            this.listView1.Columns.AddRange(new ColumnHeader[] {
                this.columnHeader1});
            this.listView1.FullRowSelect = true;
            this.listView1.Location = new Point(0, 0);
            this.listView1.Name = "listView1";
            this.listView1.Size = new Size(100, 150);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = View.Details;
            this.listView1.KeyDown += new KeyEventHandler(this.listView1_KeyDown);

            this.columnHeader1.Text = "好友分组";
            this.columnHeader1.Width = 100;

            this.textBox1.Location = new Point(165, 58);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new Size(100, 21);
            this.textBox1.TabIndex = 0;

            this.label1.AutoSize = true;
            this.label1.Location = new Point(173, 66);
            this.label1.Name = "label1";
            this.label1.Size = new Size(41, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "备注：";

            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(292, 271);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.KeyPreview = true;
            this.Name = "SelectGroupForm";
            this.Text = "选择分组";
            this.KeyDown += new KeyEventHandler(this.SelectGroupForm_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Shape of the groups reply: data.lists holds every group by gid and name, and
    /// data.listed.lists holds the groups the user is in, matched by idstr.
    /// </summary>
    public class GroupList
    {
        public class List
        {
            public string gid { get; set; }
            public string name { get; set; }

            public override string ToString()
            {
                return name;
            }
        }

        public class List2
        {
            public string id { get; set; }
            public string idstr { get; set; }
            public string gid { get; set; }
            public string name { get; set; }
            public string mode { get; set; }
            public int? visible { get; set; }

            public override string ToString()
            {
                return name;
            }
        }

        public class Listed
        {
            public Nullable<long> uid { get; set; }
            public List2[] lists { get; set; }
        }

        public class Data
        {
            public List[] lists { get; set; }
            public Listed listed { get; set; }
        }

        /// <summary>
        /// groupsSelect treats any value other than 1, including null, as failure.
        /// </summary>
        public int? ok { get; set; }
        public Data data { get; set; }
    }
}
