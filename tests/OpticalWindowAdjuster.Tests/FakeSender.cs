/*
 * Answers the command classes instead of a serial link. Each Transmit records the request in Sent
 * and returns Reply's answer, which is Sensor's by default. Sensor keeps the DA value from
 * reserved_5 writes for later #GT readings, and builds answers with the same Text and Frame
 * helpers the tests use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BRIVETEC;
using BRIVETEC.Command;
using BRIVETEC.Command.CRC_Calculator;

namespace OpticalWindowAdjuster.Tests
{
    /// <summary>
    /// A sender the test controls, put in place of the serial port for every command class. By
    /// default it answers like a sensor: text commands OK, safety frames OK (CW echoes its data),
    /// #GT from Readings(DA value last written to reserved_5), CR 10 with Table.
    /// </summary>
    internal sealed class FakeSender : ICommandSender
    {
        private static readonly CRC Crc = new CRC();

        public bool IsConnected { get; set; } = true;
        public List<string> Sent { get; } = new List<string>();
        public Func<string, string> Reply { get; set; }
        public Func<int, int[]> Readings { get; set; } = da => new int[Config.MaxContamiChannel];
        public string Table { get; set; } = TableOf(Enumerable.Repeat(100, 8).ToArray(), Enumerable.Repeat(1500, 8).ToArray());
        public int DAValue { get; private set; }

        /// <summary>
        /// These are static fields, so the most recently created FakeSender serves every command,
        /// with the same CRC instance Frame uses.
        /// </summary>
        public FakeSender()
        {
            Reply = Sensor;
            BaseSharp.CurrentConnection = this;
            BaseSafety.CurrentConnection = this;
            BaseSharp.MyCRC = Crc;
            BaseSafety.MyCRC = Crc;
        }

        public string Transmit(string Cmd)
        {
            Sent.Add(Cmd);
            return Reply(Cmd);
        }

        public string Transmit(byte[] Cmd)
        {
            return Transmit(Encoding.ASCII.GetString(Cmd));
        }

        private string Sensor(string request)
        {
            if (request.StartsWith("#CWreserved_5="))
            {
                // "#CWreserved_5=" is 14 characters, so the next five are the hex DA value; 002BC
                // sets 700.
                DAValue = Convert.ToInt32(request.Substring(14, 5), 16);
            }
            if (request.StartsWith("#GT"))
            {
                // Each reading becomes four hex digits followed by 0100, so 474 gives 01DA0100.
                return Text("#GT", "000000000000 010000 " + string.Concat(Readings(DAValue).Select(v => v.ToString("X4") + "0100")));
            }
            if (request.StartsWith("#"))
            {
                return Text(request.Substring(0, 3));
            }
            // Characters 5 to 8 follow STX and the four length digits, and give the command with
            // its argument, such as CW10.
            string command = request.Substring(5, 4);
            if (command == "CW10")
            {
                // The 4096 characters after the command are echoed before the status.
                return Frame(command, "", echo: request.Substring(9, 4096));
            }
            return Frame(command, command == "CR10" ? Table : "");
        }

        public static string Text(string command, string data = null, string status = "00")
        {
            // Text("#PD", status: "01") gives "#PD01FFFF\n". Data, when present, follows a space.
            return command + status + (data == null ? "" : " " + data) + "FFFF\n";
        }

        /// <summary>STX, length, command and argument, status, data, CRC over length..data, ETX.</summary>
        public static string Frame(string commandAndArgument, string data, string status = "00", string echo = "")
        {
            string body = commandAndArgument + echo + status + data;
            // The 10 counts STX, the four length digits, the four CRC digits and ETX, so the field
            // holds the length of the whole frame.
            string text = (body.Length + 10).ToString("X4") + body;
            return "\x02" + text + Crc.CalculateCRC(text) + "\x03";
        }

        public static string TableOf(int[] low, int[] high)
        {
            // Sixteen values of four hex digits take 64 characters, and '0' fills the rest up to
            // 4096.
            return (string.Concat(low.Select(v => v.ToString("X4"))) + string.Concat(high.Select(v => v.ToString("X4")))).PadRight(4096, '0');
        }
    }
}
