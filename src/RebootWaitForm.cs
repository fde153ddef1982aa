/*
 * Counts down a reboot wait once a second after CountStart and shows the remaining seconds.
 */
using System;

namespace BRIVETEC
{
    using System.Windows.Forms;

    /// <summary>
    /// センサ再起動中に残り時間を表示するダイアログ
    /// Autoは0秒で自動的に閉じ、Manualは操作者が閉じるまで残る
    /// </summary>
    internal class RebootWaitForm : Form
    {
        private readonly ContinueStyle style;
        private int remainingSec;

        /// <param name="style">待機終了後の動作</param>
        /// <param name="waitTimeSec">待機時間(秒)</param>
        public RebootWaitForm(ContinueStyle style, int waitTimeSec)
        {
            InitializeComponent();
            this.style = style;
            // Manualは操作者が閉じるため閉じるボタンを表示する
            this.ControlBox = (style == ContinueStyle.Manual);
            this.remainingSec = waitTimeSec;
            // Shows the full time before the timer starts, so the first text is not blank.
            ShowRemainingTime();
        }

        /// <summary>
        /// カウントダウンを開始する
        /// </summary>
        public void CountStart()
        {
            this.countTimer.Start();
        }

        /// <summary>1秒経過</summary>
        private void countTimer_Tick(object sender, EventArgs e)
        {
            // The guard keeps the count from going below 0. With a 3 s wait, the ticks show 2, 1
            // and 0; the third tick stops the timer, and an Auto dialog closes about 3 s after
            // CountStart. A wait of 0 stops and closes on the first tick.
            if (this.remainingSec > 0)
            {
                this.remainingSec--;
            }
            ShowRemainingTime();
            if (this.remainingSec == 0)
            {
                this.countTimer.Stop();
                if (this.style == ContinueStyle.Auto)
                {
                    this.Close();
                }
            }
        }

        private void ShowRemainingTime()
        {
            this.lbMessage.Text = "Rebooting sensor. Please wait." + Environment.NewLine + "Remaining time : " + this.remainingSec + " sec";
        }

        #region Windows フォーム デザイナで生成されたコード

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lbMessage;
        private System.Windows.Forms.Timer countTimer;

        /// <summary>
        /// components owns the timer, so disposing the form also disposes the timer.
        /// </summary>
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
            this.lbMessage = new System.Windows.Forms.Label();
            this.countTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lbMessage
            // 
            this.lbMessage.AutoSize = true;
            this.lbMessage.Location = new System.Drawing.Point(12, 15);
            this.lbMessage.Name = "lbMessage";
            // 
            // countTimer
            // 
            this.countTimer.Interval = 1000;
            this.countTimer.Tick += new System.EventHandler(this.countTimer_Tick);
            // 
            // RebootWaitForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 61);
            this.Controls.Add(this.lbMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RebootWaitForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Rebooting";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
