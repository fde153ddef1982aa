/*
 * The state used after an internal error. It allows neither new requests nor cancels, and it
 * leaves only for Disconnected. Every other request returns this state unchanged. Change disables
 * everything except the disconnect button, so disconnecting is the only way out.
 */
using System;

namespace BRIVETEC.SystemState
{
    internal class InternalErrorState
        : BaseSystemState
    {
        /// <summary>
        /// 唯一のインスタンス
        /// </summary>
        private static InternalErrorState Entity { get; set; }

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
                Entity = new InternalErrorState();
            }

            return Entity;
        }

        private InternalErrorState()
        {
            IsExecutable = false;
            IsCancelable = false;
        }

        /// <summary>
        /// 現在のSystem実行状態から新規状態へ変更します
        /// </summary>
        /// <param name="nextState">新規状態</param>
        /// <returns>規定値またはInternalException</returns>
        public override ISystemState Transit(ApplicationState nextState)
        {
            // Only Disconnected leaves this state; a request for Connected, Calculating, Stopping
            // or InternalError returns this same instance.
            if (nextState != ApplicationState.Disconnected)
            {
                return this;
            }

            return TransitState(nextState);
        }

        /// <summary>
        /// 内部エラー 状態の各動作指示を行います
        /// </summary>
        public override void Change()
        {
            UI.AsyncSwitchSearchEnable(false);
            UI.AsyncSwitchConnectionEnable(false);
            // Disconnect is the one enabled button, matching the single allowed exit in Transit.
            UI.AsyncSwitchDisconnectionEnable(true);
            UI.AsyncSwitchCOMListEnable(false);
            UI.AsyncSwitchAdjustEnable(false);
            UI.AsyncChangeAdjustText("Start" + Environment.NewLine + "Adjustment",
                                           "調整開始");
            UI.AsyncSwitchFolderSelectEnable(false);
            UI.AsyncSwitchInputEnable(false);

            // This clears the adjusting flag, even if the error came up during an adjustment.
            UI.IsAdjusting = false;
        }
    }
}
