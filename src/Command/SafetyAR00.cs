/*
 * Requests the AR 00 data block and splits its 4363-character data field into error status, last
 * error number, lockout status, four reserved 4-character blocks and 1081 distance points. Send
 * creates a new instance and runs the base SendCommand. The base class checks the reply and passes
 * only the data field to ReshapeData, so every index here counts from the start of that field
 * rather than from the frame. The parsed properties are filled only as far as ReshapeData gets
 * before a parse fails.
 */
using System.Globalization;

namespace BRIVETEC.Command
{
    /// <summary>
    /// SLから送られてくるディスタンスレベルデータと各ステータスを受け取るクラス
    /// </summary>
    internal class SafetyAR00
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
        /// エラーステータス
        /// </summary>
        public int ReceivedErrorStatus { get; private set; }
        /// <summary>
        /// 最近発生した光学窓汚れエラー番号
        /// </summary>
        public string ReceivedLastErrorNumber { get; private set; }
        /// <summary>
        /// ロックアウトの有無を示すステータス
        /// </summary>
        public int ReceivedLockoutStatus { get; private set; }
        /// <summary>
        /// 予約ステータス
        /// </summary>
        public string[] ReceivedReserved { get; private set; }
        /// <summary>
        /// 受信したディスタンスデータ4文字ごとの配列
        /// </summary>
        public int[] ReceivedDist { get; private set; }

        /// <summary>
        /// Each call builds a fresh instance and sends once. The result comes back whatever the
        /// outcome, so callers must check CommunicationStatus before reading the parsed values.
        /// </summary>
        public static SafetyAR00 Send()
        {
            SafetyAR00 safetyAR = new SafetyAR00();
            safetyAR.SendCommand();
            return safetyAR;
        }

        /// <summary>
        /// 1ポイントあたりの文字数
        /// </summary>
        private readonly int StepDataLength = 4;

        /// <summary>
        /// 受信ディスタンスレベルデータの大きさ
        /// 通信で送られて来る文字数ではなく、内部で扱うデータの大きさ
        /// </summary>
        private readonly int StepCount;
        /// <summary>
        /// The 16 reserved characters divided by 4 give 4 reserved blocks.
        /// </summary>
        private readonly int ReserveCount;

        //以下内部処理用のindex
        //ステータス
        private readonly int ReceivedErrorStatusDataInnerIndex = 3;
        private readonly int ReceivedErrorStatusLength = 1;
        private readonly int ReceivedLastErrorNumberDataInnerIndex = 4;
        private readonly int ReceivedLastErrorNumberLength = 2;
        private readonly int ReceivedLockoutStatusDataInnerIndex = 6;
        private readonly int ReceivedLockoutStatusLength = 1;
        /// <summary>
        /// The reserved area covers data characters 23 to 38, so distance data starts right after
        /// it at 39.
        /// </summary>
        private readonly int ReceivedReservedDataInnerIndex = 23;
        private readonly int ReceivedReservedLength = 16;

        //距離データ
        private readonly int ReceivedDistDataInnerIndex = 39;
        /// <summary>
        /// 4324 characters divided by 4 give 1081 points, and 39 + 4324 = 4363, which equals
        /// DataLength.
        /// </summary>
        private readonly int ReceivedDistLevelLength = 4324;

        /// <summary>
        /// Field initializers run before this body, so StepDataLength is already 4 when StepCount
        /// and ReserveCount are derived. The arrays are allocated once here and overwritten by
        /// parsing.
        /// </summary>
        private SafetyAR00()
        {
            InitializeParams();
            this.StepCount = this.ReceivedDistLevelLength / this.StepDataLength;
            this.ReserveCount = this.ReceivedReservedLength / this.StepDataLength;
            this.ReceivedErrorStatus = 0;
            this.ReceivedLastErrorNumber = string.Empty;
            this.ReceivedLockoutStatus = 0;
            this.ReceivedReserved = new string[this.ReserveCount];
            this.ReceivedDist = new int[this.StepCount];
        }

        protected override void InitializeParams()
        {
            this.Cmd = "AR";
            this.SubCmd = "00";
            // "000E" is 14, the request frame length: STX 1 + length 4 + "AR" 2 + "00" 2 + CRC 4 +
            // ETX 1.
            this.CmdLength = 14.ToString("X4");
            // 4374 = DataIndex 11 + DataLength 4363, so the CRC follows right after the data
            // field.
            this.CRCIndex = 4374;
            this.StatusIndex = 9;
            this.DataIndex = 11;
            this.DataLength = 4363;
            this.HasDataField = true;
            this.NeedToReshapeData = true;
            this.NeedToWaitInterval = false;
        }

        protected override byte[] CreateMessage()
        {
            // The frame is STX, "000E", "AR", "00", then the CRC of "000EAR00", then ETX, built by
            // successive concatenation.
            return ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(STX,
                                            this.CmdLength),
                                            this.Cmd),
                                            this.SubCmd),
                                            MyCRC.CalculateCRC(this.CmdLength + this.Cmd + this.SubCmd)),
                                            ETX);
        }

        /// <summary>
        /// Fields are parsed in order, and any parse failure returns false at once. Values parsed
        /// before the failure stay set, and the base class then reports DataReshapeError.
        /// </summary>
        protected override bool ReshapeData(string receiveData)
        {
            bool ret = false;
            int tempReceiveData;

            //ステータス
            if (!int.TryParse(receiveData.Substring(this.ReceivedErrorStatusDataInnerIndex, this.ReceivedErrorStatusLength), out tempReceiveData))
            {
                return false;
            }
            this.ReceivedErrorStatus = tempReceiveData;
            // Two hex characters are read and stored as a decimal string, so "1A" becomes "26".
            if (!int.TryParse(receiveData.Substring(this.ReceivedLastErrorNumberDataInnerIndex, this.ReceivedLastErrorNumberLength), NumberStyles.HexNumber, null, out tempReceiveData))
            {
                return false;
            }
            this.ReceivedLastErrorNumber = tempReceiveData.ToString();
            // Lockout is one decimal digit; a hex letter here fails the parse.
            if (!int.TryParse(receiveData.Substring(this.ReceivedLockoutStatusDataInnerIndex, this.ReceivedLockoutStatusLength), out tempReceiveData))
            {
                return false;
            }
            this.ReceivedLockoutStatus = tempReceiveData;
            for (int index = 0; index < this.ReserveCount; index++)
            {
                // Reserved blocks are kept as raw text without any validation.
                this.ReceivedReserved[index] = receiveData.Substring(this.ReceivedReservedDataInnerIndex + index * this.StepDataLength, this.StepDataLength);
            }

            //距離データ
            for (int index = 0; index < this.StepCount; index++)
            {
                // Point i is read from data characters 39 + 4i as hex, so "01F4" becomes 500; the
                // last point, i = 1080, reads characters 4359 to 4362.
                if (int.TryParse(receiveData.Substring(this.ReceivedDistDataInnerIndex + index * this.StepDataLength, this.StepDataLength), NumberStyles.HexNumber, null, out tempReceiveData))
                {
                    this.ReceivedDist[index] = tempReceiveData;
                    ret = true;
                }
                else
                {
                    // A non-hex point stops the loop. Points already read keep their new values,
                    // and later points keep their earlier values (zero on a fresh instance).
                    ret = false;
                    break;
                }
            }

            // This is true only when all 1081 points parsed.
            return ret;
        }
    }
}
