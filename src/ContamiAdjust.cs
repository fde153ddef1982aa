/*
 * Searches for a Low-side contamination DA value. It writes candidate DA values to the sensor and
 * averages the measured contamination values until the average crosses Config.AdjustTargetValue.
 * The constructor fixes the start value and step functions and rejects every other side.
 * StartCalculation chooses a search by Config.SelectedConfig. OldStartCalculation steps MyChannel
 * coarsely, then finely, and stores one CalcResult; NewStartCalculation steps all channels
 * together and adds one NewCalcResult entry per channel. Errors set IsErrorOccured and
 * ErrorDetailMessage from the base class, and termination returns without a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BRIVETEC.Command;

namespace BRIVETEC
{
    /// <summary>
    /// コンタミ調整計算機能クラス
    /// </summary>
    internal class ContamiAdjust : BaseContamiData
    {
        /// <summary>
        /// DA調整計算結果を格納するメンバ変数
        /// </summary>
        public ContamiCalculatedValue CalcResult { get; set; }
        /// <summary>
        /// NewStartCalculation fills this list with at most one entry per channel number from 1 to
        /// MaxContamiChannel. The list is never cleared, so a second run on the same instance
        /// starts with the earlier entries.
        /// </summary>
        public List<ContamiCalculatedValue> NewCalcResult = new List<ContamiCalculatedValue>();

        //計算開始後の最初のDA値を返す
        private readonly Func<int> InitializeDAValue;

        // 設定範囲内かの確認処理
        private Func<int, bool> IsSatisfiedCondition;

        // DA値の増減値
        private readonly Func<int, int> ModifyDAValueSmall;
        private readonly Func<int, int> ModifyDAValueLarge;

        // コンタミDA値調整計算の現在の段階を保持するメンバ変数
        private ContamiValueAdjustStep currentStep;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="type">算出をLOW/HIGHどちらで行うかを示すフラグの列挙型</param>
        /// <param name="contamiChannel">コンタミ値を返すチャンネル数</param>
        public ContamiAdjust(DASelectType type, int contamiChannel)
        {
            // ベースクラスのメンバ変数を初期化する
            Initialize(type, contamiChannel);

            // 粗調整から開始する
            currentStep = ContamiValueAdjustStep.LargeStep;

            ProcessingDescription = "adjusting";

            // Only the Low side is supported. Any other type throws InvalidOperationException
            // after the base class has already been initialized.
            if (type == DASelectType.Low)
            {
                InitializeDAValue = () => Config.LowStartValue;

                // This predicate is met once the average drops below the target. StartCalculation
                // replaces it before either search runs.
                IsSatisfiedCondition = (average) =>
                {
                    if (average >= Config.AdjustTargetValue)
                    {
                        return false;
                    }

                    return true;
                };

                ModifyDAValueLarge = (daValue) => daValue + Config.ContamiLargeAdjustValue; //大きい方向に100変更

                ModifyDAValueSmall = (daValue) => daValue + Config.ContamiSmallAdjustValue; //大きい方向に10変更
            }

            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// コンタミ値から、最終調整後のDA値、微調整判定に使用したDA値を算出し、
        /// 最終調整後のDA値を設定する
        /// </summary>
        public override void StartCalculation()
        {
            // The predicate depends on the search. The older search stops when the average falls
            // below AdjustTargetValue, and the newer one stops when the average rises above it.
            // Example with target 470: an average of 465 satisfies the first and fails the second.
            if (Config.SelectedConfig == SelectConfig.no1Config)
            {
                IsSatisfiedCondition = (average) =>
                {
                    if (average >= Config.AdjustTargetValue)
                    {
                        return false;
                    }

                    return true;
                };

                OldStartCalculation();
            }

            else
            {
                IsSatisfiedCondition = (average) =>
                    {
                    if (average <= Config.AdjustTargetValue)
                        {
                            return false;
                        }

                        return true;
                    };
            
                NewStartCalculation();
            }
        }

        /// <summary>
        /// Expects currentStep to be LargeStep, as the constructor sets it. Once it switches to
        /// SmallStep it never switches back, so a second call on the same instance starts in fine
        /// steps.
        /// </summary>
        public void OldStartCalculation()
        {
            // 微調整値と調整後のコンタミ値を抽出するまで微調整コマンドを送信し続ける
            int minAverage = Config.IllegalValue;

            //開始直後のDA値を設定する
            int daValue = InitializeDAValue();
            // Holds the DA value before the most recent step. When a coarse step overshoots, fine
            // stepping restarts from the last value that failed the condition, not from the
            // overshoot.
            int preAdjustDaValue = daValue;

            bool processComplete = false;

            //センサに初期設定を行う
            if (InitializeSensorSetting(daValue) == false)
            {
                // 抽出中にコマンドエラーが発生して中止したので、結果を格納しない
                IsErrorOccured = true;
                // A failed initial setup ends the run before any measurement is taken.
                return;
            }

            // 調整完了判定
            do
            {
                // 各調整時のセンサ設定値(DA値)でのコンタミ測定データ受信および数値抽出
                AverageValue ans = CalculateContamiAverage(daValue, Config.ContamiDecisionAverageCount);

                // Termination returns without setting IsErrorOccured or a result.
                if (IsTerminated)
                {
                    return;
                }
                // IllegalValue (int.MaxValue) marks an average that could not be obtained.
                if (ans.Average == Config.IllegalValue)
                {
                    IsErrorOccured = true;
                    return;
                }
                // 終了条件を満たしているかを確認する
                else if (IsSatisfiedCondition(ans.Average))
                {
                    // A first success only ends coarse stepping. The DA value goes back to the
                    // value before the last coarse step plus the fine step, and it is measured
                    // again.
                    if (currentStep == ContamiValueAdjustStep.LargeStep)
                    {
                        //微調整に切り替える
                        currentStep = ContamiValueAdjustStep.SmallStep;

                        //DA値調整前の値から微調整する
                        daValue = ModifyDAValueSmall(preAdjustDaValue);

                        //DA値を変更
                        SharpCW result = SharpCW.Send(SharpCWParams.DAValueSet, daValue);
                        if (result == null || result.CommunicationStatus != CommunicationStatus.OK)
                        {
                            IsErrorOccured = true;
                            ErrorDetailMessage = new ShowMessages("Failed to change sensor parameter.", "#CWコマンドエラー：コンタミDA値の設定に失敗しました");
                            return;
                        }

                        //上に回して微調整を行う
                        continue;
                    }
                    else
                    {
                        // 微調整でも条件を満たしたので、抽出終了
                        minAverage = ans.Average;
                        // Only a success during fine stepping ends the search. minAverage keeps
                        // that decision average for the result.
                        processComplete = true;
                    }

                    break;
                }
                else
                {
                    preAdjustDaValue = daValue;

                    // Each failed measurement moves on from the current value: by
                    // ContamiLargeAdjustValue in coarse mode, or by ContamiSmallAdjustValue in
                    // fine mode.
                    daValue = currentStep == ContamiValueAdjustStep.LargeStep
                         ? ModifyDAValueLarge(daValue)
                         : ModifyDAValueSmall(daValue);

                    SharpCW result = SharpCW.Send(SharpCWParams.DAValueSet, daValue);
                    if (result == null || result.CommunicationStatus != CommunicationStatus.OK)
                    {
                        IsErrorOccured = true;
                        ErrorDetailMessage = new ShowMessages("Failed to change sensor parameter.", "#CWコマンドエラー：コンタミDA値の設定に失敗しました");
                        return;
                    }
                    
                    // 条件を満たすまで繰り返す
                    continue;
                }
            } while (daValue > Config.MinContamiDAValue && daValue < Config.MaxContamiDAValue && processComplete == false);
            //DA値の範囲外ならエラーとして返す

            if (processComplete)
            {
                // The chosen DA value is measured again with ContamiCheckAverageCount samples.
                // CalcResult keeps the decision average together with this check's average,
                // maximum and minimum.
                AverageValue ans = CalculateContamiAverage(daValue, Config.ContamiCheckAverageCount);

                if (IsTerminated)
                {
                    return;
                }
                if (ans.Average == Config.IllegalValue)
                {
                    IsErrorOccured = true;
                    return;
                }

                CalcResult = new ContamiCalculatedValue()
                {
                    channel = MyChannel,
                    type = MyType,
                    daValue = daValue,
                    decisionAverage = minAverage,
                    checkAverage = ans.Average,
                    checkMax = ans.Max,
                    checkMin = ans.Min,
                };
            }
            else
            {
                //要求仕様の範囲内で設定値決定に失敗した
                IsErrorOccured = true;
                // Reached when the DA value left the open range (MinContamiDAValue,
                // MaxContamiDAValue) before a fine-step success. The message includes the last DA
                // value tried.
                ErrorDetailMessage = new ShowMessages("Failed to calculate the value.",
                    "規定の範囲内でのDA値決定に失敗しました（DA値=" + daValue + "）");
            }

        }

        /// <summary>
        /// Moves one DA value, shared by all channels, from LowStartValue toward AdjustTargetValue.
        /// Each channel is recorded at the first value where it meets the predicate. The direction
        /// comes from comparing the two numbers. Example: with start 700 and target 470 the step is
        /// -1 and the loop continues while daValue &gt;= 470, so at pitch 10 it tries 700, 690,
        /// down to 470, then stops at 460. The loop ends early once every channel has a result.
        /// </summary>
        public void NewStartCalculation()
        {
            int daStep = 1;
            int daValue = Config.LowStartValue;
            // This starting predicate is replaced below whenever MyType is Low, which is the only
            // type the constructor accepts.
            Func<bool> continuation = () => daValue >= Config.AdjustTargetValue;
            int targetValue = Config.AdjustTargetValue;
            string progressDot = string.Empty;


            //コンタミ設定値を高い or 低い どちらの単調増加か調べる
            if (MyType == DASelectType.Low)
            {
                daValue = Config.LowStartValue;
                targetValue = Config.AdjustTargetValue;

                // 開始時の設定値とターゲットコンタミ設定値比較
                if (daValue > targetValue)
                {
                    daStep = -1;
                    //チェック用設定値とターゲットを比較するための事前比較
                    continuation = () => daValue >= Config.AdjustTargetValue;
                }
                else
                {
                    daStep = 1;
                    //チェック用設定値とターゲットを比較するための事前比較
                    continuation = () => daValue <= Config.AdjustTargetValue;
                }
            }

            // Holds the previous step's averages by channel index. It is updated only when
            // stepping upward, so it stays empty when stepping down.
            Dictionary<int,AverageValue> preAVG = new Dictionary<int,AverageValue>();
            // Called once with ContamiCheckParamsResetValue, before the first DA value is written.
            ChangeContamiChannel(Config.ContamiCheckParamsResetValue);
            do
            {
                //センサ設定値変更
                if (ChangeDAValue(daValue) == false)
                {
                    IsErrorOccured = true;
                    return;
                }
                if (IsTerminated)
                {
                    return;
                }

                // The progress text gains one dot per step and resets to empty after reaching
                // eleven dots.
                if (progressDot.Length > 10) progressDot = string.Empty;
                else progressDot += ".";
                OutputLogCallback(NoticeLevel.CommandLog, new ShowMessages("Adjusting" + progressDot, "Check DA : " + daValue));


                // Keys are channel indexes 0 to MaxContamiChannel-1; NewCalcResult stores channel
                // numbers as these indexes plus one.
                Dictionary<int, AverageValue> values = CalculateALLCHContamiAverage(daValue, Config.ContamiCheckAverageCount);
                // 平均値が取得できなかった場合は、他の中断時と同様に何もせず返す
                if (IsTerminated || values == null || values[0].Average == Config.IllegalValue)
                {
                    return;
                }

                //各チャンネルに対する終了条件を確認してNewCalcResultに入れていく
                for(int i = 0; i < Config.MaxContamiChannel; i++)
                {
                    Dictionary<int, AverageValue> selectValues = new Dictionary<int, AverageValue>();

                    // Each channel is recorded only once. Channels already in NewCalcResult are
                    // skipped even if they later fail the predicate.
                    if ((NewCalcResult.FindIndex(x => x.channel == i+1) < 0)
                         && MyType == DASelectType.Low
                          && IsSatisfiedCondition(values[i].Average))
                    {
                        selectValues = values;
                        if (daStep == 1 && preAVG.ContainsKey(i))
                        {
                            // When stepping upward, the reading from the previous DA value is
                            // recorded, the last one before the crossing. A channel that meets
                            // the condition at the start value has no previous reading and keeps
                            // the current one.
                            selectValues = preAVG;
                        }

                        // The recorded DA value comes from the AverageValue itself, so with upward
                        // stepping it is the previous DA value rather than the one just written.
                        // decisionAverage and checkAverage hold the same average.
                        NewCalcResult.Add(new ContamiCalculatedValue()
                        {
                            channel = i + 1,
                            type = MyType,
                            daValue = selectValues[i].DaValue,
                            decisionAverage = selectValues[i].Average,
                            checkAverage = selectValues[i].Average,
                            checkMax = selectValues[i].Max,
                            checkMin = selectValues[i].Min,
                        });
                    }
                }

                //全チャンネル完了したらループを抜ける
                if (NewCalcResult.Count == Config.MaxContamiChannel)
                {
                    break;
                }

                //平均値を抽出、保持する
                if (daStep == 1)
                {
                    preAVG = values;
                }

                // Moves by PitchDaValue in the chosen direction. continuation() then tests the new
                // value before it is written to the sensor.
                daValue = daValue + (daStep * Config.PitchDaValue);

                //条件が変わるまで進める
            } while (continuation());

            #region 例外条件
            // 仕様範囲内にDA値を決定できなかった場合
            if (NewCalcResult.Count < Config.MaxContamiChannel)
            {
                // Channels not found inside the range leave NewCalcResult partly filled, and the
                // entries found so far are kept.
                IsErrorOccured = true;
                ErrorDetailMessage = new ShowMessages("Failed to calculate the value.", "#CWコマンドエラー：コンタミDA値の設定に失敗しました");
                return;
            }
            #endregion
        }
    }

    
}
