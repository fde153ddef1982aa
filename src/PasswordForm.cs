/*
 * Asks for a password in a small dialog and passes it on through a static callback when OK is
 * pressed.
 */
using System;

namespace BRIVETEC
{
    using System.Windows.Forms;

    /// <summary>
    /// 調整開始前にパスワードの入力を求めるダイアログ
    /// </summary>
    internal class PasswordForm : Form
    {
        /// <summary>
        /// OK押下時に入力されたパスワードを渡す先
        /// </summary>
        public static Action<PasswordInput> SetUserInputPasswordCallback { private get; set; }

        public PasswordForm()
            : this(string.Empty)
        {
        }

        /// <param name="message">前回の入力が拒否された理由</param>
        public PasswordForm(string message)
        {
            InitializeComponent();
            // Shows why the last password was refused; the text is empty on the first prompt.
            this.lbMessage.Text = message;
        }

        #region フォームイベント

        /// <summary>OKボタン押下</summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            // Only OK calls the callback; Cancel, Esc or closing the window sends nothing, so the
            // receiver gets no answer in those cases.
            SetUserInputPasswordCallback(new PasswordInput(true, this.tbPassword.Text));
            this.Close();
        }

        /// <summary>キャンセルボタン押下</summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion

        #region Windows フォーム デザイナで生成されたコード

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.Label lbMessage;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Button btCancel;

        /// <summary>
        /// AcceptButton and CancelButton make Enter act as OK and Esc as Cancel, and PasswordChar
        /// hides the typed text.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.lbMessage = new System.Windows.Forms.Label();
            this.btOK = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "Password : ";
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(92, 12);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new System.Drawing.Size(180, 19);
            this.tbPassword.TabIndex = 0;
            this.tbPassword.PasswordChar = '*';
            // 
            // lbMessage
            // 
            this.lbMessage.AutoSize = true;
            this.lbMessage.ForeColor = System.Drawing.Color.Red;
            this.lbMessage.Location = new System.Drawing.Point(12, 42);
            this.lbMessage.Name = "lbMessage";
            // 
            // btOK
            // 
            this.btOK.Location = new System.Drawing.Point(116, 66);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 1;
            this.btOK.Text = "OK";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // btCancel
            // 
            this.btCancel.Location = new System.Drawing.Point(197, 66);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 2;
            this.btCancel.Text = "Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // PasswordForm
            // 
            this.AcceptButton = this.btOK;
            this.CancelButton = this.btCancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 101);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.lbMessage);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.btCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswordForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Password";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
