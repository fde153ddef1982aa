/*
 * Checks before adjustment that the light-receiving circuit answers on every channel. It sets the
 * sensor to the low start DA value, averages all channels, and fails on the first channel whose
 * average is illegal or below the threshold.
 */
using System.Collections.Generic;

namespace BRIVETEC
{
    /// <summary>
    /// 調整前に受光素子回路が正常に応答するかを判定するクラス
    /// </summary>
    internal class CircuitBoardCheck : BaseContamiData
    {
        /// <summary>
        /// 全チャンネルを対象とする
        /// </summary>
        public CircuitBoardCheck()
        {
            Initialize(DASelectType.Low, Config.ContamiCheckParamsResetValue);
            ProcessingDescription = "checking circuit board";
        }

        /// <summary>
        /// 調整開始時のDA値で全チャンネルを測定し、判定値を下回るチャンネルがあればエラーとする
        /// </summary>
        public override void StartCalculation()
        {
            // SendParameter has already written the message, so only the flag is set here.
            if (!InitializeSensorSetting(Config.LowStartValue))
            {
                IsErrorOccured = true;
                return;
            }

            Dictionary<int, AverageValue> averages = CalculateALLCHContamiAverage(Config.LowStartValue, Config.ContamiCheckAverageCount);
            // A stop request ends the check without marking an error.
            if (averages == null)
            {
                // 中止要求
                return;
            }

            // Keys are 0-based, so the message adds 1; the loop stops at the first bad channel and
            // reports only that one.
            foreach (KeyValuePair<int, AverageValue> average in averages)
            {
                if (average.Value.Average == Config.IllegalValue || average.Value.Average < Config.ContamiDefaultCheckThreshold)
                {
                    IsErrorOccured = true;
                    ErrorDetailMessage = new ShowMessages("Failed to check channel " + (average.Key + 1) + ".",
                        "受光素子回路の判定値が異常です（channel" + (average.Key + 1) + " 平均値=" + average.Value.Average + "）");
                    return;
                }
            }
        }
    }
}
