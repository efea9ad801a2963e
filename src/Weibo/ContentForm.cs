/*
 * Shows a piece of HTML as plain text and lists the links in it, headed by the original address,
 * so the user can open any of them in a browser with Enter. The constructor keeps the raw HTML in
 * longText, converts a copy for display, then calls getLink. getLink scans the raw HTML for
 * anchors and builds the rows, and each row's Tag holds the URL that the key handler opens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Pellerio;
using Htmls;

namespace Weibo
{
    public class ContentForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RichTextBox contentRichTextBox;
        private MSListView linkListView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        /// <summary>
        /// Raw HTML kept for link extraction, since the text box only holds the converted text.
        /// </summary>
        private string longText = "";
        public ContentForm(string title, string content, bool readOnly = true, bool wordWrap=false, string rawUrl="")
        {
            this.InitializeComponent();
            longText = content;
            this.Text = title;
            HtmlToText h2t = new HtmlToText();
            this.contentRichTextBox.Text = h2t.Convert(content);
            this.contentRichTextBox.Width = this.ClientSize.Width;
            this.contentRichTextBox.ReadOnly = readOnly;
            this.contentRichTextBox.WordWrap = wordWrap;
            this.linkListView.Width = this.ClientSize.Width;
            // The original-address row is always the first row, even when rawUrl is empty.
            this.getLink(rawUrl);
        }
        private void ContentForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) this.Close();
        }
        private void getLink(string rawUrl)
        {
            List<ListViewItem> lvitems = new List<ListViewItem>();
            ListViewItem lvitem = new ListViewItem();
            lvitem.Text = "原文地址";
            lvitem.SubItems.Add(rawUrl);
            lvitem.Tag = rawUrl;
            lvitems.Add(lvitem);

            //获取链接
            System.Text.RegularExpressions.MatchCollection mList = System.Text.RegularExpressions.Regex.Matches(longText, @"<a[^>]+href\s*=\s*[""'](http[^""']+)[""'][^>]*>\s*(.+?)\s*</a>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            if (mList.Count > 0)
            {
                HtmlToText h2t = new HtmlToText();
                foreach (System.Text.RegularExpressions.Match m in mList)
                {
                    lvitem = new ListViewItem();
                    // The link text may hold inner tags, so it is converted to plain text for the
                    // name column.
                    lvitem.Text = h2t.Convert(m.Groups[2].Value);
                    lvitem.SubItems.Add(m.Groups[1].Value);
                    lvitem.Tag = m.Groups[1].Value;
                    lvitems.Add(lvitem);
                }
            }
            if (lvitems.Count > 0)
            {
                MSSound.navigation();
                this.linkListView.setRange(lvitems.ToArray(), 0, true, false, null, "", null, true);
            }
        }
        private void linkListView_KeyDown(object sender, KeyEventArgs e)
        {
            // Acts only on Enter with a row selected, opening the focused row's Tag string.
            if (linkListView.SelectedItems.Count < 1 || e.KeyCode != Keys.Return) return;
            MSSound.start();
            CommonFunctions.openBrowser(linkListView.FocusedItem.Tag.ToString());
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
            this.contentRichTextBox = new System.Windows.Forms.RichTextBox();
            this.linkListView = new Pellerio.MSListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // contentRichTextBox
            // 
            this.contentRichTextBox.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.contentRichTextBox.Location = new System.Drawing.Point(0, 0);
            this.contentRichTextBox.Name = "contentRichTextBox";
            this.contentRichTextBox.Size = new System.Drawing.Size(785, 350);
            this.contentRichTextBox.TabIndex = 0;
            this.contentRichTextBox.Text = "";
            this.contentRichTextBox.ZoomFactor = 2F;
            // 
            // linkListView
            // 
            this.linkListView.AccessibleName = "超链接";
            this.linkListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.linkListView.HideSelection = false;
            this.linkListView.Location = new System.Drawing.Point(0, 355);
            this.linkListView.Name = "linkListView";
            this.linkListView.Size = new System.Drawing.Size(785, 200);
            this.linkListView.TabIndex = 1;
            this.linkListView.UseCompatibleStateImageBehavior = false;
            this.linkListView.View = System.Windows.Forms.View.Details;
            this.linkListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.linkListView_KeyDown);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "名称";
            this.columnHeader1.Width = 190;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "链接";
            this.columnHeader2.Width = 600;
            // 
            // ContentForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 711);
            this.Controls.Add(this.linkListView);
            this.Controls.Add(this.contentRichTextBox);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "ContentForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ContentForm";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ContentForm_KeyDown);
            this.ResumeLayout(false);
        }
    }



}
