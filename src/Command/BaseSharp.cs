/*
 * Sends one text command over the shared static connection and turns the reply into a
 * CommunicationStatus plus parsed fields. SendCommand gets the outgoing text from the subclass's
 * CreateMessage and transmits it. It then checks the reply's length and its two-character status
 * against the subclass's layout properties. AnalyzeReceiveMessage splits the reply, and
 * ReshapeData parses the data field when the subclass asks for it. CurrentConnection and MyCRC are
 * static, so all instances share them, and they must be set before any command is sent.
 */
using System;
using System.Collections.Generic;

namespace BRIVETEC.Command
{
    internal abstract class BaseSharp : ICommand
    {
        public abstract string Cmd { get; protected set; }
        public CommunicationStatus CommunicationStatus { get; protected set; }
        public string Status { get; protected set; }

        /// <summary>
        /// Raw data field cut out by AnalyzeReceiveMessage. SendCommand hands it to ReshapeData, so
        /// a subclass must set it before returning true.
        /// </summary>
        protected string receivedValue;
        protected string receiveCRC;

        protected readonly string MessageEnd = "\n";
        protected readonly string DummyCRC = "FFFF";

        protected readonly Dictionary<string, SharpParamType> TypeTable =
        new Dictionary<string, SharpParamType>()
        {
            {"0",SharpParamType.AsciiString },
            {"1",SharpParamType.Decimal },
            {"2",SharpParamType.Hexadecimal },
            {"3",SharpParamType.SignedDecimal },
            {"4",SharpParamType.SignedHexadecimal },
            {"5",SharpParamType.AsciiString }
        };
        protected readonly int ReceiveCRCLength = 4;
        protected readonly int ReceiveStatusLength = 2;

        /// <summary>
        /// Reply layout, set per subclass in InitializeParams. LengthExceptDataField counts every
        /// reply character outside the data field, so the data length is the reply length minus
        /// this value.
        /// </summary>
        protected abstract int ReceiveCRCReverseIndexOffset { get; set; }
        protected abstract int ReceiveStatusIndex { get; set; }
        protected abstract bool HasDataField { get; set; }
        protected abstract int ReceiveDataIndex { get; set; }
        protected abstract int LengthExceptDataField { get; set; }
        protected abstract bool NeedToReshapeData { get; set; }
        protected abstract bool NeedToWaitInterval { get; set; }

        protected abstract void InitializeParams();
        protected abstract string CreateMessage();
        protected abstract bool AnalyzeReceiveMessage(string receivedMessage);
        protected abstract bool ReshapeData(string receiveData);

        public static ICommandSender CurrentConnection { protected get; set; }
        public static BRIVETEC.Command.CRC_Calculator.CRC MyCRC { protected get; set; }

        protected BaseSharp()
        {
            // An instance that has not been sent, or that gets no reply, reports NoReply.
            CommunicationStatus = CommunicationStatus.NoReply;
        }

        public void SendCommand()
        {
            var sendMessage = CreateMessage();
            var receiveMessage = CurrentConnection.Transmit(sendMessage);

            // An empty reply counts as a disconnect only when the connection also reports itself
            // closed. An empty reply on a live connection goes on to IsCorrectLength, which sets
            // NoReply. The && short-circuit keeps IsStatusOK from running on a reply that already
            // failed the length check.
            if (receiveMessage == string.Empty && !CurrentConnection.IsConnected)
            {
                CommunicationStatus = CommunicationStatus.DisconnectError;
            }
            else if (IsCorrectLength(receiveMessage) && IsStatusOK(receiveMessage))
            {
                if (AnalyzeReceiveMessage(receiveMessage))
                {
                    // Commands without a data field, or whose data need no parsing, are OK once
                    // the reply has been split.
                    if (HasDataField && NeedToReshapeData)
                    {
                        if (ReshapeData(receivedValue))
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
                else
                {
                    CommunicationStatus = CommunicationStatus.ProtocolError;
                }
            }
            // Otherwise IsCorrectLength or IsStatusOK has already set NoReply, LengthError or
            // StatusError.

            if (NeedToWaitInterval)
            {
                // The pause runs after every send, failed ones included.
                System.Threading.Thread.Sleep(Config.CommunicationInterval);
            }
        }

        private bool IsCorrectLength(string reply)
        {
            // Example with LengthExceptDataField 11: a 10-character reply gives LengthError, and
            // an 11-character reply passes with an empty data field.
            var isOK = false;

            if (reply == string.Empty)
            {
                CommunicationStatus = CommunicationStatus.NoReply;
            }
            else if (reply.Length - LengthExceptDataField < 0)
            {
                CommunicationStatus = CommunicationStatus.LengthError;
            }
            else
            {
                isOK = true;
            }

            return isOK;
        }

        private bool IsStatusOK(string reply)
        {
            var isOK = false;

            // Guards the Substring below, so a reply too short to hold the status is a
            // LengthError.
            if (reply.Length < ReceiveStatusIndex + ReceiveStatusLength)
            {
                CommunicationStatus = CommunicationStatus.LengthError;
            }
            else
            {
                // Status is stored before the comparison, so a caller can still read the device's
                // code after a StatusError.
                Status = reply.Substring(ReceiveStatusIndex, ReceiveStatusLength);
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
    }
}
