/*
 * Sends one command frame over a shared connection and checks the reply step by step. SendCommand
 * builds the frame with the subclass's CreateMessage, sends it with CurrentConnection.Transmit,
 * and stores both the sent and the received text. It then checks the reply in order: the declared
 * length, then the status field, then the CRC. The first check that fails sets CommunicationStatus
 * and stops the rest. A reply that passes all three has its data field cut out into ReceivedValue
 * and, if asked, parsed by the subclass's ReshapeData. The static CurrentConnection and MyCRC are
 * shared by every command and must be set before any command is sent.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace BRIVETEC.Command
{
    internal abstract class BaseSafety
        : ICommand
    {
        /// <summary>
        /// Shared by every command instance; SendCommand calls Transmit and IsConnected on it, so a
        /// null value throws NullReferenceException.
        /// </summary>
        public static ICommandSender CurrentConnection { protected get; set; }
        /// <summary>
        /// Used both to build the outgoing frame in subclasses and to check incoming frames in
        /// IsCorrectCRC.
        /// </summary>
        public static CRC_Calculator.CRC MyCRC { protected get; set; }
        //以下内部処理用のindex
        protected readonly byte[] STX = new byte[] { 0x02 };
        protected readonly byte[] ETX = new byte[] { 0x03 };
        /// <summary>
        /// The length field starts right after the one-character STX, so it covers reply characters
        /// 1 to 4.
        /// </summary>
        protected readonly int LengthIndex = 1;
        /// <summary>
        /// Four hex characters are read as the total reply length, so a length field of "0017"
        /// means 23 characters.
        /// </summary>
        protected readonly int MessageLength = 4;
        protected readonly int CRCLength = 4;
        protected readonly int StatusLength = 2;

        public CommunicationStatus CommunicationStatus { get; protected set; }
        public string Status { get; protected set; }
        public string ReceivedValue { get; protected set; }
        public string RawReplyData { get; private set; }
        public string RawSendData { get; private set; }
        public abstract string Cmd { get; protected set; }


        protected abstract string CmdLength { get; set; }
        protected abstract int CRCIndex { get; set; }
        protected abstract int StatusIndex { get; set; }
        protected abstract bool HasDataField { get; set; }
        protected abstract int DataIndex { get; set; }
        protected abstract int DataLength { get; set; }
        protected abstract bool NeedToReshapeData { get; set; }
        protected abstract bool NeedToWaitInterval { get; set; }

        /// <summary>
        /// Subclass constructors call InitializeParams afterwards, so the abstract index properties
        /// are not yet set while this body runs.
        /// </summary>
        protected BaseSafety()
        {
            CommunicationStatus = CommunicationStatus.NoReply;
            Status = string.Empty;
            ReceivedValue = string.Empty;
        }

        protected abstract void InitializeParams();
        protected abstract byte[] CreateMessage();
        protected abstract bool ReshapeData(string receiveData);

        public void SendCommand()
        {
            string receiveData;

            // The raw frame is decoded as ASCII only for RawSendData; the byte array itself is
            // what gets transmitted.
            var msg = CreateMessage();
            this.RawSendData = Encoding.ASCII.GetString(msg);
            receiveData = CurrentConnection.Transmit(msg);
            this.RawReplyData = receiveData;

            //切断の失敗・エラー状態継続時は処理しない
            if (receiveData == string.Empty && !CurrentConnection.IsConnected)
            {
               // DisconnectError needs both an empty reply and a lost connection; an empty reply
               // while still connected goes on to IsCorrectLength, which reports NoReply.
               CommunicationStatus = CommunicationStatus.DisconnectError;
            }
            else if (IsCorrectLength(receiveData)
                && IsStatusOK(receiveData)
                && IsCorrectCRC(receiveData))
            {
                // This guards the Substring below; for example, SafetySR07 needs at least 11 + 8 =
                // 19 characters.
                if (receiveData.Length < DataIndex + DataLength)
                {
                    CommunicationStatus = CommunicationStatus.LengthError;
                }
                else
                {
                    // ReceivedValue keeps the raw data field even when ReshapeData later fails.
                    ReceivedValue = receiveData.Substring(DataIndex, DataLength);
                    if (NeedToReshapeData)
                    {
                        if (ReshapeData(ReceivedValue))
                        {
                            CommunicationStatus = CommunicationStatus.OK;
                        }
                        else
                        {
                            CommunicationStatus = CommunicationStatus.DataReshapeError;
                        }
                    }
                    else
                    {
                        CommunicationStatus = CommunicationStatus.OK;
                    }
                }
            }

            //コマンドごとに交信間隔を調整する
            if (NeedToWaitInterval)
            {
                // This blocks the calling thread for the configured interval after every send,
                // whatever the outcome.
                System.Threading.Thread.Sleep(Config.CommunicationInterval);
            }
        }

        /// <summary>
        /// A reply passes only when the hex length at characters 1 to 4 equals the full length of
        /// the reply string. A length field that is not hex counts as LengthError.
        /// </summary>
        private bool IsCorrectLength(string reply)
        {
            bool isCorrect = false;

            if (reply == string.Empty)
            {
                CommunicationStatus = CommunicationStatus.NoReply;
            }
            else if (reply.Length < LengthIndex + MessageLength)
            {
                CommunicationStatus = CommunicationStatus.LengthError;
            }
            else
            {
                int length = 0;
                // HexNumber accepts bare hex digits such as "00FF"; a "0x" prefix or any non-hex
                // character makes TryParse fail.
                if (int.TryParse(reply.Substring(LengthIndex, MessageLength), System.Globalization.NumberStyles.HexNumber, null, out length)
                    && reply.Length == length)
                {
                    isCorrect = true;
                }
                else
                {
                    CommunicationStatus = CommunicationStatus.LengthError;
                }
            }

            return isCorrect;
        }

        /// <summary>
        /// Status is stored even when it is not the OK code, so callers can read the device's
        /// status after a StatusError.
        /// </summary>
        private bool IsStatusOK(string reply)
        {
            bool isOK = false;

            if (reply.Length < StatusIndex + StatusLength)
            {
                CommunicationStatus = CommunicationStatus.LengthError;
            }
            else
            {
                Status = reply.Substring(StatusIndex, StatusLength);
                if (Status != CommandConfig.CommunicationStatusOK)
                {
                    CommunicationStatus = CommunicationStatus.StatusError;
                }
                else
                {
                    isOK = true;
                }
            }

            return isOK;
        }

        /// <summary>
        /// The CRC covers everything from the length field up to the CRC field, leaving out STX. It
        /// is compared as text, so a case difference counts as a mismatch. When
        /// Config.ReceiveCRCCheckEnable is off, only the length guard applies.
        /// </summary>
        private bool IsCorrectCRC(string reply)
        {
            bool isCorrect = false;

            if (reply.Length < CRCIndex + CRCLength)
            {
                CommunicationStatus = CommunicationStatus.LengthError;
            }
            else if (Config.ReceiveCRCCheckEnable)
            {
                string receivedData = reply.Substring(CRCIndex, CRCLength);
                // For example, with CRCIndex 19 this computes the CRC of Substring(1, 18).
                string calculatedData = MyCRC.CalculateCRC(reply.Substring(LengthIndex, CRCIndex - LengthIndex));
                if (receivedData != calculatedData)
                {
                    CommunicationStatus = CommunicationStatus.CRCError;
                }
                else
                {
                    isCorrect = true;
                }
            }
            else
            {
                isCorrect = true;
            }

            return isCorrect;
        }

        /// <summary>
        /// 配列型同士の結合を行う
        /// </summary>
        protected static byte[] ConcatByteArray(byte[] firstArray, byte[] secondArray)
        {
            // The result holds firstArray followed by secondArray, with neither input changed.
            byte[] retArray = new byte[firstArray.Length + secondArray.Length];
            firstArray.CopyTo(retArray, 0);
            secondArray.CopyTo(retArray, firstArray.Length);

            return retArray;
        }

        /// <summary>
        /// 配列型に文字列を結合して返す
        /// </summary>
        protected static byte[] ConcatByteArray(byte[] firstArray, string addString)
        {
            // The result is sized by character count, so this needs addString to be one byte per
            // character in UTF-8. Otherwise the longer byte array makes CopyTo throw
            // ArgumentException.
            byte[] retArray = new byte[firstArray.Length + addString.Length];
            var secondArray = System.Text.Encoding.UTF8.GetBytes(addString);
            firstArray.CopyTo(retArray, 0);
            secondArray.CopyTo(retArray, firstArray.Length);

            return retArray;
        }
    }
}
