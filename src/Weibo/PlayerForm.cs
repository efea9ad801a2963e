/*
 * Plays a media URL in an embedded Windows Media Player control and closes itself once playback
 * reaches the stopped state, which a 500 ms timer checks. Alt+Enter toggles full screen. Escape or
 * Backspace first leaves full screen and only closes the window when it is not in full screen.
 * Closing the form, from any of these paths, runs FormClosing, which stops and closes the player.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Weibo
{
    public class PlayerForm : Form
    {
        private System.ComponentModel.IContainer components;
        private AxWMPLib.AxWindowsMediaPlayer axWindowsMediaPlayer1;
        private System.Windows.Forms.Timer timer1;

        public PlayerForm(string url, string title= "视频播放器", int iWidth = 600, int iHeight = 400)
        {
            InitializeComponent();
            this.Text = title;
            this.axWindowsMediaPlayer1.URL = url;
            // The timer starts right after the URL is set; each tick compares playState with
            // stopped.
            this.timer1.Start();
            
        }
        private void PlayerForm_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyData == (Keys.Alt | Keys.Enter))
            {
                if (this.axWindowsMediaPlayer1.fullScreen)
                {
                    this.axWindowsMediaPlayer1.fullScreen = false;
                }
                else {
                    this.axWindowsMediaPlayer1.fullScreen = true;
                }
                // Suppressing the key press keeps the handled keys from reaching the focused
                // control as characters.
                e.SuppressKeyPress = true;
            }
            else {
                if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Back) {
                    if (this.axWindowsMediaPlayer1.fullScreen)
                    {
                        this.axWindowsMediaPlayer1.fullScreen = false;
                    }
                    else {
                        this.Close();
                    }
                    e.SuppressKeyPress = true;
                }
            }
        }

        private void PlayerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stopping before close ends playback when the window closes by key or by the timer.
            this.axWindowsMediaPlayer1.Ctlcontrols.stop();
            this.axWindowsMediaPlayer1.close();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (this.axWindowsMediaPlayer1.playState == WMPLib.WMPPlayState.wmppsStopped) {
                this.timer1.Stop();
                this.Close();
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlayerForm));
            this.axWindowsMediaPlayer1 = new AxWMPLib.AxWindowsMediaPlayer();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.axWindowsMediaPlayer1)).BeginInit();
            this.SuspendLayout();
            // 
            // axWindowsMediaPlayer1
            // 
            this.axWindowsMediaPlayer1.Enabled = true;
            this.axWindowsMediaPlayer1.Location = new System.Drawing.Point(-36, -53);
            this.axWindowsMediaPlayer1.Name = "axWindowsMediaPlayer1";
            this.axWindowsMediaPlayer1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWindowsMediaPlayer1.OcxState")));
            this.axWindowsMediaPlayer1.Size = new System.Drawing.Size(608, 415);
            this.axWindowsMediaPlayer1.TabIndex = 0;
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // PlayerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 361);
            this.Controls.Add(this.axWindowsMediaPlayer1);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PlayerForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "视频播放器";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PlayerForm_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PlayerForm_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.axWindowsMediaPlayer1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
