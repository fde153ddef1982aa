/*
 * Writes result files through OutputFile into a fresh temporary folder, then decrypts them to
 * check the exact CSV text and the shape of the detail log. Both files are named
 * serial_yyyyMMdd_HHmmss from the serial number and output time, and the log adds _detail.
 */
using System;
using System.IO;
using BRIVETEC;
using BRIVETEC.Files;
using Xunit;

namespace OpticalWindowAdjuster.Tests
{
    public sealed class OutputFileTests
    {
        /// <summary>
        /// Only the folder is used; each test's new instance gets a new empty one.
        /// </summary>
        private readonly string folder = new FormDouble().FileOutputFolder;
        private readonly OutputFile output = new OutputFile(Config.MaxContamiChannel);

        [Fact]
        public void CsvHoldsTheHeadersAndOneRowPerValueKindAndTheLogOnlyItsLevels()
        {
            output.SetOutputInfo(folder, "1234567", new DateTime(2026, 12, 14, 1, 2, 3));
            // Low channel 0 fills the L0 column and High channel 7 fills H7, the last one. A row
            // holds only the values added for its kind.
            output.AddCSVData(ParameterType.PreAdjustValue, DASelectType.Low, 0, 100);
            output.AddCSVData(ParameterType.PreAdjustValue, DASelectType.High, 7, 1500);
            output.AddCSVData(ParameterType.FinalValue, DASelectType.Low, 1, 640);
            output.AddCSVData(ParameterType.CalcContamiValue, DASelectType.Low, 2, 474);
            output.AddCSVData(ParameterType.CheckContamiValue, DASelectType.High, 0, 0);
            foreach (NoticeLevel level in Enum.GetValues(typeof(NoticeLevel)))
            {
                output.AddDetailLog(level, new ShowMessages("", level.ToString()));
            }

            Assert.True(output.OutputAllFiles());

            string nl = Environment.NewLine;
            // The calculated row has just eight cells after its label, for the low channels, while
            // the others have sixteen.
            Assert.Equal(" SerialNumber : 1234567" + nl + nl +
                         ",L0,L1,L2,L3,L4,L5,L6,L7,H0,H1,H2,H3,H4,H5,H6,H7" + nl +
                         "PreAdjustValue,100,,,,,,,,,,,,,,,1500" + nl +
                         "FinalValue(Not Offset),,640,,,,,,,,,,,,,," + nl +
                         "CalculatedAdjustValue,,,474,,,,," + nl +
                         "CheckedAdjustValue,,,,,,,,,0,,,,,,," + nl,
                         NordeniaEncryption.Decrypt(File.ReadAllBytes(Path.Combine(folder, "1234567_20261214_010203.csv"))));
            string log = NordeniaEncryption.Decrypt(File.ReadAllBytes(Path.Combine(folder, "1234567_20261214_010203_detail.log")));
            // The log is the serial line and a blank line, then exactly four lines. Each is a
            // bracketed time stamp with one of Info, Error, RemarkLog or Warning, so the other
            // levels leave no line.
            Assert.Matches(@"^SerialNumber : 1234567(\r?\n){2}(\[[0-9/ :.]+\] : (Info|Error|RemarkLog|Warning)\r?\n){4}$", log);
            Assert.True(output.IsFileOutputCompleted);
        }

        [Fact]
        public void OutputFolderCheckFailsForAFolderThatCannotHoldTheFiles()
        {
            output.SetOutputInfo(folder, "1234567", DateTime.Now);
            Assert.True(output.CheckCreationOutputFile());

            // A folder that does not exist fails the check, and OutputAllFiles then returns false
            // as well.
            output.SetOutputInfo(Path.Combine(folder, "missing"), "1234567", DateTime.Now);
            Assert.False(output.CheckCreationOutputFile());
            Assert.False(output.OutputAllFiles());
        }
    }
}
