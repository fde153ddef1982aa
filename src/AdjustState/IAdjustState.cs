namespace BRIVETEC.AdjustState
{
    /// <summary>
    /// 状態遷移上の各状態を定義する列挙型
    /// </summary>
    enum StateResult : int
    {
        /// <summary>未実行状態</summary>
        NotStarted = 0,
        /// <summary>実行中状態</summary>
        Calculating,
        /// <summary>終了状態</summary>
        Completed,
        /// <summary>実行キャンセル</summary>
        Canceled,
        /// <summary>実行時エラー</summary>
        ErrorOccured,
        /// <summary>ファイル生成テストエラー</summary>
        FileCreateTestError,
        /// <summary>マスタースレーブ設定確認エラー</summary>
        MasterSlaveSettingCheckError,
        /// <summary>パスワード認証キャンセル</summary>
        PasswordAuthCanceled,
    }

    /// <summary>
    /// One adjustment step: Exec does the work, Transmit picks the next state, FinalizeExec reports
    /// the end.
    /// </summary>
    interface IAdjustState
    {
        /// <summary>
        /// 回路基板チェック状態から正常フローでの終了を取得するプロパティ
        /// </summary>
        bool IsAdjustCompleted { get;}

        /// <summary>
        /// 回路基板チェック状態の実行結果を取得する読み取り専用プロパティです
        /// </summary>
        StateResult CalcResult { get;}

        /// <summary>
        /// 詳細ログファイル出力の処理を行うか否かを取得する読み取り専用プロパティです
        /// </summary>
        bool IsDetailLogFileOutputEnable { get;}

        /// <summary>
        /// 回路基板チェック状態の実行を行うインターフェースです
        /// </summary>
        void Exec();

        /// <summary>
        /// 次の調整状態へ遷移するインターフェースです
        /// </summary>
        /// <returns>
        /// 遷移先の調整状態を返します
        /// </returns>
        IAdjustState Transmit();

        /// <summary>
        /// 調整状態変更前に行う終了処理を行うインターフェースです
        /// </summary>
        void FinalizeExec();

        /// <summary>
        /// 実行結果から本体動作状態への変更を行います
        /// </summary>
        void SetSystemStateByResult();
    }
}
