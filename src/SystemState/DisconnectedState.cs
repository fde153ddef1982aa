/*
 * The state used when no device is connected. It allows neither new requests nor cancels. Requests
 * to calculate or stop are ignored, and Connected, Disconnected and InternalError go through
 * TransitState. Change enables search, connect, the COM port list, folder selection and input,
 * disables disconnect and adjust, and clears the adjusting flag.
 */
using System;

namespace BRIVETEC.SystemState
{
    internal class DisconnectedState
        : BaseSystemState
    {
        /// <summary>
        /// 唯一のインスタンス
        /// </summary>
        private static DisconnectedState Entity { get; set; }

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
                Entity = new DisconnectedState();
            }

            return Entity;
        }

        private DisconnectedState()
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
            // Calculating or stopping needs a connection, so those targets return this state
            // unchanged instead of moving.
            if (nextState == ApplicationState.Calculating ||
                nextState == ApplicationState.Stopping)
            {
                return this;
            }

            return TransitState(nextState);
        }
        /// <summary>
        /// 未接続 状態の各動作指示を行います
        /// </summary>
        public override void Change()
        {
            UI.AsyncSwitchSearchEnable(true);
            UI.AsyncSwitchConnectionEnable(true);
            UI.AsyncSwitchDisconnectionEnable(false);
            UI.AsyncSwitchCOMListEnable(true);
            // Adjust stays disabled until a connection moves the application to ConnectedState.
            UI.AsyncSwitchAdjustEnable(false);
            UI.AsyncChangeAdjustText("Start" + Environment.NewLine + "Adjustment",
                                           "調整開始");
            UI.AsyncSwitchFolderSelectEnable(true);
            UI.AsyncSwitchInputEnable(true);

            // This clears the adjusting flag so the form no longer treats an adjustment as
            // running.
            UI.IsAdjusting = false;
        }
    }
}
