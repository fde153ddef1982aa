/*
 * The state used once a device is connected and idle. It accepts new requests but not cancels. A
 * request to stop is ignored, and every other target goes through TransitState. Change enables
 * disconnect, adjust, folder selection and input, disables search, connect and the COM port list,
 * and clears the adjusting flag.
 */
using System;

namespace BRIVETEC.SystemState
{
    internal class ConnectedState
        : BaseSystemState
    {
        /// <summary>
        /// 唯一のインスタンス
        /// </summary>
        private static ConnectedState Entity { get; set; }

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
            // The instance is created on the first call and the same object is reused after that.
            if (Entity == null)
            {
                Entity = new ConnectedState();
            }

            return Entity;
        }

        private ConnectedState()
        {
            IsExecutable = true;
            IsCancelable = false;
        }

        /// <summary>
        /// 現在のSystem実行状態から新規状態へ変更します
        /// </summary>
        /// <param name="nextState">新規状態</param>
        /// <returns>規定値またはInternalException</returns>
        public override ISystemState Transit(ApplicationState nextState)
        {
            // With nothing running, there is nothing to stop, so a Stopping request leaves the
            // state unchanged.
            if (nextState == ApplicationState.Stopping)
            {
                return this;
            }

            return TransitState(nextState);
        }

        /// <summary>
        /// 接続中 状態の各動作指示を行います
        /// </summary>
        public override void Change()
        {
            UI.AsyncSwitchSearchEnable(false);
            UI.AsyncSwitchConnectionEnable(false);
            UI.AsyncSwitchDisconnectionEnable(true);
            UI.AsyncSwitchCOMListEnable(false);
            // Adjust is enabled only here, paired with the "Start Adjustment" label below.
            UI.AsyncSwitchAdjustEnable(true);
            UI.AsyncChangeAdjustText("Start" + Environment.NewLine + "Adjustment",
                                           "調整開始");
            UI.AsyncSwitchFolderSelectEnable(true);
            UI.AsyncSwitchInputEnable(true);

            // This clears the adjusting flag, for example after Stopping or Calculating hands
            // control back to this state.
            UI.IsAdjusting = false;
        }
    }
}
