/*
 * The state used while an adjustment is running. It allows a cancel but no new requests, and it
 * moves to any state that TransitState maps. Change disables every input except the adjust button,
 * whose enabled state and label follow Config.ExecCancelEnable, and it marks the form as
 * adjusting.
 */
using System;

namespace BRIVETEC.SystemState
{
    internal class CalculatingState
        : BaseSystemState
    {
        /// <summary>
        /// 唯一のインスタンス
        /// </summary>
        private static CalculatingState Entity { get; set; }

        /// <summary>
        /// ユーザからの追加要求応答の可否を示します
        /// </summary>
        public override bool IsExecutable { get; protected set; }
        /// <summary>
        /// 中止要求の可否を示します
        /// </summary>
        public override bool IsCancelable { get; protected set; }

        /// <summary>
        /// インスタンスを返します
        /// </summary>
        /// <returns>本状態のインスタンス</returns>
        public static ISystemState GetState()
        {
            // The instance is created on the first call and reused after that.
            if (Entity == null)
            {
                Entity = new CalculatingState();
            }

            return Entity;
        }

        private CalculatingState()
        {
            IsExecutable = false;
            // IsCancelable is true here whatever Config.ExecCancelEnable says; only the button
            // follows the config.
            IsCancelable = true;
        }

        /// <summary>
        /// 現在のSystem実行状態から新規状態へ変更します
        /// </summary>
        /// <param name="nextState">新規状態</param>
        /// <returns>規定値またはInternalException</returns>
        public override ISystemState Transit(ApplicationState nextState)
        {
            return TransitState(nextState);
        }

        /// <summary>
        /// 計算中 状態の各動作指示を行います
        /// </summary>
        public override void Change()
        {
            UI.AsyncSwitchSearchEnable(false);
            UI.AsyncSwitchConnectionEnable(false);
            UI.AsyncSwitchDisconnectionEnable(false);
            UI.AsyncSwitchCOMListEnable(false);
            // When ExecCancelEnable is true, the adjust button stays usable and reads "Stop
            // Adjusting". Otherwise it is disabled and reads "Adjusting".
            UI.AsyncSwitchAdjustEnable(Config.ExecCancelEnable);
            UI.AsyncChangeAdjustText(Config.ExecCancelEnable ? "Stop" + Environment.NewLine + "Adjusting" : "Adjusting",
                                           Config.ExecCancelEnable ? "取得中止" : "調整中");
            UI.AsyncSwitchFolderSelectEnable(false);
            UI.AsyncSwitchInputEnable(false);

            // The form is still marked as adjusting even when the button is disabled.
            UI.IsAdjusting = true;
        }
    }
}
