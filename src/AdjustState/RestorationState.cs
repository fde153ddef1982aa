using System;
using BRIVETEC.Files;

namespace BRIVETEC.AdjustState
{
    /// <summary>
    /// 保存した調整値から復元する
    /// </summary>
    internal class RestorationState : BaseAdjustState
    {
        /// <summary>
        /// 調整コールバック
        /// </summary>
        public static Func<bool> RestorationCallback { private get; set; }

        /// <summary>
        /// 調整状態実行
        /// </summary>
        public override void Exec()
        {
            try
            {
                // The callback runs only on the first Exec while the result is NotStarted, so later
                // calls in the Calculating state or any final state do nothing.
                if (CalcResult == StateResult.NotStarted)
                {
                    CalcResult = StateResult.Calculating;

                    if (RestorationCallback())
                    {
                        CalcResult = StateResult.Completed;
                    }
                    else
                    {
                        CalcResult = StateResult.ErrorOccured;
                    }
                }
            }
            catch (System.OperationCanceledException)
            {
                // Only cancellation is caught here. Any other exception from the callback,
                // including a null callback, leaves CalcResult at Calculating and propagates.
                CalcResult = StateResult.Canceled;
                //大元の状態を停止中にする
                SetSystemStateCallback(ApplicationState.Stopping);
            }
        }

        /// <summary>
        /// クリーンアップ
        /// </summary>
        public override void FinalizeExec()
        {
            AsyncShowLogsCallback(NoticeLevel.Info, new ShowMessages("Saving data in a file.", "調整が完了しなかったため、調整結果の途中経過をファイル出力します"));
            if (!OutputFileCallback())
            {
                AsyncShowLogsCallback(NoticeLevel.Error, new ShowMessages("Failed to save log file.", "結果ファイルの出力に失敗しました"));
            }

            // Any result other than Canceled, including ErrorOccured, is reported as the
            // adjustment not starting properly.
            if (CalcResult == StateResult.Canceled)
            {
                AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages(FailedText, "調整途中で中断されたため、調整は正常に完了していません"));
            }
            else
            {
                AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages(FailedText, "調整は正常に開始できませんでした"));
            }
            IsDetailLogFileOutputEnable = false;
        }

        /// <summary>
        /// 状態を遷移する。
        /// </summary>
        /// <returns>遷移先の状態</returns>
        public override IAdjustState Transmit()
        {
            switch (CalcResult)
            {
                case StateResult.Completed:
                    return new PrepareState();

                case StateResult.Canceled:
                case StateResult.ErrorOccured:
                    // Returning this keeps the machine in this state, so Exec will not run the
                    // callback again until CalcResult is reset to NotStarted.
                    return this;
            }

            // Reached for NotStarted or Calculating, which would mean Transmit was called before Exec
            // finished.
            throw new InvalidOperationException();
        }
    }
}
