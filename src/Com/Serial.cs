/*
 * Talks to the sensor over one serial port. OpenPort and ClosePort manage a single SerialPort
 * object, and both Transmit overloads go through Exchange, which clears old input, writes the
 * command and reads up to the reply's terminator. Text commands end at a newline, byte commands at
 * ETX. Errors never leave the class: a failed open leaves the port closed, and a failed exchange
 * returns an empty string.
 */
using System;
using System.IO.Ports;

namespace BRIVETEC.Com
{
    /// <summary>
    /// センサのUSB Virtual Serial Portと送受信を行うクラス
    /// </summary>
    internal class Serial : ICommandSender
    {
        private readonly SerialPort port = new SerialPort();

        // 応答待ちの最大時間(ms)
        private readonly int ReadTimeout = 1000;

        // 通常コマンド(#)の応答の終端
        private readonly string SharpMessageEnd = "\n";
        // 安全コマンドの応答の終端(ETX)
        private readonly string SafetyMessageEnd = "\x03";

        /// <summary>
        /// ポートを開いている間だけ接続中とする
        /// </summary>
        public bool IsConnected
        {
            get { return port.IsOpen; }
        }

        /// <summary>
        /// 接続可能なシリアルポートを検索する
        /// </summary>
        /// <returns>ポート名の一覧（見つからない場合は空の配列）</returns>
        public string[] SearchUsbPortWithURG()
        {
            return SerialPort.GetPortNames() ?? new string[0];
        }

        /// <summary>
        /// 指定ポートを開く。開けない場合は閉じたままにする（接続確認は呼び出し側の#INで行う）
        /// </summary>
        public void OpenPort(string portName)
        {
            try
            {
                port.PortName = portName;
                port.ReadTimeout = ReadTimeout;
                port.WriteTimeout = ReadTimeout;
                // Any failure is swallowed, so IsConnected stays false and the caller learns of
                // the failure from that.
                port.Open();
            }
            catch (Exception)
            {
                // 空のポート名、存在しないデバイスなど
            }
        }

        /// <summary>
        /// ポートを閉じる
        /// </summary>
        public void ClosePort()
        {
            if (port.IsOpen)
            {
                port.Close();
            }
        }

        /// <summary>
        /// 通常コマンドを送信し、改行までの応答を返す
        /// </summary>
        public string Transmit(string Cmd)
        {
            return Exchange(() => port.Write(Cmd), SharpMessageEnd);
        }

        /// <summary>
        /// 安全コマンドを送信し、ETXまでの応答を返す
        /// </summary>
        public string Transmit(byte[] Cmd)
        {
            return Exchange(() => port.Write(Cmd, 0, Cmd.Length), SafetyMessageEnd);
        }

        /// <summary>
        /// 送信して終端文字までを受信する。未接続・応答なし・通信エラーでは空文字を返す
        /// </summary>
        private string Exchange(Action write, string messageEnd)
        {
            if (!port.IsOpen)
            {
                return string.Empty;
            }
            try
            {
                // Dropping unread bytes first keeps a late reply to an earlier command from being
                // taken as the reply to this one.
                port.DiscardInBuffer();
                write();
                // ReadTo strips the terminator, so it is added back. No terminator within the 1000
                // ms timeout throws, which yields an empty string.
                return port.ReadTo(messageEnd) + messageEnd;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
