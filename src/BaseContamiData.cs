/*
 * Measures contamination values from the sensor and sets the measured channel and DA value, as the
 * shared base for checks and adjustments. A subclass calls Initialize first, which fixes MyType
 * and MyChannel and clears the error and stop flags. Inside its StartCalculation it then sets the
 * sensor with InitializeSensorSetting and reads averages. On a communication failure the base only
 * writes ErrorDetailMessage and leaves IsErrorOccured for the subclass to set. IsTerminated can be
 * set from outside at any time and makes the averaging return null.
 */
using System;
using System.Collections.Generic;

using BRIVETEC.Command;

namespace BRIVETEC
{
    /// <summary>
    /// センサのコンタミ値測定を行う調整・チェック共通のベースクラス
    /// </summary>
    internal abstract class BaseContamiData
    {
        /// <summary>
        /// ログ出力を委譲する機能への参照
        /// </summary>
        public static Action<NoticeLevel, ShowMessages> OutputLogCallback { protected get; set; }

        /// <summary>
        /// 処理中にエラーが発生したか
        /// </summary>
        public bool IsErrorOccured { get; protected set; }

        /// <summary>
        /// エラーの詳細メッセージ
        /// </summary>
        public ShowMessages ErrorDetailMessage { get; protected set; }

        /// <summary>
        /// 中止要求（外部から設定される）
        /// </summary>
        public bool IsTerminated { get; set; }

        /// <summary>
        /// 測定対象のチャンネル（1始まり、0は全チャンネル）
        /// </summary>
        public int MyChannel { get; private set; }

        /// <summary>
        /// 測定対象のDA値の種別
        /// </summary>
        public DASelectType MyType { get; private set; }

        /// <summary>
        /// エラーメッセージに使う処理内容の名称
        /// </summary>
        public string ProcessingDescription { get; protected set; }

        public abstract void StartCalculation();

        /// <summary>
        /// メンバ変数を初期化する
        /// </summary>
        public void Initialize(DASelectType type, int channel)
        {
            MyType = type;
            MyChannel = channel;
            // Clearing both flags lets one instance run again; a stop request left over from the
            // last run would otherwise end the next averaging at once.
            IsErrorOccured = false;
            IsTerminated = false;
            ErrorDetailMessage = new ShowMessages(string.Empty, string.Empty);
            ProcessingDescription = string.Empty;
        }

        /// <summary>
        /// コンタミ測定チャンネルを設定する（#CW reserved_4、0は全チャンネル）
        /// </summary>
        public bool ChangeContamiChannel(int channel)
        {
            return SendParameter(SharpCWParams.ContamiChannelSet, channel, "コンタミチャンネル");
        }

        /// <summary>
        /// コンタミDA値を設定する（#CW reserved_5）
        /// </summary>
        public bool ChangeDAValue(int daValue)
        {
            return SendParameter(SharpCWParams.DAValueSet, daValue, "コンタミDA値");
        }

        /// <summary>
        /// 自チャンネルとDA値をセンサに設定する
        /// </summary>
        public bool InitializeSensorSetting(int daValue)
        {
            // The && stops early: if the channel cannot be set, no DA value is sent, and
            // ErrorDetailMessage names the channel step.
            return ChangeContamiChannel(MyChannel) && ChangeDAValue(daValue);
        }

        /// <summary>
        /// 自チャンネルのコンタミ値をcount回測定し、平均値・最小値・最大値を返す
        /// 測定に失敗した場合、平均値は不正値となる
        /// </summary>
        public AverageValue CalculateContamiAverage(int daValue, int count)
        {
            // firstIndex is the 0-based step, so channel 3 reads RangeValue[2] and is stored under
            // key 2. With MyChannel 0, firstIndex becomes -1, which CalculateAverage treats like a
            // failed reading.
            Dictionary<int, AverageValue> values = CalculateAverage(daValue, count, MyChannel - 1, 1);
            // values is null only after a stop request, so a stop also yields the illegal average
            // here.
            return values == null ? IllegalAverage(daValue) : values[MyChannel - 1];
        }

        /// <summary>
        /// 全チャンネルのコンタミ値をcount回測定し、チャンネル(0始まり)ごとの平均値等を返す
        /// 中止要求があった場合はnullを返す
        /// </summary>
        public Dictionary<int, AverageValue> CalculateALLCHContamiAverage(int daValue, int count)
        {
            return CalculateAverage(daValue, count, 0, Config.MaxContamiChannel);
        }

        /// <summary>
        /// コマンド送信後の待ち時間だけ待機する
        /// </summary>
        public void Wait()
        {
            System.Threading.Thread.Sleep(Config.Wait);
        }

        /// <summary>
        /// #GTでcount回測定し、firstIndexから channelCount 個のチャンネルの平均値等を返す
        /// #GTの各ステップが各チャンネルのコンタミ値（ステップk＝チャンネルk+1）
        /// </summary>
        private Dictionary<int, AverageValue> CalculateAverage(int daValue, int count, int firstIndex, int channelCount)
        {
            // The arrays are indexed from 0 over the measured span, while the result keys add
            // firstIndex back. sum is long so that adding many readings cannot overflow int.
            long[] sum = new long[channelCount];
            int[] min = new int[channelCount];
            int[] max = new int[channelCount];
            // With count 0 or less the loop never runs and every channel gets the illegal average,
            // which also keeps sum / count from dividing by zero.
            bool isSucceed = count > 0;

            for (int n = 0; n < count; n++)
            {
                // Checked before each #GT, so a stop is seen between readings and the readings
                // already taken are thrown away.
                if (IsTerminated)
                {
                    return null;
                }
                SharpGT reading = SharpGT.Send();
                // The reply must reach firstIndex + channelCount entries: for firstIndex 2 and one
                // channel, RangeValue needs at least 3. The first bad reply ends the loop.
                if (reading.CommunicationStatus != CommunicationStatus.OK || firstIndex < 0 || reading.RangeValue.Length < firstIndex + channelCount)
                {
                    ErrorDetailMessage = new ShowMessages("Failed to obtain contamination value.", "#GTコマンドエラー：" + ProcessingDescription + "中のコンタミ値の取得に失敗しました");
                    isSucceed = false;
                    break;
                }
                for (int i = 0; i < channelCount; i++)
                {
                    int value = reading.RangeValue[firstIndex + i];
                    sum[i] += value;
                    // The first reading seeds min and max, because the arrays start at 0, which
                    // would otherwise stay the minimum for positive readings.
                    min[i] = (n == 0) ? value : Math.Min(min[i], value);
                    max[i] = (n == 0) ? value : Math.Max(max[i], value);
                }
            }
            if (IsTerminated)
            {
                return null;
            }

            Dictionary<int, AverageValue> result = new Dictionary<int, AverageValue>();
            for (int i = 0; i < channelCount; i++)
            {
                // Integer division truncates: readings 150 and 151 sum to 301 and average 150.
                // After any failed reading every channel is illegal, even those whose earlier
                // readings were good.
                result[firstIndex + i] = isSucceed
                    ? new AverageValue() { Average = (int)(sum[i] / count), Min = min[i], Max = max[i], DaValue = daValue }
                    : IllegalAverage(daValue);
            }
            return result;
        }

        /// <summary>
        /// 測定失敗を表す平均値（全て不正値）
        /// </summary>
        private static AverageValue IllegalAverage(int daValue)
        {
            return new AverageValue() { Average = Config.IllegalValue, Min = Config.IllegalValue, Max = Config.IllegalValue, DaValue = daValue };
        }

        /// <summary>
        /// #CWでパラメータを設定する。失敗時はエラーメッセージを設定してfalseを返す
        /// </summary>
        private bool SendParameter(SharpCWParams parameter, int value, string parameterDescription)
        {
            SharpCW result = SharpCW.Send(parameter, value);
            if (result.CommunicationStatus != CommunicationStatus.OK)
            {
                ErrorDetailMessage = new ShowMessages("Failed to change sensor parameter.", "#CWコマンドエラー：" + ProcessingDescription + "中の" + parameterDescription + "の設定に失敗しました");
                return false;
            }
            return true;
        }
    }
}
