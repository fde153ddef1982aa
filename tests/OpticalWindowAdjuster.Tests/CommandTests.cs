/*
 * Checks the request text and reply parsing of the command classes. Each test's FakeSender becomes
 * the current connection, and Reply is swapped for one good or malformed answer built with Text or
 * Frame. The test then checks the resulting CommunicationStatus, the parsed fields and the last
 * request in Sent.
 */
using System.Linq;
using BRIVETEC.Command;
using Xunit;

namespace OpticalWindowAdjuster.Tests
{
    public sealed class CommandTests
    {
        private readonly FakeSender sender = new FakeSender();

        [Fact]
        public void InReplyIsSplitIntoNamedParametersAndABadEntryFailsTheWholeReply()
        {
            // The reply data holds entries separated by ':'. Each entry is a name, a comma with a
            // type code, then '=' and the value, and type code 1 gives a Decimal parameter.
            sender.Reply = _ => FakeSender.Text("#IN", "fpga_version,0=211A:baud,1=115200:");
            SharpIN reply = SharpIN.Send();

            Assert.Equal(CommunicationStatus.OK, reply.CommunicationStatus);
            Assert.Equal("211A", reply.ReceivedParams["fpga_version"].Value);
            Assert.Equal(SharpParamType.Decimal, reply.ReceivedParams["baud"].Type);

            // An unknown type code, or none at all, fails the whole reply and not just that entry.
            sender.Reply = _ => FakeSender.Text("#IN", "fpga_version,9=211A");
            Assert.Equal(CommunicationStatus.DataReshapeError, SharpIN.Send().CommunicationStatus);
            sender.Reply = _ => FakeSender.Text("#IN", "fpga_version=211A");
            Assert.Equal(CommunicationStatus.DataReshapeError, SharpIN.Send().CommunicationStatus);
        }

        [Fact]
        public void CrReplyMustNameTheRequestedParameter()
        {
            // The reply names serial_number, so a request for UserPassword with the same reply
            // fails the name check.
            sender.Reply = _ => FakeSender.Text("#CR", "serial_number=1234567");

            SharpCR serial = SharpCR.Send(SharpCRParams.SerialNumber);
            Assert.Equal(CommunicationStatus.OK, serial.CommunicationStatus);
            Assert.Equal("1234567", serial.ParameterValue);
            Assert.Equal("#CRserial_numberFFFF\n", sender.Sent.Last());

            Assert.Equal(CommunicationStatus.DataReshapeError, SharpCR.Send(SharpCRParams.UserPassword).CommunicationStatus);
        }

        [Fact]
        public void TextCommandsWithoutDataSendTheirFormatAndGiveTheReplyStatus()
        {
            // DAValueSet writes reserved_5 as five hex digits, so 700, which is 0x2BC, is sent as
            // 002BC. developer_mode takes three digits, so 9 becomes 009.
            Assert.Equal(CommunicationStatus.OK, SharpCW.Send(SharpCWParams.DAValueSet, 700).CommunicationStatus);
            Assert.Equal("#CWreserved_5=002BCFFFF\n", sender.Sent.Last());
            SharpCW.Send(SharpCWParams.DeveloperModeSet, 9);
            Assert.Equal("#CWdeveloper_mode=009FFFF\n", sender.Sent.Last());

            sender.Reply = _ => FakeSender.Text("#PD", status: "01");
            Assert.Equal(CommunicationStatus.StatusError, SharpPD.Send().CommunicationStatus);

            sender.Reply = _ => "#PD";
            Assert.Equal(CommunicationStatus.LengthError, SharpPD.Send().CommunicationStatus);
            sender.Reply = _ => "";
            Assert.Equal(CommunicationStatus.NoReply, SharpPD.Send().CommunicationStatus);
            sender.IsConnected = false;
            Assert.Equal(CommunicationStatus.DisconnectError, SharpPE.Send().CommunicationStatus);
        }

        [Fact]
        public void SafetyFrameErrorsGiveTheirStatus()
        {
            // For SR07 with eight data characters the body "SR07" + "00" + data is 14 long, so the
            // length field is 0x0018, or 24. That is STX, four length digits, 14 body characters,
            // four CRC digits and ETX.
            string good = FakeSender.Frame("SR07", "00000000");

            // Substring(5) drops STX and the length digits, so only the length field changes, from
            // 0018 to 0019.
            sender.Reply = _ => "\x02" + "0019" + good.Substring(5);
            Assert.Equal(CommunicationStatus.LengthError, SafetySR07.Send().CommunicationStatus);

            sender.Reply = _ => FakeSender.Frame("SR07", "00000000", status: "05");
            Assert.Equal(CommunicationStatus.StatusError, SafetySR07.Send().CommunicationStatus);

            // The first 19 characters are STX, length and body. Only the four CRC digits after
            // them are changed.
            sender.Reply = _ => good.Substring(0, 19) + (good.Substring(19, 4) == "0000" ? "1111" : "0000") + "\x03";
            Assert.Equal(CommunicationStatus.CRCError, SafetySR07.Send().CommunicationStatus);

            // This frame's length field and CRC are consistent, yet SR07 still fails because it
            // gets six data characters instead of eight.
            sender.Reply = _ => FakeSender.Frame("SR07", "000000");
            Assert.Equal(CommunicationStatus.LengthError, SafetySR07.Send().CommunicationStatus);

            // 02 is not accepted as the leading field, while 01 in the next test means
            // master/slave is enabled.
            sender.Reply = _ => FakeSender.Frame("SR07", "02000000");
            Assert.Equal(CommunicationStatus.DataReshapeError, SafetySR07.Send().CommunicationStatus);
        }

        [Fact]
        public void GoodSafetyFramesGiveOkAndTheirParsedFields()
        {
            sender.Table = FakeSender.TableOf(new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, new[] { 9, 10, 11, 12, 13, 14, 15, 16 });
            SafetyCR table = SafetyCR.Send(SafetyCRParams.ContamiDATable);
            Assert.Equal(CommunicationStatus.OK, table.CommunicationStatus);
            Assert.Equal(sender.Table, table.ReceivedValue);

            sender.Reply = _ => FakeSender.Frame("SR07", "01000000");
            SafetySR07 masterSlave = SafetySR07.Send();
            Assert.Equal(CommunicationStatus.OK, masterSlave.CommunicationStatus);
            Assert.True(masterSlave.ReceivedMasterSlaveEnable);
            // The request has no data, so its length field is 0x000E, or 14. The CRC covers the
            // length digits and the command but not STX or ETX.
            Assert.Equal("\x02" + "000E" + "SR07" + new BRIVETEC.Command.CRC_Calculator.CRC().CalculateCRC("000ESR07") + "\x03", sender.Sent.Last());

            sender.Reply = _ => FakeSender.Frame("AR01", "0000001" + new string('0', 8680));
            SafetyAR01 status = SafetyAR01.Send();
            Assert.Equal(CommunicationStatus.OK, status.CommunicationStatus);
            Assert.Equal(CommandConfig.SafetyARLockoutValue, status.ReceivedLockoutStatus);
        }
    }
}
