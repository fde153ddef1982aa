/*
 * Declares what the adjuster needs from its window. The window supplies read-only settings,
 * Async-named methods that enable or disable controls and show logs, values and the serial number,
 * and password dialogs. Set-only callback properties let the adjuster hand the window its
 * delegates for searching ports, connecting, disconnecting, starting, cancelling and exiting.
 */
using System;

namespace BRIVETEC
{
    /// <summary>
    /// オプティカルウインドウアジャスターが初期化でコール
    /// </summary>
    interface IOpticalWindowAdjusterForm
    {
        string FileOutputFolder { get; }
        int AdjustTargetValue { get; }
        void AsyncSwitchInputEnable(bool isEnable);
        void AsyncSwitchSearchEnable(bool isEnable);
        Func<string[]> SearchSerialPortsCallback { set; }
        void AsyncSwitchCOMListEnable(bool isEnable);
        void AsyncSwitchConnectionEnable(bool isEnable);
        /// <summary>
        /// Receives a delegate that takes a string and returns a bool, whereas the disconnect
        /// callback below is a plain Action.
        /// </summary>
        Func<string, bool> ConnectCallback { set; }
        void AsyncSwitchDisconnectionEnable(bool isEnable);
        Action DisconnectCallback  { set; }
        void AsyncSwitchFolderSelectEnable(bool isEnable);
        void AsyncSwitchAdjustEnable(bool isEnable);
        void AsyncChangeAdjustText(string simple, string detail);
        Action AsyncStartAdjustCallback { set; }
        // FE通信ログ・ダイアログ通知関連 start
        void AsyncShowLogs(NoticeLevel level, ShowMessages messages);
        // FE通信ログ・ダイアログ通知関連 End
        // 本体最新調整値設定 start
        void AsyncShowSerialNumber(string serialNumber);
        void AsyncShowParameters(ParameterType type, DASelectType DAType, int innerChannel, int value, bool isValidValue);
        void AsyncResetParameters();
        // 本体最新調整値設定 End
        // パスワード認証関連 Start
        PasswordInput ShowPasswordInputDialog();
        /// <summary>
        /// This overload also receives the outcome of the previous authentication attempt, a
        /// PasswordAuthResult such as Wrong or Short.
        /// </summary>
        PasswordInput ShowPasswordInputDialog(PasswordAuthResult preAuthResult);
        // パスワード認証関連 End
        bool IsAdjusting { set; }
        bool IsRebooting { set; }
        Action ExecutionCancelCallback { set; }
        Action ExitApplicationCallback { set; }
    }
}
