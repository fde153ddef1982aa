/*
 * Runs the pre-adjustment preparation state. Exec invokes the static PrepareCallback once, and
 * Transmit hands a successful run on to CircuitBoardCheckState. FinalizeExec saves the interim
 * result file and reports the stop reason. Unlike the clear and write steps, Exec turns an
 * OperationCanceledException from the callback into a Canceled result and requests the Stopping
 * application state. Detail logging is on from construction until the end of FinalizeExec.
 */
using System;

namespace BRIVETEC.AdjustState
{
    /// <summary>
    /// 調整実行前の状態を扱う実装クラスです
    /// </summary>
    class PrepareState : BaseAdjustState
    {
        /// <summary>
        /// アプリケーション事前処理のコールバックメソッドを保持するプロパティです
        /// </summary>
        public static Func<bool> PrepareCallback { private get; set; }

        /// <summary>
        /// 明示的な既定コンストラクタです
        /// </summary>
        public PrepareState()
        {
            // ステート実行前の初期化処理でログファイル出力有効にしておく
            IsDetailLogFileOutputEnable = true;
        }

        /// <summary>
        /// 調整事前準備処理を実行するメソッドです 
        /// </summary>
        public override void Exec()
        {
            // Only OperationCanceledException is caught. Any other exception from PrepareCallback
            // propagates and leaves CalcResult at Calculating.
            try
            {
                // 途中終了で再度呼ばれても何も実行しない
                if (CalcResult == StateResult.NotStarted)
                {
                    // 調整実行中設定
                    CalcResult = StateResult.Calculating;
                    // 調整事前準備実施
                    if (true == PrepareCallback.Invoke())
                    {
                        // 事前準備が成功したので調整実行準備処理ステートへ遷移する
                        CalcResult = StateResult.Completed;
                    }
                    else
                    {
                        // 事前準備に失敗したので失敗状態に遷移する
                        CalcResult = StateResult.ErrorOccured;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Canceled is the one result that FinalizeExec reports as an interruption. The
                // Stopping request passes the cancellation on to the application-level state.
                CalcResult = StateResult.Canceled;
                // キャンセルステータスへ遷移する
                SetSystemStateCallback.Invoke(ApplicationState.Stopping);
            }
        }

        /// <summary>
        /// 次に遷移すべきステートオブジェクトを返します 
        /// </summary>
        /// <returns>次に実行されるステートオブジェクトを返却します</returns>
        public override IAdjustState Transmit()
        {
            // Canceled and ErrorOccured return this instance instead of advancing. NotStarted,
            // Calculating and any other result throw InvalidOperationException.
            switch (CalcResult)
            {
                case StateResult.Completed:
                    return new CircuitBoardCheckState();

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
            // Runs for every result, so a partial file is saved even after cancellation. A failed
            // save is only logged.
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
                // Every result other than Canceled, including ErrorOccured, reports that
                // adjustment could not start.
                AsyncShowLogsCallback.Invoke(NoticeLevel.DialogNG, new ShowMessages(FailedText, "調整は正常に開始できませんでした"));
            }
            // 詳細ログ出力を無効にしておく
            IsDetailLogFileOutputEnable = false;
        }
    }
}
