/*
 * Runs the step that writes the fixed calibration values. Exec invokes the static WriteCallback
 * once and stores Completed or ErrorOccured in CalcResult, and Transmit moves a completed write on
 * to CheckState. FinalizeExec saves the interim result file and reports the stop reason. Calling
 * Exec again does nothing, because it acts only while CalcResult is NotStarted.
 */
using System;

namespace BRIVETEC.AdjustState
{
    /// <summary>
    /// 校正固定値書き込みの各操作を定義するクラスです
    /// </summary>
    class WriteState : BaseAdjustState
    {
        /// <summary>
        /// 校正値書き込みのコールバックメソッドを保持するプロパティです
        /// </summary>
        public static Func<bool> WriteCallback { private get; set; }

        /// <summary>
        /// 明示的な既定コンストラクタです
        /// </summary>
        public WriteState()
        {
            // ステート実行前の初期化処理でログファイル出力有効にしておく
            IsDetailLogFileOutputEnable = true;
        }

        /// <summary>
        /// 校正固定値書き込みを実行するメソッドです 
        /// </summary>
        public override void Exec()
        {
            // 途中終了で再度呼ばれても何も実行しない
            if (CalcResult == StateResult.NotStarted)
            {
                // 調整実行中設定
                CalcResult = StateResult.Calculating;
                // 書き込み実施
                if (true == WriteCallback.Invoke())
                {
                    // 書き込み成功したので次に遷移する
                    CalcResult = StateResult.Completed;
                }
                else
                {
                    // A false return is the only path to ErrorOccured in this method. An exception
                    // from the callback propagates and leaves CalcResult at Calculating.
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
            // For example, after a successful write CalcResult is Completed and a new CheckState
            // is returned. An unfinished Calculating result falls to default and throws.
            switch (CalcResult)
            {
                case StateResult.Completed:
                    return new CheckState();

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
                // Every result except Canceled, including ErrorOccured, gets this write-failure
                // message before detail logging is switched off.
                AsyncShowLogsCallback.Invoke(NoticeLevel.DialogNG, new ShowMessages(FailedText, "コンタミテーブル調整値の書き込みに失敗したため、調整は正常に完了していません"));
            }
            // 詳細ログ出力を無効にしておく
            IsDetailLogFileOutputEnable = false;
        }
    }
}
