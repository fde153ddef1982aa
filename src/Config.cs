/*
 * Holds process-wide settings for contamination adjustment as static members. Fixed readonly
 * values cover the channel count, averaging counts, step sizes and DA value bounds. Settable
 * properties take their starting values from private defaults. The static constructor copies each
 * private default into its matching property once, before any member is first used, so readers see
 * the defaults until a caller assigns new values. WriteHighThreshold and WriteLowThreshold get no
 * default here and stay 0 until assigned.
 */
using System;

namespace BRIVETEC
{
    /// <summary>
    /// BRIVETEC-30LXF用の設定項目を保持する静的クラス
    /// </summary>
    internal static class Config
    {
        //アプリケーションのバージョン
        public static readonly string Version = "1.0.2";

        //ファイル出力有効フラグ
        public static readonly bool CSVFileOutputEnable = true;
        /// <summary>
        /// OutputFile reads this flag. When it is false, the detail log is neither written nor
        /// probed by the creation check. The CSV flag above controls the CSV file in the same way.
        /// </summary>
        public static readonly bool DetailLogFileOutputEnable = true;

        //ファイル暗号化有効フラグ
        public static readonly bool FileEncryptEnable = true;

        //コンタミ機能のパスワード認証有効フラグ
        public static readonly bool PasswordAuthenticationEnable = true;

        //コンタミ値を返すチャンネルの数
        public static readonly int MaxContamiChannel = 8;

        // 通信間隔の最小値(ms)
        public static readonly int CommunicationInterval = 200;

        // コンタミ値の平均値を採用するデータ数
        public static readonly int ContamiDecisionAverageCount = 100;

        // 最終確認時のコンタミ平均値を求める際に使用するデータ数(本来は1000)
        public static readonly int ContamiCheckAverageCount = 10;

        // DA値(Low/High共通)を増減させる値
        public static readonly int ContamiSmallAdjustValue = 10; //DA値(Low/High共通)を増減させる値(微調整時)
        /// <summary>
        /// Used by the older search in ContamiAdjust. Coarse stepping adds 100 after each failed
        /// measurement. After the first success, the search returns to the DA value before the last
        /// coarse step and adds 10. Example: from 700, coarse steps try 800 and then 900; if 900
        /// passes, fine stepping restarts at 800+10=810.
        /// </summary>
        public static readonly int ContamiLargeAdjustValue = 100; //DA値(Low/High共通)を増減させる値(粗調整時)

        // コンタミ対象のチャンネルを最終確認用の値に戻す際のDA値
        public static readonly int ContamiCheckParamsResetValue = 0;

        // DA値(Low/High共通)を増減させる値の範囲
        public static readonly int MinContamiDAValue = 0;
        /// <summary>
        /// The older search loop keeps running only while the DA value stays strictly between these
        /// bounds, so reaching 0 or 4095 or beyond ends it as a failure.
        /// </summary>
        public static readonly int MaxContamiDAValue = 4095;

        // DA値 不正値
        public static readonly int IllegalContamiDAValue = 65535;

        // コンタミ値(Low/High共通)の最小値(不正値)：1.25mmに相当
        // コンタミ値(Low/High共通)の最大値：1.23mmに相当
        public static readonly int MinContamiValue = 0;
        public static readonly int MaxContamiValue = 474;

        // 平均値 不正値
        public static readonly int IllegalValue = int.MaxValue;

        // CS値チェック有効フラグ
        // CS値がエラーの時、EQ/EXはエラー種別を含めて送信し、コンタミ調整コマンドはCS値エラーで答える。
        public static readonly bool ReceiveCRCCheckEnable = true;

        // コンタミDA値変更後から#CW L再起動要求コマンドを送信するまでの最大待機時間（秒）
        public static readonly int RebootWaitTime = 30;

        // コンタミDA値：AutoCheck用再起動待ち時間(秒)
        public static readonly int LockoutCheckRebootWaitTime = 60;

        // コンタミ値：再走査待ち時間(秒)
        public static readonly int DualScanWaitTime = 15;

        #region デフォルト値

        /// <summary>
        /// Unlike the fields around it, this default is public and writable, and the static
        /// constructor does not copy it into any property.
        /// </summary>
        public static int ContamiDefaultCheckThreshold = 50;

        // 調整開始時のコンタミ値抽出に使用するLOW側の初期値
        private static readonly int DefaultLowStartValue = 700;

        // コンタミ値が0mの近辺となる値(NORMARIZE_VALUE)
        private static readonly int DefaultAdjustTargetValue = 470;

        // LOW側調整開始時DA値の基準値への補完値(LOW側のみ)
        private static readonly int[] DefaultLowDAValueOffset = { -500, -500, -500, -500, -500, -500, -500, -500 };

        // HIGH側調整開始時DA値の基準値への補完値(HIGH側のみ)
        private static readonly int[] DefaultHighDAValueOffset = { 0, 0, 0, 0, 0, 0, 0, 0 };

        // 調整完了判定に使用するLOW側の閾値
        private static readonly int DefaultLowCheckThreshold = 200;

        // 調整完了判定に使用するHIGH側(元設定値)の閾値
        private static readonly int DefaultHighCheckThreshold = 0;

        // コマンド送信後の待ち時間
        private static readonly int DefaultWait = 2000;

        // コンフィグの名称
        private static readonly string DefaultConfigName = "DefaultConfig";

        // コンフィグの選択
        private static readonly SelectConfig DefaultSelectConfig = SelectConfig.Default;

        /// <summary>
        /// Copied into PitchDaValue, which sets how far the newer search moves the DA value on each
        /// step.
        /// </summary>
        private static readonly int DefaultPitchDaValue = 10;
        #endregion

        public static readonly bool ExecCancelEnable = false;

        // ライブNo.3の終了処理時にセンサに送信する#BO所定時間(秒)
        public static readonly int FinalizeWaitTime = 3000;

        /// <summary>
        /// 調整開始時のコンタミ値抽出に使用するLOW側の初期値
        /// </summary>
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

        /// <summary>
        /// ContamiAdjust.NewStartCalculation adds or subtracts this amount after each all-channel
        /// measurement.
        /// </summary>
        public static int PitchDaValue { get; set; }

        public static int WriteHighThreshold { get; set; }

        public static int WriteLowThreshold { get; set; }

        /// <summary>
        /// Runs once per process, before Config is first used. The offset properties receive the
        /// same array instances as the private defaults, so changing an element through a property
        /// also changes the default array.
        /// </summary>
        static Config()
        {
            // 各プロパティに初期値を設定する
            LowStartValue = DefaultLowStartValue;

            AdjustTargetValue = DefaultAdjustTargetValue;

            LowDAValueOffset = DefaultLowDAValueOffset;

            HighDAValueOffset = DefaultHighDAValueOffset;

            LowCheckThreshold = DefaultLowCheckThreshold;

            HighCheckThreshold = DefaultHighCheckThreshold;

            Wait = DefaultWait;

            // コンフィグの名称
            ConfigName = DefaultConfigName;

            // コンフィグの選択
            SelectedConfig = DefaultSelectConfig;

            PitchDaValue = DefaultPitchDaValue;
        }
    }
}
