/*
 * Drives ContamiCheck, ContamiAdjust and CircuitBoardCheck through a FakeSender. Its Readings
 * function maps the last DA value written to one reading per channel. Each case varies a single
 * channel around a threshold or target and checks pass or fail, the recorded DA values and the
 * last DA value sent.
 */
using System.Linq;
using BRIVETEC;
using Xunit;

namespace OpticalWindowAdjuster.Tests
{
    /// <summary>The measurement rules of ContamiCheck, ContamiAdjust and CircuitBoardCheck on readings the test sets.</summary>
    public sealed class ContamiDataTests
    {
        private readonly FakeSender sender = new FakeSender();

        public ContamiDataTests()
        {
            // The logging hook is static, so it is silenced before any calculation logs.
            BaseContamiData.OutputLogCallback = (level, messages) => { };
        }

        /// <summary>
        /// channel is a 0-based array index. The default of -1 matches no index, so every entry is
        /// value.
        /// </summary>
        private static int[] Readings(int value, int channel = -1, int channelValue = 0)
        {
            return Enumerable.Range(0, Config.MaxContamiChannel).Select(ch => ch == channel ? channelValue : value).ToArray();
        }

        private static ContamiCheckResult Check(DASelectType type, int channel)
        {
            // 130 is the DA value the check writes before it reads.
            var check = new ContamiCheck(type, channel, 130);
            check.StartCalculation();
            Assert.False(check.IsErrorOccured);
            return check.CheckResult;
        }

        [Fact]
        public void LowPassesAtOrAboveItsThresholdAndHighAtOrBelowItsThreshold()
        {
            // Index 2 sits one below the Low threshold. Check numbers channels from 1, so channel
            // 1 reads index 0 and passes, while channel 3 reads index 2 and fails.
            sender.Readings = da => Readings(Config.LowCheckThreshold, 2, Config.LowCheckThreshold - 1);
            Assert.True(Check(DASelectType.Low, 1).IsValidValue);
            Assert.False(Check(DASelectType.Low, 3).IsValidValue);
            Assert.Equal(130, sender.DAValue);

            sender.Readings = da => Readings(Config.HighCheckThreshold, 2, Config.HighCheckThreshold + 1);
            Assert.True(Check(DASelectType.High, 1).IsValidValue);
            Assert.False(Check(DASelectType.High, 3).IsValidValue);
        }

        [Fact]
        public void AFailedReadingIsAnErrorAndNotAValue()
        {
            // Only #GT fails, with status 01. Every other text command gets an OK reply, so the
            // error comes from the reading alone.
            sender.Reply = request => request.StartsWith("#GT") ? FakeSender.Text("#GT", status: "01") : FakeSender.Text(request.Substring(0, 3));
            var check = new ContamiCheck(DASelectType.Low, 1, 130);

            check.StartCalculation();

            Assert.True(check.IsErrorOccured);

            var adjust = new ContamiAdjust(DASelectType.Low, 0);
            adjust.StartCalculation();
            Assert.Empty(adjust.NewCalcResult);
        }

        [Fact]
        public void SweepRecordsForEachChannelTheFirstDAValueWhoseReadingExceedsTheTarget()
        {
            // Channel ch reads above the target only while the DA value is at most 700 - 10 * ch.
            // So channel 0 records 700 and channel 7 records 630.
            sender.Readings = da => Enumerable.Range(0, 8).Select(ch => da <= 700 - 10 * ch ? Config.AdjustTargetValue + 1 : Config.AdjustTargetValue).ToArray();
            var adjust = new ContamiAdjust(DASelectType.Low, 0);

            adjust.StartCalculation();

            Assert.False(adjust.IsErrorOccured);
            Assert.Equal(new[] { 700, 690, 680, 670, 660, 650, 640, 630 }, adjust.NewCalcResult.OrderBy(r => r.channel).Select(r => r.daValue));
        }

        [Fact]
        public void UpwardSweepRecordsThePreviousReadingOrTheStartReadingWhenThereIsNone()
        {
            int start = Config.LowStartValue;
            // LowStartValue is static, so the finally restores it for later tests.
            Config.LowStartValue = Config.AdjustTargetValue - 20;
            try
            {
                // Every channel but index 3 is above the target at the start, so each keeps the
                // start value, the target minus 20 (450 here). Index 3 first exceeds once the DA
                // value reaches the target, so the step before it, 460, is recorded.
                sender.Readings = da => Readings(Config.AdjustTargetValue + 1, 3, da >= Config.AdjustTargetValue ? Config.AdjustTargetValue + 1 : 0);
                var adjust = new ContamiAdjust(DASelectType.Low, 0);

                adjust.StartCalculation();

                Assert.False(adjust.IsErrorOccured);
                Assert.Equal(new[] { 450, 450, 450, 460, 450, 450, 450, 450 }, adjust.NewCalcResult.OrderBy(r => r.channel).Select(r => r.daValue));
            }
            finally
            {
                Config.LowStartValue = start;
            }
        }

        [Fact]
        public void SweepFailsAtTheTargetWhenAChannelNeverExceedsIt()
        {
            // Index 7 never rises above 0, so the sweep ends in an error, and the last DA value
            // written equals the target value.
            sender.Readings = da => Readings(Config.MaxContamiValue, 7, 0);
            var adjust = new ContamiAdjust(DASelectType.Low, 0);

            adjust.StartCalculation();

            Assert.True(adjust.IsErrorOccured);
            Assert.Equal("Failed to calculate the value.", adjust.ErrorDetailMessage.Simple);
            Assert.Equal(Config.AdjustTargetValue, sender.DAValue);
        }

        [Fact]
        public void CircuitBoardCheckFailsOnAChannelBelowItsThreshold()
        {
            // Readings exactly at the default threshold pass, and the check writes LowStartValue
            // as its DA value.
            sender.Readings = da => Readings(Config.ContamiDefaultCheckThreshold);
            var good = new CircuitBoardCheck();
            good.StartCalculation();
            Assert.False(good.IsErrorOccured);
            Assert.Equal(Config.LowStartValue, sender.DAValue);

            // Index 5 is one below the threshold. The message numbers channels from 1, so it names
            // channel 6.
            sender.Readings = da => Readings(Config.ContamiDefaultCheckThreshold, 5, Config.ContamiDefaultCheckThreshold - 1);
            var bad = new CircuitBoardCheck();
            bad.StartCalculation();
            Assert.True(bad.IsErrorOccured);
            Assert.Contains("channel 6", bad.ErrorDetailMessage.Simple);
        }
    }
}
