/*
 * Provides the main window for the adjustment tool and implements IOpticalWindowAdjusterForm so
 * that a controller can drive it. The controller supplies the callback properties, and the button
 * handlers call them. The controller calls the Async* methods, possibly from a worker thread; each
 * one uses Invoke to run its UI change on the UI thread when needed. Password dialogs get their
 * answer through a static PasswordForm callback, registered in the constructor, which writes into
 * userInputPassword. IsRebooting, IsAdjusting and isClosing together decide whether the window may
 * close and whether late log messages are still shown.
 */
namespace BRIVETEC
{

    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    internal class CustomerForm : Form, IOpticalWindowAdjusterForm
    {
        /// <summary>ログテキストが被る回数数</summary>
        private int logCount ;
        /// <summary>ログ文字列</summary>
        private string logText;
        /// <summary>フォームを閉じようとしている</summary>
        private bool isClosing;
        /// <summary>ユーザ入力したパスワード</summary>
        private PasswordInput userInputPassword;
        /// <summary>調整処理中フラグ</summary>
        public bool IsAdjusting
        {
            // Only the form reads this flag, in FormClosing, where it decides whether to ask
            // before closing.
            private get;
            set;
        }
        public bool IsRebooting
        {
            // While this flag is true, every close request is refused.
            private get;
            set;
        }
        #region インスタンス宣言

        private readonly string[] Headers = new string[] { "L0", "L1", "L2", "L3", "L4", "L5", "L6",
            "L7", "H0", "H1", "H2", "H3", "H4", "H5", "H6", "H7" };
        /// <summary>
        /// Number of repeats of the same log text that add one trailing dot in the status bar.
        /// </summary>
        private readonly int LogCoefficient = 100;
        #endregion

        public CustomerForm()
        {
            InitializeComponent();
            this.MaximizeBox = false;           //最大化ボタン：不可
            this.MinimizeBox = false;           //最小化ボタン：不可
            this.FileOutputFolder = System.Windows.Forms.Application.StartupPath;
            this.AdjustTargetValue = Config.AdjustTargetValue;
            this.logCount = 0;
            this.logText = string.Empty;
            this.IsAdjusting = false;
            this.IsRebooting = false;
            this.isClosing = false;
            // PasswordForm hands the user's input back through this static callback, which is why
            // the dialog methods can return userInputPassword after ShowDialog.
            PasswordForm.SetUserInputPasswordCallback = UserInputPassword;

            // Set after InitializeComponent, so this title replaces the designer's text.
            this.Text = "OpticalWindowAdjuster Ver." + Config.Version;
        }

        /// <summary>ファイル出力先</summary>
        public string FileOutputFolder
        {
            get;
            private set;
        }
        /// <summary>調整目標値</summary>
        public int AdjustTargetValue
        {
            get;
            private set;
        }
        #region IOpticalWindowAdjusterForm メンバ

        /// <summary>ユーザー入力サポートを有効にするか。
        /// 非同期実行</summary>
        public void AsyncSwitchInputEnable(bool isEnable)
        {
        }

        /// <summary>設定検索を有効にするか。
        /// 非同期実行</summary>
        public void AsyncSwitchSearchEnable(bool isEnable)
        {
            // If called from a worker thread, Invoke runs the change on the UI thread and blocks
            // until it is done; on the UI thread the action runs directly.
            Action<bool> action = (flag) =>
            {
                this.btSearch.Enabled = flag;
            };
            if (this.InvokeRequired)
            {
                this.Invoke(action, isEnable);
            }
            else
            {
                action.Invoke(isEnable);
            }
        }

        /// <summary>シリアル番号リストを有効にするか。
        /// 非同期実行。</summary>
        public void AsyncSwitchCOMListEnable(bool isEnable)
        {
            Action<bool> action = (flag) =>
            {
                this.cbComList.Enabled = flag;
            };
            if (this.InvokeRequired)
            {
                this.Invoke(action, isEnable);
            }
            else
            {
                action.Invoke(isEnable);
            }
        }

        /// <summary>接続を有効にするか。
        /// 非同期実行</summary>
        public void AsyncSwitchConnectionEnable(bool isEnable)
        {
            Action<bool> action = (flag) =>
            {
                this.btConnect.Enabled = flag;
            };
            if (this.InvokeRequired)
            {
                this.Invoke(action, isEnable);
            }
            else
            {
                action.Invoke(isEnable);
            }
        }

        /// <summary>切断を有効にするか。
        /// 非同期実行</summary>
        public void AsyncSwitchDisconnectionEnable(bool isEnable)
        {
            Action<bool> action = (flag) =>
            {
                this.btDisconnect.Enabled = flag;
            };
            if (this.InvokeRequired)
            {
                this.Invoke(action, isEnable);
            }
            else
            {
                action.Invoke(isEnable);
            }
        }
        
        /// <summary>フォルダー選択を有効にするか。
        /// 非同期実行</summary>
        public void AsyncSwitchFolderSelectEnable(bool isEnable)
        {
        }

        /// <summary>調整を有効にするか。
        /// 非同期実行</summary>
        public void AsyncSwitchAdjustEnable(bool isEnable)
        {
            Action<bool> action = (flag) =>
            {
                this.btAdjustStart.Enabled = flag;
            };
            if (this.InvokeRequired)
            {
                this.Invoke(action, isEnable);
            }
            else
            {
                action.Invoke(isEnable);
            }
        }

        /// <summary>調整を開始するか。中止要求をするか。
        /// 非同期実行</summary>
        public void AsyncChangeAdjustText(string simple, string detail)
        {
            // Only the simple text is written to the start button.
            Action<String>  action = (btnTxt) =>
            {
                this.btAdjustStart.Text = btnTxt;
            };
            if(this.InvokeRequired)
            {
                this.Invoke(action, simple);
            }
            else
            {
                action.Invoke(simple);
            }
        }

        public void AsyncShowSerialNumber(String serialNumber)
        {
            Action<String> action = (number) =>
            {
                // An empty number, as sent by AsyncResetParameters, leaves the label reading
                // "Serial number : ".
                this.toolStripStatusLabel2.Text = "Serial number : " + number;
            };
            if (this.InvokeRequired)
            {
                this.Invoke(action, serialNumber);
            }
            else
            {
                action.Invoke(serialNumber);
            }

        }
        /// <summary>ログ表示を有効にするか。
        /// 非同期実行</summary>
        public void AsyncShowLogs(NoticeLevel level, ShowMessages messages)
        {
            // Messages that arrive once closing has begun are dropped rather than sent to a form
            // that is shutting down.
            if (this.isClosing)
            {
                return;
            }
            if (this.InvokeRequired)
            {
                // Invoke is synchronous, so a DialogOK or DialogNG message blocks the calling
                // thread until the user dismisses the box.
                this.Invoke(new Action<NoticeLevel, ShowMessages>(ShowLogs), level, messages);
            }
            else
            {
                ShowLogs(level, messages);
            }
        }
        private void ShowLogs(NoticeLevel level, ShowMessages messages)
        {
            switch (level)
            {

                // Any level not listed below is ignored.
                default:
                    return;
                case NoticeLevel.DialogOK:
                    MessageBox.Show(messages.Simple, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                case NoticeLevel.DialogNG:
                    MessageBox.Show(messages.Simple, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case NoticeLevel.Error:
                    this.toolStripStatusLabel1.Text = messages.Simple;
                    break;
                case NoticeLevel.Info:
                    this.toolStripStatusLabel1.Text = messages.Simple;
                    break;
                case NoticeLevel.CommandLog:
                    // Repeated identical command logs grow trailing dots instead of flickering.
                    // With 250 repeats logCount is 250, and 250 / 100 gives 2 dots, while repeats
                    // 0 to 99 show no dots.
                    if (this.logText == messages.Simple)
                    {
                        this.logCount++;
                    }
                    else
                    {
                        this.logCount = 0;
                        this.logText = messages.Simple;
                    }
                    this.toolStripStatusLabel1.Text = messages.Simple + new string('.', this.logCount / this.LogCoefficient);
                    break;
            }
            return;
        }
        /// <summary>パラメータ表示を有効にするか。
        /// 非同期実行。</summary>
        public void AsyncShowParameters(ParameterType type, DASelectType DAType, int innerChannel, int value, bool isValidValue)
        {

        }
        /// <summary>設定一式初期化
        /// 表示リセット</summary>
        public void AsyncResetParameters()
        {
            this.AsyncShowSerialNumber("");
        }

        /// <summary>ユーザーの入力を促す。</summary>
        public PasswordInput ShowPasswordInputDialog()
        {
            // Reset first so that, if the dialog closes without calling back, the caller gets this
            // default input.
            this.userInputPassword = new PasswordInput(false, "");
            using (var p = new PasswordForm())
            {
                p.ShowDialog();
            }
            return this.userInputPassword;
        }

        /// <summary>ユーザーの入力を促す。</summary>
        public PasswordInput ShowPasswordInputDialog(PasswordAuthResult preAuthResult)
        {
            this.userInputPassword = new PasswordInput(false, "");
            string errMessages;
            // Short and Long share one message, and unlisted results show an empty message.
            switch (preAuthResult)
            {
                case PasswordAuthResult.None:
                    errMessages = "Password is empty.";
                    break;
                case PasswordAuthResult.Short:
                case PasswordAuthResult.Long:
                    errMessages = "Password needs 8 characters.";
                    break;
                case PasswordAuthResult.Wrong:
                    errMessages = "Password not correct.";
                    break;
                default:
                    errMessages = "";
                    break;
            }
            using (var p = new PasswordForm(errMessages))
            {
                p.ShowDialog();
            }
            return this.userInputPassword;
        }

        #endregion
        private void UserInputPassword(PasswordInput userInput)
        {
            // Called by PasswordForm through the static callback registered in the constructor.
            this.userInputPassword = userInput;
        }

        #region デリゲータ宣言
        /// <summary>シリアルポートをサーチする</summary>
        public Func<string[]> SearchSerialPortsCallback
        {
            private get;
            set;
        }


        /// <summary>接続</summary>
        public Func<String, Boolean> ConnectCallback
        {
            private get;
            set;
        }
        /// <summary>切断</summary>
        public Action DisconnectCallback
        {
            private get;
            set;
        }
        /// <summary>調整開始</summary>
        public Action AsyncStartAdjustCallback
        {
            private get;
            set;
        }
        /// <summary>調整中止</summary>
        public Action ExecutionCancelCallback
        {
            private get;
            set;
        }
        /// <summary>アプリケーション終了</summary>
        public Action ExitApplicationCallback
        {
            private get;
            set;
        }
        #endregion

        #region フォームイベント

        /// <summary>フォーム表示完了</summary>
        private void CustomerForm_Shown(object sender, EventArgs e)
        {
            this.RefreshSerialPortList();
            this.toolStripStatusLabel1.Text = "";
        }

        /// <summary>検索ボタン押下</summary>
        private void btSearch_Click(object sender, EventArgs e)
        {
            RefreshSerialPortList();
        }

        /// <summary>接続ボタン押下</summary>
        private void btConnect_Click(object sender, EventArgs e)
        {
            // The selected port name is passed as typed in the combo box, and the callback's
            // Boolean result is not used here.
            this.ConnectCallback(this.cbComList.Text);
        }

        /// <summary>切断ボタン押下</summary>
        private void btDisconnect_Click(object sender, EventArgs e)
        {
            this.DisconnectCallback();
        }

        //調整開始ボタン押下
        private void btAdjustStart_Click(object sender, EventArgs e)
        {
            this.AsyncStartAdjustCallback();
        }
        /// <summary>フォームを閉じようとしている</summary>
        private void CustomerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // While rebooting, the close is cancelled outright, with no prompt.
            if(this.IsRebooting)
            {
                e.Cancel = true;
                return;
            }
            // When no adjustment is running the close goes ahead with no prompt. The prompt
            // defaults to No, and a No answer keeps the form open.
            if (this.IsAdjusting)
            {
                DialogResult result = MessageBox.Show("If adjustment is terminated, sensor will not work correctly!\r\nDo you want to terminate?\r\n\r\nClick \"Yes\" to stop the adjustment and close the application.\r\nClick \"No\" to continue the adjustment.", "Caution", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                if (result == DialogResult.No)
                {
                    // 何もしない
                    e.Cancel = true;
                }
                else if (result == DialogResult.Yes)
                {
                    // 中止＆終了
                    this.isClosing = true;
                    // isClosing is already set, so log messages raised while cancelling are
                    // dropped. Exit is requested only after the cancel call returns.
                    this.ExecutionCancelCallback();
                    this.ExitApplicationCallback();
                }
            }
        }
        #endregion


        #region シリアルポート・COMリスト
        /// <summary>シリアルポートリスト更新</summary>
        private void RefreshSerialPortList()
        {
            // This also removes the designer's placeholder entries, and the port list is first
            // filled on Shown.
            this.cbComList.Items.Clear();
            this.cbComList.Text = "";
            // SearchSerialPortsCallback must be set before the form is shown, since Shown calls
            // this method.
            var comNums = this.SearchSerialPortsCallback();
            // With no ports found the list stays empty and no port is selected.
            if (comNums.Length > 0)
            {
                foreach (var num in comNums)
                {
                    this.cbComList.Items.Add(num);
                }
                // The first port found is preselected so that Connect has a value.
                this.cbComList.Text = comNums[0];
            }
            return;
        }
        #endregion

        #region Windows フォーム デザイナで生成されたコード

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button btSearch;
        private System.Windows.Forms.ComboBox cbComList;
        private System.Windows.Forms.Button btConnect;
        private System.Windows.Forms.Button btDisconnect;
        private System.Windows.Forms.Button btAdjustStart;
        private System.Windows.Forms.StatusStrip statusStrip1;
        /// <summary>
        /// Shows the serial number, at a fixed width of 300.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        /// <summary>
        /// Shows the status and log messages written by ShowLogs.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.Label label1;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released, and only when called from Dispose rather than
            // from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomerForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.btSearch = new System.Windows.Forms.Button();
            this.cbComList = new System.Windows.Forms.ComboBox();
            this.btConnect = new System.Windows.Forms.Button();
            this.btDisconnect = new System.Windows.Forms.Button();
            this.btAdjustStart = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.btSearch);
            this.groupBox1.Controls.Add(this.cbComList);
            this.groupBox1.Controls.Add(this.btConnect);
            this.groupBox1.Controls.Add(this.btDisconnect);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(338, 95);
            this.groupBox1.TabIndex = 26;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Connection Setting";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(16, 28);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(64, 12);
            this.label7.TabIndex = 21;
            this.label7.Text = "COM port : ";
            // 
            // btSearch
            // 
            this.btSearch.Location = new System.Drawing.Point(249, 23);
            this.btSearch.Name = "btSearch";
            this.btSearch.Size = new System.Drawing.Size(70, 23);
            this.btSearch.TabIndex = 20;
            this.btSearch.Text = "Search";
            this.btSearch.UseVisualStyleBackColor = true;
            this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
            // 
            // cbComList
            // 
            this.cbComList.BackColor = System.Drawing.SystemColors.Window;
            this.cbComList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbComList.ForeColor = System.Drawing.SystemColors.InfoText;
            this.cbComList.FormattingEnabled = true;
            this.cbComList.Items.AddRange(new object[] {
            "Com 1",
            "Com 2"});
            this.cbComList.Location = new System.Drawing.Point(92, 25);
            this.cbComList.Name = "cbComList";
            this.cbComList.Size = new System.Drawing.Size(132, 20);
            this.cbComList.TabIndex = 15;
            // 
            // btConnect
            // 
            this.btConnect.Location = new System.Drawing.Point(168, 64);
            this.btConnect.Name = "btConnect";
            this.btConnect.Size = new System.Drawing.Size(70, 23);
            this.btConnect.TabIndex = 4;
            this.btConnect.Text = "Connect";
            this.btConnect.UseVisualStyleBackColor = true;
            this.btConnect.Click += new System.EventHandler(this.btConnect_Click);
            // 
            // btDisconnect
            // 
            this.btDisconnect.Enabled = false;
            this.btDisconnect.Location = new System.Drawing.Point(249, 64);
            this.btDisconnect.Name = "btDisconnect";
            this.btDisconnect.Size = new System.Drawing.Size(70, 23);
            this.btDisconnect.TabIndex = 5;
            this.btDisconnect.Text = "Disconnect";
            this.btDisconnect.UseVisualStyleBackColor = true;
            this.btDisconnect.Click += new System.EventHandler(this.btDisconnect_Click);
            // 
            // btAdjustStart
            // 
            this.btAdjustStart.Location = new System.Drawing.Point(367, 24);
            this.btAdjustStart.Name = "btAdjustStart";
            this.btAdjustStart.Size = new System.Drawing.Size(75, 75);
            this.btAdjustStart.TabIndex = 28;
            this.btAdjustStart.Text = "Start\r\nAdjustment";
            this.btAdjustStart.UseVisualStyleBackColor = true;
            this.btAdjustStart.Click += new System.EventHandler(this.btAdjustStart_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel2,
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 159);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(504, 27);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 30;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.AutoSize = false;
            this.toolStripStatusLabel2.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(300, 22);
            this.toolStripStatusLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(19, 22);
            this.toolStripStatusLabel1.Text = "　";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Red;
            this.label1.Location = new System.Drawing.Point(13, 114);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(401, 36);
            this.label1.TabIndex = 31;
            this.label1.Text = "Important:\r\n・Replace the new optical window at clean environment.\r\n・Disable the " +
    "master-slave function during the adjustment by this application.";
            // 
            // CustomerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(504, 186);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.btAdjustStart);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CustomerForm";
            this.Text = "OpticalWindowAdjuster";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CustomerForm_FormClosing);
            this.Shown += new System.EventHandler(this.CustomerForm_Shown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
