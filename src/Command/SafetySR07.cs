/*
 * Requests the SR 07 settings and splits the 8-character data field into four 2-character fields.
 * These are the multi-unit enable flag, the master-or-slave number (hex), the slave count (hex)
 * and the slave output flag. Both flags must exactly match one of two CommandConfig codes, and any
 * other text makes ReshapeData fail, which the base class reports as DataReshapeError. Send builds
 * a fresh instance and sends once.
 */
using System.Globalization;

namespace BRIVETEC.Command
{
    /// <summary>
    /// マルチSLマスタスレーブ設定、出力設定（マルチSLが非有効であれば、無効となる値）
    /// を受信するクラス
    /// </summary>
    internal class SafetySR07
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

        /// <summary>
        /// マルチSL機能の有無
        /// </summary>
        public bool ReceivedMasterSlaveEnable { get; private set; }
        /// <summary>
        /// マルチSLが非有効であれば、無効となる値
        /// </summary>
        public int ReceivedMasterOrSlaveNumber { get; private set; }
        /// <summary>
        /// マルチSLが非有効であれば、無効となる値
        /// </summary>
        public int ReceivedSlaveCount { get; private set; }
        /// <summary>
        /// マルチSLが非有効であれば、無効となる値
        /// </summary>
        public bool ReceivedSlaveOutputEnable { get; private set; }

        /// <summary>
        /// Every call sends a new request, and the caller must check CommunicationStatus before
        /// trusting the parsed values.
        /// </summary>
        public static SafetySR07 Send()
        {
            var safetySR = new SafetySR07();
            safetySR.SendCommand();
            return safetySR;
        }

        private readonly int ReceivedMasterSlaveEnableFlagLength = 2;
        /// <summary>
        /// With no initializer this is 0, so the enable flag is the first two characters of the
        /// data field.
        /// </summary>
        private readonly int ReceivedMasterSlaveEnableFlagDataInnerIndex;
        private readonly int ReceivedMasterOrSlaveNumberDataInnerIndex = 2;
        private readonly int ReceivedMasterOrSlaveNumberLength = 2;
        private readonly int ReceivedSlaveCountDataInnerIndex = 4;
        private readonly int ReceivedSlaveCountLength = 2;
        private readonly int ReceivedSlaveOutputEnableFlagDataInnerIndex = 6;
        private readonly int ReceivedSlaveOutputEnableLength = 2;

        /// <summary>
        /// Only the base defaults and the command parameters are set here; the parsed properties
        /// stay false or 0 until ReshapeData fills them.
        /// </summary>
        private SafetySR07()
        {
            InitializeParams();
        }

        protected override void InitializeParams()
        {
            this.Cmd = "SR";
            this.SubCmd = "07";

            // "000E" is the 14-byte request frame length, the same as the other request-only
            // commands.
            this.CmdLength = 14.ToString("X4");
            // 19 = DataIndex 11 + DataLength 8, so the CRC follows the data field.
            this.CRCIndex = 19;
            this.StatusIndex = 9;
            this.DataIndex = 11;
            this.DataLength = 8;
            this.HasDataField = true;
            this.NeedToReshapeData = true;
            this.NeedToWaitInterval = false;
        }

        protected override byte[] CreateMessage()
        {
            // The frame is STX, "000E", "SR", "07", then the CRC of "000ESR07", then ETX.
            return ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(STX,
                                    this.CmdLength),
                                    this.Cmd),
                                    this.SubCmd),
                                    MyCRC.CalculateCRC(this.CmdLength + this.Cmd + this.SubCmd)),
                                    ETX);
        }

        /// <summary>
        /// Fields are read in order, and the first unreadable field returns false. Fields set
        /// before it keep their new values.
        /// </summary>
        protected override bool ReshapeData(string receiveData)
        {
            bool ret = false;
            // マルチSL機能
            string tempMasterSlaveEnableFlag = receiveData.Substring(this.ReceivedMasterSlaveEnableFlagDataInnerIndex, this.ReceivedMasterSlaveEnableFlagLength);
            // This is an exact, case-sensitive string comparison with the configured codes.
            if (tempMasterSlaveEnableFlag == CommandConfig.MasterSlaveFunctionEnable)
            {
                this.ReceivedMasterSlaveEnable = true;
            }
            else if (tempMasterSlaveEnableFlag == CommandConfig.MasterSlaveFunctionDisable)
            {
                this.ReceivedMasterSlaveEnable = false;
            }
            else
            {
                return false;
            }

            // マルチSLマスタ/スレーブ台数
            int tempMasterOrSlaveNumber;
            // Two hex characters are read, so "0A" gives 10.
            if (!int.TryParse(receiveData.Substring(this.ReceivedMasterOrSlaveNumberDataInnerIndex, this.ReceivedMasterOrSlaveNumberLength), NumberStyles.HexNumber, null, out tempMasterOrSlaveNumber))
            {
                return false;
            }
            this.ReceivedMasterOrSlaveNumber = tempMasterOrSlaveNumber;

            // マルチSL強制出力設定台数
            int tempSlaveCount;
            // The count is also two hex characters, giving a range of 0 to 255.
            if (!int.TryParse(receiveData.Substring(this.ReceivedSlaveCountDataInnerIndex, this.ReceivedSlaveCountLength), NumberStyles.HexNumber, null, out tempSlaveCount))
            {
                return false;
            }
            this.ReceivedSlaveCount = tempSlaveCount;

            // マルチSL強制出力設定
            string tempSlaveOutputEnableFlag = receiveData.Substring(this.ReceivedSlaveOutputEnableFlagDataInnerIndex, this.ReceivedSlaveOutputEnableLength);
            // Only this last flag decides whether the method returns true once the earlier fields
            // have parsed.
            if (tempSlaveOutputEnableFlag == CommandConfig.SlaveOutputSettingEnable)
            {
                this.ReceivedSlaveOutputEnable = true;
                ret = true;
            }
            else if (tempSlaveOutputEnableFlag == CommandConfig.SlaveOutputSettingDisable)
            {
                this.ReceivedSlaveOutputEnable = false;
                ret = true;
            }
            else
            {
                // An unknown output flag leaves ReceivedSlaveOutputEnable unchanged, while the
                // three earlier fields are already updated.
                ret = false;
                return ret;
            }

            return ret;
        }
    }
}
