namespace BRIVETEC.Command
{
    /// <summary>
    /// 通信上のステータスを表す列挙型です
    /// </summary>
    public enum CommunicationStatus
    {
        /// <summary>
        /// コマンド作成エラー
        /// </summary>
        MessageCreationError,
        /// <summary>
        /// 応答無し
        /// </summary>
        NoReply,
        /// <summary>
        /// 切断エラー
        /// </summary>
        DisconnectError,
        /// <summary>
        /// データ長エラー
        /// </summary>
        LengthError,
        /// <summary>
        /// チェックサムエラー
        /// </summary>
        CRCError,
        /// <summary>
        /// ステータス不一致
        /// </summary>
        StatusError,
        /// <summary>
        /// データ不正
        /// </summary>
        DataReshapeError,
        /// <summary>
        /// プロトコルエラー
        /// </summary>
        ProtocolError,
        /// <summary>
        /// 成功
        /// </summary>
        OK = 8,
    }

    /// <summary>
    /// 送受信コマンドを表すインターフェースです
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// 通信上のステータスを取得するプロパティです
        /// </summary>
        CommunicationStatus CommunicationStatus { get; }

        /// <summary>
        /// 応答ステータスを取得するプロパティです
        /// </summary>
        string Status { get; }

        /// <summary>
        /// コマンド文字列を取得するプロパティです
        /// </summary>
        string Cmd { get; }
    }

    #region プロトコル上のパラメータを定義する列挙型
    /// <summary>
    /// SR93(警告、ワーニングパラメータ(S))に含まれるパラメータを表す列挙型です
    /// </summary>
    enum SafetyCRParams
    {
        /// <summary>コンタミDAテーブル</summary>
        ContamiDATable = 0,
    }

    /// <summary>
    /// SR42(警告、ワーニングパラメータ(S))に含まれるパラメータを表す列挙型です
    /// </summary>
    enum SafetyCWParams
    {
        /// <summary>
        /// Each parameter enum starts at 0 and counts up, so member order is the index in the
        /// protocol parameter list.
        /// </summary>
        ContamiDATable = 0,
    }

    /// <summary>
    /// SR10(参照パラメーターアクセス)に含まれるパラメータを表す列挙型です
    /// </summary>
    enum SharpCRParams
    {
        // シリアル番号
        SerialNumber = 0,
        // 診断モード
        DiagnosticMode,
        // メインプログラムCRC
        MainProgramCRC,
        // 機種固定設定部CRC
        FixedSettingCRC,
        // 計測系補正部CRC
        LevelCorrectionCRC,
        // 距離補正部CRC
        DistCorrectionCRC,
        // 走査補正部CRC
        APDCorrectionCRC,
        // コンタミテーブルCRC
        ContamiTableCRC,
        // ユーザー設定部CRC
        UserSettingCRC,
        // 動作範囲CRC
        AreaCRC,
        // FPGA CRC
        FPGACRC,
        // コンタミDA値調整 設定状態
        ContamiChannel,
        // コンタミDA値調整 DA値
        DAValue,
        // 開発者モード
        DeveloperMode,
        // パスワード
        UserPassword,
        // コンタミ判定基準値Low側
        ContamiThresholdLow,
        // コンタミ判定基準値High側
        ContamiThresholdHigh,
        // 【予備3】未使用(設定しても何の動作もしない)
        Reserved3,
    }

    /// <summary>
    /// SR30(参照パラメーター設定)に含まれるパラメータを表す列挙型です。
    /// </summary>
    enum SharpCWParams
    {
        // 診断モードSW設定
        DiagnosticModeSet = 0,
        // 開発者モードSW設定
        DeveloperModeSet,
        // コンタミDA値調整 設定SW
        ContamiChannelSet,
        // コンタミDA値調整 DA値設定
        DAValueSet,
        // コンタミDA値調整 状態設定
        ContamiAdjustingFlagSet,
        // コンタミ判定基準値Low側
        ContamiThresholdLow,
        // コンタミ判定基準値High側
        ContamiThresholdHigh,
        // 【予備3】未使用(設定しても何の動作もしない)
        Reserved3,
    }
    #endregion

    /// <summary>
    /// パラメータの受け渡しタイプを定義する列挙型
    /// </summary>
    enum SharpParamType
    {
        /// <summary>
        /// The member order decides the underlying values 0 to 5; keep it if these values are
        /// stored or compared as numbers.
        /// </summary>
        BinDigit = 0,
        Decimal,
        Hexadecimal,
        SignedDecimal,
        SignedHexadecimal,
        AsciiString
    }
}
