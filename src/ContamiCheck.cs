/*
 * Runs a contamination check on one channel at a fixed DA setting, and stores the averaged reading
 * with a pass/fail verdict in CheckResult. The constructor saves the DA value, sets up the base
 * class with the type and channel, and picks the threshold comparison for that type.
 * StartCalculation picks one of two paths from Config.SelectedConfig. The no1Config path averages
 * this channel alone. The other path first sets the channel parameters and DA value, then averages
 * every channel and keeps this one. A failed setup or an illegal average sets IsErrorOccured,
 * while termination, cancellation or a missing channel return with no result.
 */
using System.Collections.Generic;

namespace BRIVETEC
{
    //コンタミチェッククラス（ココで言うコンタミとは、清掃時に不要な光学窓を有毒する事をあらわしている）
    internal class ContamiCheck : BaseContamiData
    {
        /// <summary>
        /// DA setting given to the sensor setup and to the averaging call in both paths.
        /// </summary>
        private readonly int DAValue;
        private readonly System.Func<int, bool> IsValidValue;   // AD値を判定するメソッド

        /// <summary>
        /// Stays at its default, with channel 0, when the check errors out, is cancelled or is
        /// terminated.
        /// </summary>
        public ContamiCheckResult CheckResult { get; private set; }     // コンタミチェック結果

        /// <summary>コンタミチェック処理を行う</summary>
        public ContamiCheck(DASelectType type, int contamiChannel, int contamiValue)
        {
            DAValue = contamiValue;
            // The base class is set up with the type and channel before the switch below fixes
            // IsValidValue for the rest of the object's life.
            Initialize(type, contamiChannel);
            ProcessingDescription = "checking";
            switch (type)
            {
                case DASelectType.Low:
                    // Low passes when the average is at least LowCheckThreshold.
                    IsValidValue = (average) => {
                  return (average >= Config.LowCheckThreshold);
              };
                    break;
                case DASelectType.High:
                    // Under no1Config a High check passes only on an exact match with
                    // HighCheckThreshold; otherwise any average at or below it passes.
                    if (Config.SelectedConfig == SelectConfig.no1Config)
                    {
              IsValidValue = (average) => {
                        return (average == Config.HighCheckThreshold);
                    };
                    }
                    else
                    {
              IsValidValue = (average) => {
                        return (average <= Config.HighCheckThreshold);
                    };

                    }

                    break;
                default:
                    // Any other DASelectType fails here, so IsValidValue is always set once
                    // construction succeeds.
                    throw new System.InvalidOperationException();
            }
        }

        /// <summary>コンタミチェックを開始する</summary>
        public override void StartCalculation()
        {
            if (Config.SelectedConfig == SelectConfig.no1Config)
            {
                OldStartCalculation();
            }
            else
            {
                NewStartCalculation();
            }
        }
        private void OldStartCalculation()
        {
            if (InitializeSensorSetting(DAValue))
            {
                AverageValue average = CalculateContamiAverage(DAValue, Config.ContamiCheckAverageCount);
                // Termination is checked after averaging and before the illegal-value test, so a
                // terminated run records neither a result nor an error.
                if (IsTerminated)
                {
                    return;
                }
                if (average.Average == Config.IllegalValue)
                {
                    IsErrorOccured = true;
                    return;
                }
                CheckResult = new ContamiCheckResult {
                      channel = MyChannel,
                      checkAverage = average.Average,
                      checkMax = average.Max,
                      checkMin = average.Min,
                      IsValidValue = IsValidValue(average.Average),
                };
            }
            else
            {
                IsErrorOccured = true;
            }
        }
        private void NewStartCalculation()
        {
            // The non-short-circuit & runs both the channel change and the DA change even if the
            // first fails, and the branch runs only if both succeed.
            if (ChangeContamiChannel(Config.ContamiCheckParamsResetValue) & ChangeDAValue(DAValue))
            {
                Dictionary<int, AverageValue> average = this.CalculateALLCHContamiAverage(DAValue, Config.ContamiCheckAverageCount);
                if (average == null)
                {
                    // キャンセルが選択されたのでこの先の処理は行わない。
                    return;
                }

                // Dictionary keys are MyChannel - 1, so channel 3 is stored under key 2. A missing
                // key returns with no error flag set.
                if (!average.ContainsKey(MyChannel - 1))
                {
                    // MyChannel。つまり、自分のチャンネルが測定されていなかった
                    return;
                }
                AverageValue myAverage = average[MyChannel - 1];
                // Checked after the lookup, as in the no1Config path, so a terminated run stores
                // nothing.
                if(IsTerminated)
                {
                    return;
                }
                if (myAverage.Average == Config.IllegalValue)
                {
                    IsErrorOccured = true;
                    return;
                }
                CheckResult = new ContamiCheckResult {
                      channel = MyChannel,
                      checkAverage = myAverage.Average,
                      checkMax = myAverage.Max,
                      checkMin = myAverage.Min,
                      IsValidValue = IsValidValue(myAverage.Average),
                };
            }
            else
            {
                IsErrorOccured = true;
            }
        }
    }
}
