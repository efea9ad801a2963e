/*
 * A modal dialog that asks for one line of text under a prompt, optionally masked and placed at a
 * given screen point. The button handlers store the outcome in dlgResult and the text in value,
 * then close the form. Callers read those public fields after ShowDialog returns.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Weibo
{
    /// <summary>
    /// 输入框：Enter 确定，Escape 取消。
    /// </summary>
    public class InputBox : Form
    {
        /// <summary>
        /// OK only when the user confirmed; value then holds the text typed.
        /// </summary>
        public DialogResult dlgResult;
        /// <summary>
        /// Written only by the OK handler, so after a cancel it stays "" and does not hold
        /// defaultValue.
        /// </summary>
        public string value = "";

        private IContainer components = null;
        private Label promptLabel;
        private TextBox valueTextBox;
        private Button okButton;
        private Button cancelButton;

        /// <summary>
        /// 构造。
        /// </summary>
        /// <param name="x">左边位置，-1 居中。</param>
        /// <param name="y">上边位置，-1 居中。</param>
        /// <param name="isPassword">是否隐藏输入的内容。</param>
        public InputBox(string title, string prompt, int x = -1, int y = -1, string defaultValue = "", bool isPassword = false)
        {
            InitializeComponent();

            // Closing the window any other way, such as the title bar's close box, leaves Cancel.
            this.dlgResult = DialogResult.Cancel;
            this.Text = title;
            this.promptLabel.Text = prompt;
            this.valueTextBox.AccessibleName = prompt;
            this.valueTextBox.Text = defaultValue;
            this.valueTextBox.UseSystemPasswordChar = isPassword;

            // Both coordinates must be given; if only one is set, the form stays centered as
            // InitializeComponent sets it.
            if (x != -1 && y != -1)
            {
                this.StartPosition = FormStartPosition.Manual;
                this.Location = new Point(x, y);
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            this.value = valueTextBox.Text;
            this.dlgResult = DialogResult.OK;
            // AcceptButton and CancelButton route Enter and Escape through these two handlers, so
            // those keys record results the same way.
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.dlgResult = DialogResult.Cancel;
            Close();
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
            this.promptLabel = new Label();
            this.valueTextBox = new TextBox();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();

            this.promptLabel.AutoSize = true;
            this.promptLabel.Location = new Point(12, 9);
            this.promptLabel.Name = "promptLabel";
            this.promptLabel.TabIndex = 0;

            this.valueTextBox.Location = new Point(12, 30);
            this.valueTextBox.Name = "valueTextBox";
            this.valueTextBox.Size = new Size(300, 21);
            this.valueTextBox.TabIndex = 1;

            this.okButton.Location = new Point(156, 62);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "确定(&O)";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.okButton_Click);

            this.cancelButton.Location = new Point(237, 62);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "取消(&C)";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);

            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(324, 97);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.valueTextBox);
            this.Controls.Add(this.promptLabel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InputBox";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
