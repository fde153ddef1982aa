/*
 * Tests private rules of the adjuster directly through reflection: reading and writing the
 * contamination table, the High proportion, parameter verification and the range checks. Each test
 * gets a fresh FormDouble, adjuster and FakeSender. Low and High hold a distinct value per
 * channel, so a field read from the wrong place shows up. Results are checked in the form's log
 * and in the strings collected in sender.Sent.
 */
using System.Linq;
using System.Reflection;
using BRIVETEC;
using Xunit;

namespace OpticalWindowAdjuster.Tests
{
    /// <summary>OpticalWindowAdjuster's own rules, called as its states call them.</summary>
    public sealed class AdjusterRuleTests
    {
        private static readonly int[] Low = { 630, 640, 650, 660, 670, 680, 690, 700 };
        private static readonly int[] High = { 1575, 1600, 1625, 1650, 1675, 1700, 1725, 1750 };

        private readonly FormDouble form = new FormDouble();
        private readonly BRIVETEC.OpticalWindowAdjuster adjuster;
        private readonly FakeSender sender;

        public AdjusterRuleTests()
        {
            adjuster = new BRIVETEC.OpticalWindowAdjuster(form);
            sender = new FakeSender();
        }

        /// <summary>
        /// Finds a non-public instance method by name. An unknown name makes GetMethod return null,
        /// and exceptions from the method arrive wrapped in TargetInvocationException.
        /// </summary>
        private object Call(string method, params object[] args)
        {
            return typeof(BRIVETEC.OpticalWindowAdjuster).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(adjuster, args);
        }

        private void SetField(string field, object value)
        {
            typeof(BRIVETEC.OpticalWindowAdjuster).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(adjuster, value);
        }

        private void SetFinalValues(int[] low, int[] high)
        {
            var values = new ContamiValues(Config.MaxContamiChannel);
            low.CopyTo(values.Low.final, 0);
            high.CopyTo(values.High.final, 0);
            SetField("resultValue", values);
        }

        private static int[] With(int[] values, int index, int value)
        {
            // Copies first so the shared static arrays stay unchanged for the other tests.
            int[] copy = (int[])values.Clone();
            copy[index] = value;
            return copy;
        }

        [Fact]
        public void TableExtractionReadsAllLowFieldsThenAllHighFieldsAndRejectsANonHexField()
        {
            // The two nulls are out slots; Invoke writes the extracted Low and High arrays back
            // into args[1] and args[2].
            var args = new object[] { FakeSender.TableOf(Low, High), null, null };
            Assert.True((bool)Call("ExtractContamiValue", args));
            Assert.Equal(Low, (int[])args[1]);
            Assert.Equal(High, (int[])args[2]);

            // Replaces the first field with 0G00, whose G is not a hex digit, so extraction must
            // fail.
            args = new object[] { "0G00" + FakeSender.TableOf(Low, High).Substring(4), null, null };
            Assert.False((bool)Call("ExtractContamiValue", args));
        }

        [Fact]
        public void HighValueKeepsThePreAdjustmentProportionTruncated()
        {
            // The expected numbers fit the first argument times the third over the second: 120 ×
            // 200 / 100 = 240, and 121 × 205 / 100 = 248.05, truncated to 248.
            Assert.Equal(240, Call("CalcHighNewValue", 120, 100, 200));
            Assert.Equal(248, Call("CalcHighNewValue", 121, 100, 205));
        }

        [Fact]
        public void WrittenTableHoldsLowWithItsOffsetThenHighThenZeros()
        {
            SetFinalValues(Low, High);

            Assert.True((bool)Call("WriteContamiTable"));

            // Characters 5 to 8 of each sent string hold the command code; the table write is the
            // second of the four.
            Assert.Equal(new[] { "FS00", "CW10", "CC00", "FE03" }, sender.Sent.Select(s => s.Substring(5, 4)));
            // The 4096-character payload after the code must be Low plus each channel's
            // LowDAValueOffset, followed by High unchanged.
            Assert.Equal(FakeSender.TableOf(Low.Select((v, ch) => v + Config.LowDAValueOffset[ch]).ToArray(), High), sender.Sent[1].Substring(9, 4096));
        }

        [Fact]
        public void No1AdjustmentWritesHighInTheProportionOfTheTableAsRead()
        {
            // Config is static and shared, so its old values are saved here and restored in
            // finally even when an assertion fails.
            SelectConfig config = Config.SelectedConfig;
            int[] highOffset = Config.HighDAValueOffset;
            Config.SelectedConfig = SelectConfig.no1Config;
            Config.HighDAValueOffset = Enumerable.Repeat(240, Config.MaxContamiChannel).ToArray();
            try
            {
                var values = new ContamiValues(Config.MaxContamiChannel);
                values.Low.preAdjust = Enumerable.Repeat(105, Config.MaxContamiChannel).ToArray();
                // With Low pre-adjust 105 and High 1500, the proportion gives High 1500 × 210 /
                // 105 = 3000, the value expected below.
                values.High.preAdjust = Enumerable.Repeat(1500, Config.MaxContamiChannel).ToArray();
                SetField("resultValue", values);
                SetField("lowAdjust", Enumerable.Range(1, Config.MaxContamiChannel).Select(ch => new ContamiAdjust(DASelectType.Low, ch)).ToArray());

                Assert.True((bool)Call("AdjustMain"));
                Assert.True((bool)Call("WriteContamiTable"));

                // Every channel reads below the target at once, so fine tuning ends at 710: Low 710 - 500 = 210, twice 105.
                Assert.Equal(FakeSender.TableOf(Enumerable.Repeat(210, 8).ToArray(), Enumerable.Repeat(3000, 8).ToArray()), sender.Sent.Last(s => s.Substring(5, 4) == "CW10").Substring(9, 4096));
            }
            finally
            {
                Config.SelectedConfig = config;
                Config.HighDAValueOffset = highOffset;
            }
        }

        [Fact]
        public void VerificationFailsOnAReserved3ValueThatWasNotReset()
        {
            // The reply echoes the parameter name, cutting three characters from the front and
            // five from the end of the request; only reserved_3 answers with a non-zero value.
            sender.Reply = request => FakeSender.Text("#CR", request.Substring(3, request.Length - 8) + "=" +
                (request.StartsWith("#CRreserved_3") ? "00001" : request.StartsWith("#CRdeveloper_mode") ? "000" : "00000"));

            Assert.False((bool)Call("VerifyParameters"));
            Assert.True(form.Logged(NoticeLevel.Error, "Failed to verify sensor parameter."));
        }

        [Fact]
        public void RangeChecksStopTheRunWithTheirMessages()
        {
            // Channel 3's Low is set to 400, and the write is refused before anything is sent.
            SetFinalValues(With(Low, 3, 400), High);
            Assert.False((bool)Call("WriteContamiTable"));
            Assert.Empty(sender.Sent);
            Assert.True(form.Logged(NoticeLevel.Error, "Failed to check adjusted parameters."));

            SetFinalValues(Low, High);
            // The read-back Low is final − 500, and High channel 7 is one over MaxContamiDAValue,
            // which must fail the range check.
            sender.Table = FakeSender.TableOf(Low.Select(v => v - 500).ToArray(), With(High, 7, Config.MaxContamiDAValue + 1));
            Assert.False((bool)Call("CheckContamiValue"));
            Assert.True(form.Logged(NoticeLevel.Error, "Adjust parameters are illegal."));

            // Now High channel 7 reads 1751 while 1750 was set, and the check must log a different
            // message.
            sender.Table = FakeSender.TableOf(Low.Select(v => v - 500).ToArray(), With(High, 7, 1751));
            Assert.False((bool)Call("CheckContamiValue"));
            Assert.True(form.Logged(NoticeLevel.Error, "Failed to verify parameters."));

            // An illegal Low value in channel 0 of the table must stop the preparation.
            sender.Table = FakeSender.TableOf(With(Low, 0, Config.IllegalContamiDAValue), High);
            Assert.False((bool)Call("PrepareAdjust"));
            Assert.True(form.Logged(NoticeLevel.Error, "Illegal parameters detected."));
        }
    }
}
