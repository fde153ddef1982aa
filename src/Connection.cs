/*
 * Manages the serial link to the sensor. Connect opens a COM port and points the shared static
 * connection and CRC slots of the command base classes at that port. It then confirms the link
 * with an #IN command before reporting success. On failure, or when asked, Disconnect sends #PE,
 * closes the port and reports the Disconnected state. State changes and log messages are not
 * handled here; they are passed to callbacks, which the caller must assign whenever the matching
 * enable flag is true.
 */
using System;
using CRC_Calculator = BRIVETEC.Command.CRC_Calculator;

namespace BRIVETEC
{
    // 通信機能を提供するクラス
    internal class Connection
    {
        private Com.Serial myCom;
        private CRC_Calculator.CRC myCRC;

        /// <summary>
        /// The constructor sets this to Serial and nothing here changes it, so every Serial branch
        /// below is taken.
        /// </summary>
        private ConnectionSelector currentConnectionType;

        public string CurrentCOMPort { get; private set; }

        #region プロパティ
        
        // ログ出力機能の有効フラグを設定する
        public bool IsLogOutputEnable { private get; set; }

        // システム状態の遷移を行う機能の有効フラグを設定する
        public bool IsSystemStateTransitEnable { private get; set; }

        // 呼び出し元にシステム状態の遷移を伝え、処理を委譲するルーチンへの参照を設定する
        public Action<ApplicationState> SetSystemStateCallback { private get; set; }

        // ログ出力を委譲する機能への参照を設定する
        public Action<NoticeLevel, ShowMessages> AsyncShowLogsCallback { private get; set; }

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Connection()
        {
            myCom = new Com.Serial();
            myCRC = new CRC_Calculator.CRC();

            currentConnectionType = ConnectionSelector.Serial;

            // An empty string means no port is open. Connect sets the port only after a successful
            // #IN, and Disconnect clears it.
            CurrentCOMPort = "";

            IsLogOutputEnable = true;

            IsSystemStateTransitEnable = true;
        }

        /// <summary>
        /// BRIVETEC-30LXFのUSB Virtual Serial Portを持つポートを検索する
        /// </summary>
        /// <returns>検索で見つかったポート文字列(BRIVETEC-30LXFで検索に引っかからない場合はnullを返す)</returns>
        public string[] SearchSerialPorts()
        {
            return myCom.SearchUsbPortWithURG();
        }

        /// <summary>
        /// 接続開始位置
        /// BRIVETEC-30LXFに接続する
        /// </summary>
        /// <param name="port">接続するポート</param>
        /// <returns>接続成功可否</returns>
        public bool Connect(string port)
        {
            bool result = false;

            if (currentConnectionType == ConnectionSelector.Serial)
            {
                //指定COMポート接続
                myCom.OpenPort(port);

                // Must run before any command is sent, because SharpIN and the other commands read
                // the port and CRC checker from static members of their base classes.
                SwitchSendTarget(myCom, myCRC);
            }

            //#INコマンド送信
            BRIVETEC.Command.SharpIN connectionCheckResult = BRIVETEC.Command.SharpIN.Send();

            // A null reply and a non-OK status both count as failure. The failure path calls
            // Disconnect, which also sends #PE and reports the Disconnected state before the error
            // log.
            if (connectionCheckResult == null || connectionCheckResult.CommunicationStatus != BRIVETEC.Command.CommunicationStatus.OK)
            {
                // 接続失敗の場合はセンサと切断する
                Disconnect();

                ShowLogs(NoticeLevel.Error, new ShowMessages("Failed to connect sensor.", "#INコマンドエラー：接続が正常に確立できませんでした"));

                result = false;
            }
            else
            {
                // 接続成功の場合はそれぞれの情報を格納する
                VersionConfig.Instance.FPGAVersion = connectionCheckResult.ReceivedParams[Command.CommandConfig.FPGAParamName].Value;

                // システム状態を遷移する
                SetSystemState(ApplicationState.Connected);

                ShowLogs(NoticeLevel.Info, new ShowMessages("Connected.", "#INコマンド正常返信：接続が正常に確立しました"));

                CurrentCOMPort = port;

                result = true;
            }

            return result;
        }

        /// <summary>
        /// BRIVETEC-30LXFとの接続を切る
        /// </summary>
        public void Disconnect()
        {
            // Sent while the port is still open, before the port is closed below.
            BRIVETEC.Command.SharpPE.Send();

            { //COMポート切断
                if (currentConnectionType == ConnectionSelector.Serial)
                {
                    myCom.ClosePort();

                    CurrentCOMPort = "";
                }
            }

            // システム状態を遷移する
            SetSystemState(ApplicationState.Disconnected);

            ShowLogs(NoticeLevel.Info, new ShowMessages("Disconnected.", "切断しました"));
        }

        /// <summary>
        /// 対象のコネクションを切り替える
        /// </summary>
        /// <param name="currentConnection">接続先通信IF</param>
        /// <param name="myCrc">#CSコマンド対応チェック用インスタンス</param>
        private void SwitchSendTarget(BRIVETEC.ICommandSender currentConnection, CRC_Calculator.CRC myCrc)
        {
            //通常コマンド(#!SH～#!N0)対応
            Command.BaseSharp.CurrentConnection = currentConnection;
            Command.BaseSharp.MyCRC = myCrc;

            //保安コマンド(#!SAF～#!CS)対応
            Command.BaseSafety.CurrentConnection = currentConnection;
            Command.BaseSafety.MyCRC = myCrc;
        }

        /// <summary>
        /// The callback is invoked directly, so AsyncShowLogsCallback must be assigned whenever
        /// IsLogOutputEnable is true.
        /// </summary>
        private void ShowLogs(NoticeLevel level, ShowMessages messages)
        {
            if (IsLogOutputEnable)
            {
                AsyncShowLogsCallback.Invoke(level, messages);
            }
        }

        /// <summary>
        /// The callback is invoked directly, so SetSystemStateCallback must be assigned whenever
        /// IsSystemStateTransitEnable is true.
        /// </summary>
        private void SetSystemState(ApplicationState nextState)
        {
            if (IsSystemStateTransitEnable)
            {
                SetSystemStateCallback.Invoke(nextState);
            }
        }
    }
}
