namespace BRIVETEC.SystemState
{
    /// <summary>
    /// 本アプリケーションの動作状態を表すインターフェース
    /// 派生クラスはシングルトン動作させる事
    /// </summary>
    interface ISystemState
    {
        /// <summary>
        /// 調整状態に応じた機能実行可否を取得するプロパティ
        /// </summary>
        bool IsExecutable { get;}

        /// <summary>
        /// 調整状態に応じたキャンセル可否を取得するプロパティ
        /// </summary>
        bool IsCancelable { get;}

        /// <summary>
        /// 状態遷移するメソッド
        /// </summary>
        /// <param name="nextState">
        /// 遷移先状態IDを保持する列挙型
        /// </param>
        ISystemState Transit(ApplicationState nextState);

        /// <summary>
        /// 状態と紐づいたUI表示を行うメソッド
        /// </summary>
        void Change();
    }
}
