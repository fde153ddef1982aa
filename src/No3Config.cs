/*
 * Holds a second parameter set under the same member names as Config, with different values. These
 * include start value 2500, target 235, nonzero HIGH offsets, larger thresholds, a wait of 100,
 * file encryption off, and write thresholds of 215 and 25. As in Config, the static constructor
 * copies each private default into a settable static property once, before first use.
 * ContamiAdjust and OutputFile read Config rather than this class.
 */
using System;

namespace BRIVETEC
{
    /// <summary>
    /// 設定項目を保持するクラス
    /// </summary>
    internal class No3Config
    {
        #region メンバ変数(定数)

        // アプリケーションのバージョン
        public static readonly string Version = "1.0.2";

        // ファイル出力有効フラグ
        public static readonly bool CSVFileOutputEnable = true;
        /// <summary>
        /// Plays the same gating role as the matching flag in Config. FileEncryptEnable below is
        /// false here, while Config sets it to true.
        /// </summary>
        public static readonly bool DetailLogFileOutputEnable = true;

        // ファイル暗号化有効フラグ
        public static readonly bool FileEncryptEnable = false;

        // コンタミ機能のパスワード認証有効フラグ
        public static readonly bool PasswordAuthenticationEnable = true;

        // コンタミ値を返すチャンネルの数
        public static readonly int MaxContamiChannel = 8;

        // 通信間隔の最小値(ms)
        public static readonly int CommunicationInterval = 200;

        // コンタミ値の平均値を採用するデータ数
        public static readonly int ContamiDecisionAverageCount = 100;

        /// <summary>
        /// 最終確認時のコンタミ平均値を求める際に使用するデータ数(本来は1000)
        /// </summary>
        public static readonly int ContamiCheckAverageCount = 10;

        // DA値(Low/High共通)を増減させる値
        public static readonly int ContamiSmallAdjustValue = 10;//DA値(Low/High共通)を増減させる値(微調整時)
        /// <summary>
        /// The coarse and fine DA steps, 100 and 10, match the values in Config.
        /// </summary>
        public static readonly int ContamiLargeAdjustValue = 100;//DA値(Low/High共通)を増減させる値(粗調整時)

        // コンタミ対象のチャンネルを最終確認用の値に戻す際のDA値
        public static readonly int ContamiCheckParamsResetValue = 0;

        // DA値(Low/High共通)を増減させる値の範囲
        public static readonly int MinContamiDAValue = 0;
        /// <summary>
        /// DA values are bounded by 0 and 4095 as in Config. IllegalContamiDAValue below lies
        /// outside that range.
        /// </summary>
        public static readonly int MaxContamiDAValue = 4095;

        // DA値 不正値
        public static readonly int IllegalContamiDAValue = 65535;

        // コンタミ値(Low/High共通)の最小値(不正値)：1.25mmに相当
        // コンタミ値(Low/High共通)の最大値：1.23mmに相当
        public static readonly int MinContamiValue = 0;
        /// <summary>
        /// The contamination value range of 0 to 474 matches Config.
        /// </summary>
        public static readonly int MaxContamiValue = 474;

        // 平均値 不正値
        public static readonly int IllegalValue = int.MaxValue;

        // CS値チェック有効フラグ
        // CS値がエラーの時、EQ/EXはエラー種別を含めて送信し、コンタミ調整コマンドはCS値エラーで答える。

        public static readonly bool ReceiveCRCCheckEnable = true;

        /// <summary>
        /// コンタミDA値変更後から#CW L再起動要求コマンドを送信するまでの最大待機時間（秒）
        /// </summary>
        public static readonly int RebootWaitTime = 30;

        /// <summary>
        /// コンタミDA値：AutoCheck用再起動待ち時間(秒)
        /// </summary>
        public static readonly int LockoutCheckRebootWaitTime = 60;

        /// <summary>
        /// コンタミ値：再走査待ち時間(秒)
        /// </summary>
        public static readonly int DualScanWaitTime = 15;

        /// <summary>
        /// A public writable field that is not copied into any property. Its value here is 430,
        /// against 50 in Config.
        /// </summary>
        public static int ContamiDefaultCheckThreshold = 430;

        /// <summary>
        /// ConfigのデフォルトのLOW側の初期値
        /// </summary>
        private static readonly int DefaultLowStartValue = 2500;

        /// <summary>
        /// ConfigのデフォルトのADJUST_TARGET_VALUE
        /// </summary>
        private static readonly int DefaultAdjustTargetValue = 235;

        /// <summary>
        /// ConfigのデフォルトのLOW_DA_VALUE_OFFSET
        /// </summary>
        private static readonly int[] DefaultLowDAValueOffset = { -500, -500, -500, -500, -500, -500, -500, -500 };

        /// <summary>
        /// ConfigのデフォルトのLOW_HIGH_VALUE_OFFSET
        /// </summary>
        private static readonly int[] DefaultHighDAValueOffset = { 400, 240, 240, 240, 240, 240, 240, 400 };

        /// <summary>
        /// ConfigのデフォルトのLOW_THRESHOLD
        /// </summary>
        private static readonly int DefaultLowCheckThreshold = 100;

        /// <summary>
        /// ConfigのデフォルトのORIGINAL_THRESHOLD
        /// </summary>
        private static readonly int DefaultHighCheckThreshold = 200;

        /// <summary>
        /// ConfigのデフォルトのWAIT
        /// </summary>
        private static readonly int DefaultWait = 100;

        /// <summary>
        /// Configデフォルトのコンフィグ名称
        /// </summary>
        private static readonly string DefaultConfigName = "No.3";

        /// <summary>
        /// Configデフォルトのコンフィグ選択
        /// </summary>
        private static SelectConfig DefaultSelectConfig = SelectConfig.no3Config;

        /// <summary>
        /// Copied into PitchDaValue, the amount the DA value changes on each step of the newer
        /// search.
        /// </summary>
        private static readonly int DefaultPitchDaValue = 10;

        /// <summary>
        /// Unlike Config, this class gives both write thresholds defaults, which the static
        /// constructor copies into WriteHighThreshold and WriteLowThreshold.
        /// </summary>
        private static readonly int DefaultWriteHighThreshold = 215;

        private static readonly int DefaultWriteLowThreshold = 25;

        public static readonly bool ExecCancelEnable = false;

        /// <summary>
        /// ライブNo.3の終了処理時にセンサに送信する#BO所定時間(秒)
        /// </summary>
        public static readonly int FinalizeWaitTime = 3000;

        #endregion

        #region プロパティ

        // 調整開始時のコンタミ値抽出に使用するLOW側の初期値
        public static int LowStartValue { get; set; }

        /// <summary>
        /// コンタミ値が0mの近辺となる値(NORMARIZE_VALUE)
        /// </summary>
        public static int AdjustTargetValue { get; set; }

        /// <summary>
        /// LOW側調整開始時DA値の基準値への補完値(LOW側のみ)
        /// </summary>
        public static int[] LowDAValueOffset { get; set; }

        /// <summary>
        /// HIGH側調整開始時DA値の基準値への補完値(HIGH側のみ)
        /// </summary>
        public static int[] HighDAValueOffset { get; set; }

        /// <summary>
        /// 調整完了判定に使用するLOW側の閾値
        /// </summary>
        public static int LowCheckThreshold { get; set; }

        /// <summary>
        /// 調整完了判定に使用するHIGH側(元設定値)の閾値
        /// </summary>
        public static int HighCheckThreshold { get; set; }

        /// <summary>
        /// コマンド送信後の待ち時間
        /// </summary>
        public static int Wait { get; set; }

        // コンフィグの名称
        public static string ConfigName { get; set; }

        // コンフィグの選択
        public static SelectConfig SelectedConfig { get; set; }

        public static int PitchDaValue { get; set; }

        public static int WriteHighThreshold { get; set; }

        public static int WriteLowThreshold { get; set; }

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        static No3Config()
        {
            // 各プロパティに初期値を設定する
            LowStartValue = DefaultLowStartValue;      /* 調整開始時のコンタミ値抽出に使用するLOW側の初期値 */

            // LowStartValue 2500 lies above AdjustTargetValue 235. Under the stepping rule of
            // ContamiAdjust's newer search, these numbers give a downward walk: at pitch 10 it
            // tries 2500, 2490, down to 240 (227 DA values), and 230 ends the loop.
            AdjustTargetValue = DefaultAdjustTargetValue;       /* コンタミ値が0mの近辺となる値(NORMARIZE_VALUE) */

            // The offset properties receive the default array instances themselves, so writing an
            // element through LowDAValueOffset or HighDAValueOffset also changes the private
            // default.
            LowDAValueOffset = DefaultLowDAValueOffset;   /* LOW側調整開始時DA値の基準値への補完値(LOW側のみ) */

            HighDAValueOffset = DefaultHighDAValueOffset;  /* HIGH側調整開始時DA値の基準値への補完値(HIGH側のみ) */

            LowCheckThreshold = DefaultLowCheckThreshold;             /* 調整完了判定に使用するLOW側の閾値 */

            HighCheckThreshold = DefaultHighCheckThreshold;            /* 調整完了判定に使用するHIGH側(元設定値)の閾値 */

            // The default wait is 100 here, against 2000 in Config.
            Wait = DefaultWait;/* コマンド送信後の待ち時間 */

            // コンフィグの名称
            ConfigName = DefaultConfigName;

            // コンフィグの選択
            SelectedConfig = DefaultSelectConfig;

            PitchDaValue = DefaultPitchDaValue;

            WriteHighThreshold = DefaultWriteHighThreshold;

            // With these two assignments, every private default in this class has been copied into
            // its property.
            WriteLowThreshold = DefaultWriteLowThreshold;

        }
    }
}
