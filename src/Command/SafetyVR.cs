/*
 * Requests the VR 00 version data and keeps its 107-character data field as raw text in
 * ReceivedValue. ReshapeData accepts any content, so any reply that passes the base length, status
 * and CRC checks ends with CommunicationStatus OK.
 */
namespace BRIVETEC.Command
{
    /// <summary>
    /// FPGA基板のバージョンを受信するクラス
    /// </summary>
    internal class SafetyVR 
        : BaseSafety
    {
        public override string Cmd { get; protected set; }
        protected string SubCmd { get; set; }
        protected override string CmdLength { get; set; }
        protected override int CRCIndex { get; set; }
        protected override int StatusIndex { get; set; }
        protected override int DataIndex { get; set; }
        protected override int DataLength { get; set; }
        protected override bool HasDataField { get; set; }
        protected override bool NeedToReshapeData { get; set; }
        protected override bool NeedToWaitInterval { get; set; }

        public static SafetyVR Send()
        {
            var safetyVR = new SafetyVR();
            safetyVR.SendCommand();
            return safetyVR;
        }

        private SafetyVR()
        {
            InitializeParams();
        }

        protected override void InitializeParams()
        {
            this.Cmd = "VR";//VRコマンド = バージョン取得要求コマンド
            this.SubCmd = "00";

            this.CmdLength = 14.ToString("X4");
            // 118 = DataIndex 11 + DataLength 107.
            this.CRCIndex = 118;
            this.StatusIndex = 9;
            this.DataIndex = 11;
            this.DataLength = 107;
            this.HasDataField = true;
            this.NeedToReshapeData = true;
            this.NeedToWaitInterval = false;
        }

        protected override byte[] CreateMessage()
        {
            // The frame is STX, "000E", "VR", "00", then the CRC of "000EVR00", then ETX.
            return ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(STX,
                                    this.CmdLength),
                                    this.Cmd),
                                    this.SubCmd),
                                    MyCRC.CalculateCRC(this.CmdLength + this.Cmd + this.SubCmd)),
                                    ETX);
        }

        /// <summary>
        /// No parsing is done; callers read the version text straight from ReceivedValue.
        /// </summary>
        protected override bool ReshapeData(string receiveData)
        {
            return true;
        }
    }
}
