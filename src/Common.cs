/// <summary>
/// 送受信プロトコル上のパラメータを表す列挙型です
/// </summary>
enum SafetyFEParams
{
    /// <summary>
    /// Values run 0 to 3 in order; the numeric values may matter to code that converts them, so do
    /// not reorder.
    /// </summary>
    WriteComplete = 0,
    WriteConfirm,
    WriteDiscard,
    WriteEndWithoutReboot,
}

namespace BRIVETEC
{
    /// <summary>
    /// 本アプリケーションの状態を表す列挙型です
    /// </summary>
    enum ApplicationState
    {
        /// <summary>本体と非接続の状態であることを示す</summary>
        Disconnected,
        /// <summary>本体と接続中であることを示す</summary>
        Connected,
        /// <summary>調整実行中であることを示す</summary>
        Calculating,
        /// <summary>調整を終了しようとしている状態であることを示す</summary>
        Stopping,
        /// <summary>内部エラー状態であることを示す</summary>
        InternalError,
    }

    /// <summary>
    /// パラメータの平均値/最小値/最大値を表す構造体です
    /// </summary>
    struct AverageValue
    {
        /// <summary>
        /// 平均値
        /// </summary>
        public int Average;
        /// <summary>
        /// 最小値
        /// </summary>
        public int Min;
        /// <summary>
        /// 最大値
        /// </summary>
        public int Max;
        /// <summary>
        /// Low用DA値も保持しておく
        /// </summary>
        public int DaValue;
    }

    /// <summary>
    /// シリアルポート制御を表す列挙型です
    /// </summary>
    enum ConnectionSelector
    {
        Serial = 0,
    }

    /// <summary>
    /// コンタミDA値調整ステップを表す列挙型です
    /// </summary>
    enum ContamiValueAdjustStep
    {
        LargeStep = 0,
        SmallStep,
    }

    /// <summary>
    /// DA値の種別を表す列挙型です
    /// </summary>
    enum DASelectType
    {
        Low = 0,
        High,
    }

    // コンタミループバック確認の結果を保持する構造体です
    struct ContamiCheckResult
    {
        public int channel;
        public int checkAverage;
        public int checkMax;
        public int checkMin;
        public bool IsValidValue;
    }

    /// <summary>
    /// コンタミ計算値計算結果を格納する構造体
    /// </summary>
    struct ContamiCalculatedValue
    {
        public int channel;
        public DASelectType type;
        public int daValue;
        public int decisionAverage;
        public int checkAverage;
        public int checkMax;
        public int checkMin;
    }

    /// <summary>
    /// CommandLog is 0 and the order continues from there; Error, DialogNG and DialogOK are the
    /// levels the states use for failure dialogs.
    /// </summary>
    enum NoticeLevel
    {
        /// <summary>
        /// USBで送信したコマンドを書き込むログレベルを表します
        /// </summary>
        CommandLog = 0,
        /// <summary>
        /// USBで受信したコマンドを書き込むログレベルを表します
        /// </summary>
        Info,
        /// <summary>
        /// 調整終了後に直前ログをダイアログ通知するログレベルを表します
        /// </summary>
        Error,
        /// <summary>
        /// 調整終了後に直前ログをダイアログ通知するログレベルを表します
        /// </summary>
        DialogNG,
        /// <summary>
        /// 調整終了後に直前ログをダイアログ通知するログレベルを表します
        /// </summary>
        DialogOK,
        /// <summary>
        /// 詳細ログにのみ書き込む備考のログレベルを表します
        /// </summary>
        RemarkLog,
        /// <summary>
        /// 詳細ログに書き込む警告のログレベルを表します
        /// </summary>
        Warning,
    }

    // パラメータ出力のタイミングを決定する列挙型です
    enum ParameterType
    {
        // 初期値出力
        PreAdjustValue,
        // 調整確定値出力
        FinalValue,
        // コンタミ値出力
        CalcContamiValue,
        // コンタミ評価値出力
        CheckContamiValue,
    }

    /// <summary>
    /// OK is 0, so a default-initialized value reads as success; other members give the reason
    /// authentication did not succeed.
    /// </summary>
    enum PasswordAuthResult
    {
        OK = 0,
        None,
        Short,
        Long,
        Wrong,
        Error,
        Cancel,
    }

    // 調整前の準備でMS情報取得前の動作結果を保持しておく
    enum PrePrepareResult
    {
        /// <summary>
        /// OK is 0 and each later member names the preparation step that failed.
        /// </summary>
        OK = 0,
        SerialGetError,
        MSGetError,
        MSSettingCheckError,
        SettingModeError,
        FileCreationError,
    }

    // 調整対象を表す列挙型です
    enum SelectConfig
    {
        Default = 0,
        no1Config,
        no2Config,
        no3Config,
    }

    /// <summary>
    /// 自動実行と手動実行を区別する列挙型
    /// </summary>
    public enum ContinueStyle
    {
        Auto = 0,
        Manual,
    }

    /// <summary>
    /// UC11_B/UC12_B/UC12_Cの各バージョンコードを表す列挙型の定義
    /// </summary>
    public enum Versions
    {
        /// <summary>
        /// None is 0 and marks an unknown version; later members are in ascending version order, so
        /// comparisons by value follow release order.
        /// </summary>
        None = 0,
        Ver_01_00_00,
        Ver_01_00_01,
        Ver_01_00_02,
        Ver_01_00_03,
        Ver_02_00_00,
        Ver_02_01_00,
        Ver_02_02_00,
        Ver_02_03_00,
        Ver_02_04_00,
    }

    /// <summary>
    /// FPGAバージョンを表す列挙型の定義
    /// </summary>
    public enum FPGAVersions
    {
        /// <summary>
        /// None is 0 for an unknown FPGA version; the remaining members are ascending.
        /// </summary>
        None = 0,
        Ver_101A,
        Ver_201A,
        Ver_210A,
        Ver_211A,
    }

    /// <summary>
    /// レーザOFF制御コマンドの定義
    /// </summary>
    public enum LaserOffCommand
    {
        /// <summary>制御しない</summary>
        None = 0,
        /// <summary>SR=0Aで制御する</summary>
        SR0A,
        /// <summary>SR14で制御する</summary>
        SR14,
    }
}
