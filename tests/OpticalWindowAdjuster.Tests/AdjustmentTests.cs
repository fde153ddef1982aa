using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BRIVETEC;
using BRIVETEC.Command;
using BRIVETEC.Files;
using Xunit;

namespace OpticalWindowAdjuster.Tests
{
    /// <summary>Whole runs of "Start Adjustment" against the stand-in; each takes the Config's fixed waits.</summary>
    public sealed class AdjustmentTests
    {
        private static FormDouble Connected(SensorStandIn sensor)
        {
            var form = new FormDouble();
            // The adjuster is not kept; the test reaches it only through callbacks on the form.
            new BRIVETEC.OpticalWindowAdjuster(form);
            Assert.True(form.ConnectCallback(sensor.Port));
            return form;
        }

        private static string ResultFile(FormDouble form, string pattern)
        {
            // Single requires exactly one matching file in the output folder.
            string path = Directory.GetFiles(form.FileOutputFolder, pattern).Single();
            // The name is the serial number, then an 8-digit and a 6-digit group, then .csv or
            // _detail.log.
            Assert.Matches(@"^1234567_\d{8}_\d{6}(\.csv|_detail\.log)$", Path.GetFileName(path));
            // The files are stored encrypted, so they are read through Decrypt.
            return NordeniaEncryption.Decrypt(File.ReadAllBytes(path));
        }

        private static int[] Row(string csv, string label)
        {
            string line = csv.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Single(l => l.StartsWith(label + ","));
            // Skip(1) drops the label; the row's first field must match label exactly.
            return line.Split(',').Skip(1).Select(int.Parse).ToArray();
        }

        [Fact]
        public void CompletedRunWritesTheResultFilesAndTheSensorHoldsTheWrittenTable()
        {
            // Each test uses its own port name.
            using (var sensor = new SensorStandIn("/dev/ttyACM91"))
            {
                FormDouble form = Connected(sensor);
                form.Passwords.Enqueue("PASSWORD");

                form.RunAdjustment();

                Assert.True(form.Logged(NoticeLevel.DialogOK, "Adjustment completed."));
                Assert.True(form.IsConnectedState);
                Assert.Equal("1234567", form.SerialNumber);
                Assert.True(sensor.Received("000EFE01"));
                Assert.Contains("コンタミテーブル調整値をセンサに書き込みます", ResultFile(form, "*_detail.log"));
                // The row holds 16 values: Low for channels 0 to 7, then High at ch + 8.
                int[] finals = Row(ResultFile(form, "*.csv"), "FinalValue(Not Offset)");
                // Reads the table back from the sensor. Each field is 4 hex digits, with Low at ch
                // * 4 and High at (ch + 8) * 4, and must equal the final value plus that channel's
                // offset.
                string table = SafetyCR.Send(SafetyCRParams.ContamiDATable).ReceivedValue;
                for (int ch = 0; ch < Config.MaxContamiChannel; ch++)
                {
                    Assert.Equal(finals[ch] + Config.LowDAValueOffset[ch], int.Parse(table.Substring(ch * 4, 4), NumberStyles.HexNumber));
                    Assert.Equal(finals[ch + 8] + Config.HighDAValueOffset[ch], int.Parse(table.Substring((ch + 8) * 4, 4), NumberStyles.HexNumber));
                }
            }
        }

        [Fact]
        public void RefusedPasswordsAskAgainWithTheirReasonAndCancelEndsTheRun()
        {
            using (var sensor = new SensorStandIn("/dev/ttyACM92"))
            {
                FormDouble form = Connected(sensor);
                // Four refused answers, matched in order by the reasons checked below, then null,
                // which ends the prompting without a fifth reason.
                foreach (string password in new[] { "", "abc", "PASSWORD1", "PASSWORX", null })
                {
                    form.Passwords.Enqueue(password);
                }

                form.RunAdjustment();

                Assert.Equal(new[] { PasswordAuthResult.None, PasswordAuthResult.Short, PasswordAuthResult.Long, PasswordAuthResult.Wrong }, form.RefusalReasons.ToArray());
                Assert.True(form.Logged(NoticeLevel.DialogNG, "Adjustment is not started due to password authentication failure."));
                Assert.True(form.IsConnectedState);
                Assert.False(sensor.Received("000EFE01"));
            }
        }

        [Fact]
        public void MasterSlaveOnEndsTheRunWithItsDialog()
        {
            using (var sensor = new SensorStandIn("/dev/ttyACM93", "--master-slave"))
            {
                FormDouble form = Connected(sensor);

                form.RunAdjustment();

                Assert.True(form.Logged(NoticeLevel.DialogNG, "Disable the master-slave function before the adjustment by this application."));
                Assert.True(form.IsConnectedState);
                Assert.False(sensor.Received("#PDFFFF"));
            }
        }

        [Fact]
        public void ClosingWhileAdjustingCancelsTheRunAndSavesTheResultFiles()
        {
            using (var sensor = new SensorStandIn("/dev/ttyACM94"))
            {
                FormDouble form = Connected(sensor);
                form.Passwords.Enqueue("PASSWORD");
                // Started asynchronously so the test can act mid-run, once the Contami step is
                // logged within three minutes.
                form.AsyncStartAdjustCallback();
                Wait.Until(() => form.Logged(NoticeLevel.Info, "Starting the Contami."), TimeSpan.FromMinutes(3));

                // What the main window does when the operator closes it and answers "Yes".
                form.ExecutionCancelCallback();
                form.ExitApplicationCallback();

                form.WaitForEndOfRun();
                // The termination log may come shortly after the run ends, so the test waits up to
                // 5 s for it.
                Assert.True(Wait.Until(() => form.Logged(NoticeLevel.Error, "Adjustment terminated."), TimeSpan.FromSeconds(5), false));
                Assert.False(sensor.Received("000EFS00"));
                // Values measured before the stop are still saved: 100 for each Low channel and
                // 1500 for each High channel.
                Assert.Equal(new[] { 100, 100, 100, 100, 100, 100, 100, 100, 1500, 1500, 1500, 1500, 1500, 1500, 1500, 1500 },
                             Row(ResultFile(form, "*.csv"), "PreAdjustValue"));
                Assert.Contains("コンタミ受光素子の判定を開始します", ResultFile(form, "*_detail.log"));
            }
        }
    }
}
