/*
 * Runs the parameter-clear step of the adjustment sequence. Exec invokes the static ClearCallback
 * once and stores the outcome in CalcResult, and Transmit maps that outcome to the next state.
 * FinalizeExec saves the interim result file and reports why the run stopped. Detail logging is
 * switched on in the constructor and off at the end of FinalizeExec. ClearCallback must be
 * assigned before Exec, because invoking an unset delegate throws NullReferenceException.
 */
using System;

namespace BRIVETEC.AdjustState
{
    /// <summary>
    /// パラメータクリアの各操作を定義するクラスです
    /// </summary>
    class ClearState : BaseAdjustState
    {
        /// <summary>
        /// パラメータクリアのコールバックメソッドを保持するプロパティです
        /// </summary>
        public static Func<bool> ClearCallback { private get; set; }

        /// <summary>
        /// 明示的な既定コンストラクタです
        /// </summary>
        public ClearState()
        {
            // ステート実行前の初期化処理でログファイル出力有効にしておく
            IsDetailLogFileOutputEnable = true;
        }

        /// <summary>
        /// パラメータクリア状態処理を実行するメソッドです 
        /// </summary>
        public override void Exec()
        {
            // 途中終了で再度呼ばれても何も実行しない
            if (CalcResult == StateResult.NotStarted)
            {
                // 調整実行中設定
                CalcResult = StateResult.Calculating;
                // CalcResult is already Calculating here. If the callback throws, nothing in this
                // method catches it, so the result stays Calculating, which Transmit rejects.
                if (true == ClearCallback.Invoke())
                {
                    // 全パラメータクリア成功
                    CalcResult = StateResult.Completed;
                }
                else
                {
                    CalcResult = StateResult.ErrorOccured;
                }
            }
        }

        /// <summary>
        /// 次に遷移すべきステートオブジェクトを返します 
        /// </summary>
        /// <returns>次に実行されるステートオブジェクトを返却します</returns>
        public override IAdjustState Transmit()
        {
            // Only a finished result can be mapped. Completed leads on, Canceled or ErrorOccured
            // keep this same instance, and any other value, such as NotStarted or Calculating,
            // throws.
            switch (CalcResult)
            {
                case StateResult.Completed:
                    // ファイル出力画面に遷移
                    return new FileOutputState();

                case StateResult.Canceled:
                case StateResult.ErrorOccured:
                    // ここに遷移させるのはバグ
                    return this;

                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// 状態遷移前の終了処理を実行するメソッドです
        /// </summary>
        public override void FinalizeExec()
        {
            // The interim file is written whatever CalcResult is. A false return from
            // OutputFileCallback only adds an error log and does not skip the dialog report below.
            AsyncShowLogsCallback.Invoke(NoticeLevel.Info, new ShowMessages("Saving data in a file.", "調整が完了しなかったため、調整結果の途中経過をファイル出力します"));
            if (false == OutputFileCallback.Invoke())
            {
                AsyncShowLogsCallback.Invoke(NoticeLevel.Error, new ShowMessages("Failed to save log file.", "結果ファイルの出力に失敗しました"));
            }

            // 停止する場合は停止理由を呼び出し側へ伝達する
            if (CalcResult == StateResult.Canceled)
            {
                AsyncShowLogsCallback.Invoke(NoticeLevel.DialogNG, new ShowMessages(FailedText, "調整途中で中断されたため、調整は正常に完了していません"));
            }
            else
            {
                // Every result other than Canceled, including ErrorOccured, gets the clear-failure
                // message.
                AsyncShowLogsCallback.Invoke(NoticeLevel.DialogNG, new ShowMessages(FailedText, "パラメータクリアに失敗したため、調整は完了していません"));
            }
            // 詳細ログ出力を無効にしておく
            IsDetailLogFileOutputEnable = false;
        }
    }
}
