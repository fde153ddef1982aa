/*
 * The state used while a running adjustment is being stopped. It allows neither new requests nor
 * cancels, and it moves to any state that TransitState maps. Change disables every input, shows
 * "Suspending Adjustment", and keeps the form marked as adjusting until the next state clears it.
 */
using System;

namespace BRIVETEC.SystemState
{
    internal class StoppingState
        : BaseSystemState
    {
        /// <summary>
        /// 唯一のインスタンス
        /// </summary>
        private static StoppingState Entity { get; set; }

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
                Entity = new StoppingState();
            }

            return Entity;
        }

        private StoppingState()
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
            // No target is filtered here, so even another Stopping request returns this same
            // instance through TransitState.
            return TransitState(nextState);
        }

        /// <summary>
        /// 中止処理中 状態の各動作指示を行います
        /// </summary>
        public override void Change()
        {
            UI.AsyncSwitchSearchEnable(false);
            UI.AsyncSwitchConnectionEnable(false);
            UI.AsyncSwitchDisconnectionEnable(false);
            UI.AsyncSwitchCOMListEnable(false);
            // Adjust is disabled, so a second stop cannot be requested while this one runs.
            UI.AsyncSwitchAdjustEnable(false);
            UI.AsyncChangeAdjustText("Suspending" + Environment.NewLine + "Adjustment",
                                           "中止処理中");
            UI.AsyncSwitchFolderSelectEnable(false);
            UI.AsyncSwitchInputEnable(false);

            // The flag stays true because the stop is still in progress.
            UI.IsAdjusting = true;
        }
    }
}
