/*
 * Holds the protocol constants and the concrete command classes for two framings. Safety commands
 * build byte frames of STX, a four-digit hex length, a command code, a sub field, a CRC of those
 * characters and ETX, and BaseSafety reads the reply through each class's index layout. Sharp
 * commands build one text line with a fixed placeholder CRC and parse a "name=value" reply through
 * BaseSharp. Each command is made only through its static Send. Send runs the private constructor,
 * which fills the layout via InitializeParams or flags MessageCreationError for an unmapped
 * selector, and then SendCommand, returning the instance so the caller can read its status and
 * results. Selectors map to wire strings in CommandConfig through per-class dictionaries.
 */
namespace BRIVETEC.Command
{
    using System;

    /// <summary>
    /// Wire strings and sizes shared by the command classes. Some names repeat:
    /// DiagnosticModeChangeParamName and DiagnosticModeParamName are both "diagnostic_mode".
    /// </summary>
    internal static class CommandConfig
    {
        public static readonly string CommunicationStatusOK = "00";

        public static readonly string DiagnosticModeChangeParamName = "diagnostic_mode";
        /// <summary>
        /// The "X…" lengths have the form of .NET hex format strings. Used with ToString, "X3"
        /// turns 256 into "100" and 0 into "000".
        /// </summary>
        public static readonly string DiagnosticModeChangeParamLength = "X3";
        public static readonly int DiagnosticModeAllErrorDisable = 256;
        public static readonly int DiagnosticModeAllErrorEnable = 0;

        public static readonly string DeveloperModeChangeParamName = "developer_mode";
        public static readonly string DeveloperModeChangeParamLength = "X3";
        public static readonly int DeveloperModeCalcEnableValue = 9;
        public static readonly int DeveloperModeCalcDisableValue = 0;

        public static readonly string ContamiChannelSetParamName = "reserved_4";
        public static readonly string ContamiChannelSetParamLength = "X5";

        public static readonly string DAValueSetParamName = "reserved_5";
        public static readonly string DAValueSetParamLength = "X5";

        /// <summary>
        /// Start writes 1 and end writes 0 to this parameter.
        /// </summary>
        public static readonly string ContamiAdjustingFlagSetParamName = "s_reserved_02";
        public static readonly string ContamiAdjustingFlagSetParamLength = "X5";
        public static readonly int ContamiAdjustingStartValue = 1;
        public static readonly int ContamiAdjustingEndValue = 0;

        public static readonly string ContamiThresholdLowName = "reserved_1";
        public static readonly string ContamiThresholdHighName = "reserved_2";
        public static readonly string ContamiThresholdParamsLength = "X5";

        public static readonly string Reserved3ParamName = "reserved_3";
        public static readonly string Reserved3ParamLength = "X5";

        public static readonly string SerialNumberParamName = "serial_number";
        /// <summary>
        /// Unlike the "X…" format strings above, these lengths are plain character counts.
        /// </summary>
        public static readonly int SerialNumberParamLength = 7;

        public static readonly string DiagnosticModeParamName = "diagnostic_mode";
        public static readonly int DiagnosticModeParamLength = 3;

        public static readonly int FirmwareCRCLength = 5;

        public static readonly string MainProgramCRCName = "main_program_crc";
        public static readonly string FixedSettingCRCName = "fixed_setting_crc";
        public static readonly string LevelCorrectionCRCName = "level_correction_crc";
        public static readonly string DistCorrectionCRCName = "dist_correction_crc";
        public static readonly string APDCorrectionCRCName = "apd_correction_crc";
        public static readonly string ContamiTableCRCName = "contami_table_crc";
        public static readonly string UserSettingCRCName = "user_setting_crc";
        public static readonly string AreaCRCName = "area_crc";
        public static readonly string FPGACRCName = "fpga_crc";

        public static readonly string UserPasswordName = "user_password";
        public static readonly int UserPasswordLength = 8;

        public static readonly string FirmwareParamName = "firmware_version";
        public static readonly string FPGAParamName = "fpga_version";

        /// <summary>
        /// Data type field sent by SafetyCR and SafetyCW for the ContamiDATable selector.
        /// </summary>
        public static readonly string ContamiTableParam = "10";
        public static readonly int SafetyCRContamiValueLength = 4;

        /// <summary>
        /// Character length of the table data a CW frame carries. SafetyCW.InitializeParams takes
        /// its DataLength from it.
        /// </summary>
        public static readonly int SafetyCWCorrectionDataLength = 4096;

        /// <summary>
        /// Sub-field codes that SafetyFE sends, picked through its ConfirmStatus map.
        /// </summary>
        public static readonly string FlashWriteComplete = "00";
        public static readonly string FlashWriteConfirm = "01";
        public static readonly string FlashWriteDiscard = "02";
        public static readonly string FlashWriteEndWithoutReboot = "03";

        public static readonly int SafetyARLockoutValue = 1;

        /// <summary>
        /// Two-character on/off codes, "01" to enable and "00" to disable.
        /// </summary>
        public static readonly string MasterSlaveFunctionEnable = "01";
        public static readonly string MasterSlaveFunctionDisable = "00";

        public static readonly string SlaveOutputSettingEnable = "01";
        public static readonly string SlaveOutputSettingDisable = "00";
    }

    //Safety Communication Class

    internal class SafetyAR01 : BaseSafety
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
        /// Results filled by ReshapeData. If parsing stops early, fields not yet reached keep the
        /// defaults set in the constructor.
        /// </summary>
        public int ReceivedErrorStatus { get; private set; }
        public string ReceivedLastErrorNumber { get; private set; }
        public int ReceivedLockoutStatus { get; private set; }
        public string[] ReceivedReserved { get; private set; }
        public int[] ReceivedDist { get; private set; }
        public int[] ReceivedLevel { get; private set; }

        /// <summary>
        /// Offsets inside the data field, which starts at DataIndex 11. Error status is one
        /// character at 3, the last error number two characters at 4–5, lockout one character at 6,
        /// the reserved words at 23–38, distances at 39–4362 and levels at 4363–8686.
        /// </summary>
        private readonly int StepDataLength = 4;
        private readonly int ReceivedErrorStatusDataInnerIndex = 3;
        private readonly int ReceivedErrorStatusLength = 1;
        private readonly int ReceivedLastErrorNumberDataInnerIndex = 4;
        private readonly int ReceivedLastErrorNumberLength = 2;
        private readonly int ReceivedLockoutStatusDataInnerIndex = 6;
        private readonly int ReceivedLockoutStatusLength = 1;
        private readonly int ReceivedReservedDataInnerIndex = 23;
        private readonly int ReceivedReservedLength = 16;
        private readonly int ReceivedDistDataInnerIndex = 39;
        /// <summary>
        /// Distance and level blocks are each 4324 characters. 39 + 4324 = 4363, so levels follow
        /// distances directly, and 4363 + 4324 = 8687, which equals DataLength.
        /// </summary>
        private readonly int ReceivedDistLevelLength = 4324;
        private readonly int ReceivedLevelDataInnerIndex = 4363;

        private readonly int StepCount;
        private readonly int ReserveCount;

        /// <summary>
        /// Builds the command, sends it once and returns it for the caller to read
        /// CommunicationStatus and the Received* fields.
        /// </summary>
        public static SafetyAR01 Send()
        {
            var mySafetyType = new SafetyAR01();
            mySafetyType.SendCommand();
            return mySafetyType;
        }

        private SafetyAR01()
        {
            InitializeParams();

            // 4324 / 4 = 1081 steps and 16 / 4 = 4 reserved words, which size the result arrays
            // below.
            StepCount = ReceivedDistLevelLength / StepDataLength;
            ReserveCount = ReceivedReservedLength / StepDataLength;

            ReceivedErrorStatus = 0;
            ReceivedLastErrorNumber = string.Empty;
            ReceivedLockoutStatus = 0;
            ReceivedReserved = new string[ReserveCount];
            ReceivedDist = new int[StepCount];
            ReceivedLevel = new int[StepCount];
        }

        protected override void InitializeParams()
        {
            Cmd = "AR";
            SubCmd = "01";
            // 14 formatted as four uppercase hex digits is "000E".
            CmdLength = 14.ToString("X4");
            // Status sits at 9–10 and data starts at 11. CRC follows the data: 11 + 8687 = 8698.
            CRCIndex = 8698;
            StatusIndex = 9;
            DataIndex = 11;
            DataLength = 8687;
            HasDataField = true;
            NeedToReshapeData = true;
            NeedToWaitInterval = false;
        }

        /// <summary>
        /// Frame: STX, "000E", "AR", "01", CRC, ETX. The CRC covers only the characters between STX
        /// and ETX.
        /// </summary>
        protected override byte[] CreateMessage()
        {
            return ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(
                STX, CmdLength), Cmd), SubCmd), MyCRC.CalculateCRC(CmdLength + Cmd + SubCmd)), ETX);
        }

        protected override bool ReshapeData(string receiveData)
        {
            var isReshapedDistLevel = false;

            // A single decimal digit. A non-digit returns false at once, leaving every later field
            // at its default.
            if (!int.TryParse(receiveData.Substring(ReceivedErrorStatusDataInnerIndex, ReceivedErrorStatusLength), out var tempDecimalData))
                return false;
            ReceivedErrorStatus = tempDecimalData;

            // Two hex characters stored as decimal text, for example "1A" becomes "26".
            if (!int.TryParse(receiveData.Substring(ReceivedLastErrorNumberDataInnerIndex, ReceivedLastErrorNumberLength), 
                System.Globalization.NumberStyles.HexNumber, null, out var tempHexData))
                return false;
            ReceivedLastErrorNumber = tempHexData.ToString();

            if (!int.TryParse(receiveData.Substring(ReceivedLockoutStatusDataInnerIndex, ReceivedLockoutStatusLength), out tempDecimalData))
                return false;
            else
                ReceivedLockoutStatus = tempDecimalData;

            // Reserved words are kept as raw four-character strings and are not parsed.
            for (int i = 0; i < ReserveCount; i ++)
            {
                ReceivedReserved[i] = receiveData.Substring(ReceivedReservedDataInnerIndex + (i * StepDataLength), StepDataLength);
            }

            // Step i reads four hex characters at 39 + 4i for distance and 4363 + 4i for level; i
            // = 2 reads 47–50 and 4371–4374. A step is stored only if both parse. The first
            // failing step ends the loop, and earlier steps stay filled.
            for (int i = 0; i < StepCount; i++)
            {
                var isReshapedDist = int.TryParse(receiveData.Substring(ReceivedDistDataInnerIndex + (i * StepDataLength), StepDataLength),
                        System.Globalization.NumberStyles.HexNumber, null, out tempDecimalData);

                var isReshapedLevel = int.TryParse(receiveData.Substring(ReceivedLevelDataInnerIndex + (i * StepDataLength), StepDataLength),
                        System.Globalization.NumberStyles.HexNumber, null, out int tempDecimalData2);

                if (isReshapedDist && isReshapedLevel)
                {
                    ReceivedDist[i] = tempDecimalData;
                    ReceivedLevel[i] = tempDecimalData2;
                    isReshapedDistLevel = true;
                }
                else
                {
                    isReshapedDistLevel = false;
                    break;
                }
            }

            // True only when every one of the 1081 steps parsed.
            return isReshapedDistLevel;
        }
    }

    /// <summary>
    /// Command with no data field: DataLength is 0, status is read at 9 and CRC at 11. It sends
    /// "00" as its sub field and sets NeedToWaitInterval.
    /// </summary>
    internal class SafetyCC : BaseSafety
    {
        public override string Cmd { get; protected set; }

        protected override string CmdLength { get; set; }
        protected override int CRCIndex { get; set; }
        protected override int StatusIndex { get; set; }
        protected override int DataIndex { get; set; }
        protected override int DataLength { get; set; }
        protected override bool HasDataField { get; set; }
        protected override bool NeedToReshapeData { get; set; }

        protected override bool NeedToWaitInterval { get; set; }

        public static SafetyCC Send()
        {
            var mySafetyType = new SafetyCC();
            mySafetyType.SendCommand();
            return mySafetyType;
        }

        private SafetyCC()
        {
            InitializeParams();
        }

        protected override void InitializeParams()
        {
            Cmd = "CC";
            CmdLength = 14.ToString("X4");
            CRCIndex = 11;
            StatusIndex = 9;
            DataIndex = 7;
            DataLength = 0;
            HasDataField = false;
            NeedToReshapeData = false;
            NeedToWaitInterval = true;
        }

        protected override byte[] CreateMessage()
        {
            return ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(
                STX, CmdLength), Cmd), "00"), MyCRC.CalculateCRC(CmdLength + Cmd + "00")), ETX);
        }

        protected override bool ReshapeData(string receiveData)
        {
            return true;
        }
    }

    /// <summary>
    /// Reads a 4096-character table from the device. Reply data spans 11–4106, and the CRC follows
    /// at 4107 = 11 + 4096.
    /// </summary>
    internal class SafetyCR : BaseSafety
    {
        public override string Cmd { get; protected set; }

        protected override string CmdLength { get; set; }
        protected override int CRCIndex { get; set; }
        protected override int StatusIndex { get; set; }
        protected override int DataIndex { get; set; }
        protected override int DataLength { get; set; }
        protected override bool HasDataField { get; set; }
        protected override bool NeedToReshapeData { get; set; }

        protected override bool NeedToWaitInterval { get; set; }

        /// <summary>
        /// Only ContamiDATable is mapped. Any other selector makes the constructor set
        /// MessageCreationError.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<SafetyCRParams, string> DataType =
            new System.Collections.Generic.Dictionary<SafetyCRParams, string>()
        {
            { SafetyCRParams.ContamiDATable, CommandConfig.ContamiTableParam },
        };

        private string sendDataType;

        public static SafetyCR Send(SafetyCRParams parameterName)
        {
            var mySafetyType = new SafetyCR(parameterName);
            if (mySafetyType.CommunicationStatus != CommunicationStatus.OK)
            {
                mySafetyType.SendCommand();
            }

            return mySafetyType;
        }

        /// <summary>
        /// For an unmapped selector InitializeParams is skipped, so Cmd and the layout keep their
        /// default values.
        /// </summary>
        private SafetyCR(SafetyCRParams paramSelector)
        {
            if (DataType.ContainsKey(paramSelector))
            {
                sendDataType = DataType[paramSelector];
                InitializeParams();
            }
            else
            {
                CommunicationStatus = CommunicationStatus.MessageCreationError;
            }
        }

        protected override void InitializeParams()
        {
            Cmd = "CR";
            CmdLength = 14.ToString("X4");
            CRCIndex = 4107;
            StatusIndex = 9;
            DataIndex = 11;
            DataLength = 4096;
            HasDataField = true;
            NeedToReshapeData = false;
            NeedToWaitInterval = false;
        }

        protected override byte[] CreateMessage()
        {
            // The data type ("10") fills the sub-field position and is included in the CRC.
            return ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(
                STX, CmdLength), Cmd), sendDataType) , MyCRC.CalculateCRC(CmdLength + Cmd + sendDataType)), ETX);
        }

        protected override bool ReshapeData(string receiveData)
        {
            return true;
        }
    }

    /// <summary>
    /// Writes a 4096-character table to the device. Reply data spans 9–4104, the status follows at
    /// 4105–4106 and the CRC at 4107.
    /// </summary>
    internal class SafetyCW : BaseSafety
    {
        public override string Cmd { get; protected set; }

        protected override string CmdLength { get; set; }
        protected override int CRCIndex { get; set; }
        protected override int StatusIndex { get; set; }
        protected override int DataIndex { get; set; }
        protected override int DataLength { get; set; }
        protected override bool HasDataField { get; set; }
        protected override bool NeedToReshapeData { get; set; }
        protected override bool NeedToWaitInterval { get; set; }

        private readonly System.Collections.Generic.Dictionary<SafetyCWParams, string> DataType =
            new System.Collections.Generic.Dictionary<SafetyCWParams, string>()
            {
            { SafetyCWParams.ContamiDATable, CommandConfig.ContamiTableParam },
        };

        private string sendDataType;
        /// <summary>
        /// Table text sent in the frame and covered by its CRC. It must be exactly DataLength
        /// characters.
        /// </summary>
        private readonly string WriteData;

        public static SafetyCW Send(SafetyCWParams parameterName, string writeData)
        {
            var mySafetyType = new SafetyCW(parameterName, writeData);
            if (mySafetyType.CommunicationStatus != CommunicationStatus.OK)
            {
                mySafetyType.SendCommand();
            }

            return mySafetyType;
        }

        private SafetyCW(SafetyCWParams paramSelector, string writeData)
        {
            if (DataType.ContainsKey(paramSelector))
            {
                sendDataType = DataType[paramSelector];
                WriteData = writeData;
                InitializeParams();
            }
            else
            {
                CommunicationStatus = CommunicationStatus.MessageCreationError;
            }

            // Checked after the selector mapping. A 4095- or 4097-character string ends with
            // MessageCreationError even when the selector is valid.
            if (DataLength != WriteData.Length)
            {
                CommunicationStatus = CommunicationStatus.MessageCreationError;
            }
        }

        protected override void InitializeParams()
        {
            Cmd = "CW";
            // 4110 formats as "100E". It exceeds the 14 used by the other Safety commands by 4096,
            // the length of the write data.
            CmdLength = 4110.ToString("X4");
            CRCIndex = 4107;
            StatusIndex = 4105;
            DataIndex = 9;
            DataLength = CommandConfig.SafetyCWCorrectionDataLength;
            HasDataField = true;
            NeedToReshapeData = false;
            NeedToWaitInterval = false;
        }

        protected override byte[] CreateMessage()
        {
            // Frame: STX, length, "CW", data type, the 4096-character table, CRC, ETX. The CRC
            // covers all four middle parts in that order.
            return ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(
                STX, CmdLength), Cmd), sendDataType), WriteData), MyCRC.CalculateCRC(
                CmdLength + Cmd + sendDataType + WriteData)), ETX);
        }

        protected override bool ReshapeData(string receiveData)
        {
            return true;
        }
    }

    /// <summary>
    /// Reply carries a two-character data field at 7–8, ahead of the status at 9–10, with the CRC
    /// at 11. The request sends "00" as its sub field.
    /// </summary>
    internal class SafetyDS : BaseSafety
    {
        public override string Cmd { get; protected set; }
        protected override string CmdLength { get; set; }
        protected override int CRCIndex { get; set; }
        protected override int StatusIndex { get; set; }
        protected override int DataIndex { get; set; }
        protected override int DataLength { get; set; }
        protected override bool HasDataField { get; set; }
        protected override bool NeedToReshapeData { get; set; }
        protected override bool NeedToWaitInterval { get; set; }

        public static SafetyDS Send()
        {
            var mySafetyType = new SafetyDS();
            mySafetyType.SendCommand();
            return mySafetyType;
        }

        private SafetyDS()
        {
            InitializeParams();
        }

        protected override void InitializeParams()
        {
            Cmd = "DS";
            CmdLength = 14.ToString("X4");
            CRCIndex = 11;
            StatusIndex = 9;
            DataIndex = 7;
            DataLength = 2;
            HasDataField = true;
            NeedToReshapeData = false;
            NeedToWaitInterval = false;
        }

        protected override byte[] CreateMessage()
        {
            return ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(
                STX, CmdLength), Cmd), "00"), MyCRC.CalculateCRC(CmdLength + Cmd + "00")), ETX);
        }

        protected override bool ReshapeData(string receiveData)
        {
            return true;
        }
    }

    internal class SafetyFE : BaseSafety
    {
        public override string Cmd { get; protected set; }

        protected override string CmdLength { get; set; }
        protected override int CRCIndex { get; set; }
        protected override int StatusIndex { get; set; }
        protected override int DataIndex { get; set; }
        protected override int DataLength { get; set; }
        protected override bool HasDataField { get; set; }
        protected override bool NeedToReshapeData { get; set; }
        protected override bool NeedToWaitInterval { get; set; }

        /// <summary>
        /// Maps each selector to one of the four codes "00"–"03", which is sent as the sub field.
        /// An unmapped selector gives MessageCreationError.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<SafetyFEParams, string> ConfirmStatus =
            new System.Collections.Generic.Dictionary<SafetyFEParams, string>()
        {
            { SafetyFEParams.WriteComplete, CommandConfig.FlashWriteComplete },
            { SafetyFEParams.WriteConfirm, CommandConfig.FlashWriteConfirm },
            { SafetyFEParams.WriteDiscard, CommandConfig.FlashWriteDiscard },
            { SafetyFEParams.WriteEndWithoutReboot, CommandConfig.FlashWriteEndWithoutReboot },
        };

        private string sendConfirmStatus;

        public static SafetyFE Send(SafetyFEParams parameterName)
        {
            var mySafetyType = new SafetyFE(parameterName);
            if (mySafetyType.CommunicationStatus != CommunicationStatus.OK)
            {
                mySafetyType.SendCommand();
            }

            return mySafetyType;
        }

        private SafetyFE(SafetyFEParams paramSelector)
        {
            if (ConfirmStatus.ContainsKey(paramSelector))
            {
                sendConfirmStatus = ConfirmStatus[paramSelector];
                InitializeParams();
            }
            else
            {
                CommunicationStatus = CommunicationStatus.MessageCreationError;
            }
        }

        /// <summary>
        /// Same reply layout as SafetyDS: data at 7–8, status at 9–10, CRC at 11.
        /// </summary>
        protected override void InitializeParams()
        {
            Cmd = "FE";
            CmdLength = 14.ToString("X4");
            CRCIndex = 11;
            StatusIndex = 9;
            DataIndex = 7;
            DataLength = 2;
            HasDataField = true;
            NeedToReshapeData = false;
            NeedToWaitInterval = false;
        }

        protected override byte[] CreateMessage()
        {
            return ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(
                STX, CmdLength), Cmd), sendConfirmStatus), MyCRC.CalculateCRC(
                CmdLength + Cmd + sendConfirmStatus)), ETX);
        }

        protected override bool ReshapeData(string receiveData)
        {
            return true;
        }
    }

    /// <summary>
    /// Same frame and reply layout as SafetyDS, but NeedToWaitInterval is set.
    /// </summary>
    internal class SafetyFS : BaseSafety
    {
        public override string Cmd { get; protected set; }
        protected override string CmdLength { get; set; }
        protected override int CRCIndex { get; set; }
        protected override int StatusIndex { get; set; }
        protected override int DataIndex { get; set; }
        protected override int DataLength { get; set; }
        protected override bool HasDataField { get; set; }
        protected override bool NeedToReshapeData { get; set; }
        protected override bool NeedToWaitInterval { get; set; }

        public static SafetyFS Send()
        {
            var mySafetyType = new SafetyFS();
            mySafetyType.SendCommand();
            return mySafetyType;
        }

        private SafetyFS()
        {
            InitializeParams();
        }

        protected override void InitializeParams()
        {
            Cmd = "FS";
            CmdLength = 14.ToString("X4");
            CRCIndex = 11;
            StatusIndex = 9;
            DataIndex = 7;
            DataLength = 2;
            HasDataField = true;
            NeedToReshapeData = false;
            NeedToWaitInterval = true;
        }

        protected override byte[] CreateMessage()
        {
            return ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(ConcatByteArray(
                STX, CmdLength), Cmd), "00"), MyCRC.CalculateCRC(CmdLength + Cmd + "00")), ETX);
        }

        protected override bool ReshapeData(string receiveData)
        {
            return true;
        }
    }

    //Sharp Communication Class

    internal class SharpCR : BaseSharp
    {
        public override string Cmd { get; protected set; }
        public string ParameterName { get; private set; }
        public string ParameterValue { get; private set; }

        protected override int ReceiveCRCReverseIndexOffset { get; set; }
        protected override int ReceiveStatusIndex { get; set; }
        protected override bool HasDataField { get; set; }
        protected override int ReceiveDataIndex { get; set; }
        protected override int LengthExceptDataField { get; set; }
        protected override bool NeedToReshapeData { get; set; }
        protected override bool NeedToWaitInterval { get; set; }

        /// <summary>
        /// Maps each selector to the device parameter name put after "#CR". Several selectors map
        /// to names of the form "reserved_N" or "s_reserved_NN" as they stand. An unmapped selector
        /// gives MessageCreationError.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<SharpCRParams, string> ParamType =
            new System.Collections.Generic.Dictionary<SharpCRParams, string>()
        {
            { SharpCRParams.SerialNumber, CommandConfig.SerialNumberParamName },
            { SharpCRParams.DiagnosticMode, CommandConfig.DiagnosticModeParamName },

            { SharpCRParams.MainProgramCRC, CommandConfig.MainProgramCRCName },
            { SharpCRParams.FixedSettingCRC, CommandConfig.FixedSettingCRCName },
            { SharpCRParams.LevelCorrectionCRC, CommandConfig.LevelCorrectionCRCName },
            { SharpCRParams.DistCorrectionCRC, CommandConfig.DistCorrectionCRCName },
            { SharpCRParams.APDCorrectionCRC, CommandConfig.APDCorrectionCRCName },
            { SharpCRParams.ContamiTableCRC, CommandConfig.ContamiTableCRCName },
            { SharpCRParams.UserSettingCRC, CommandConfig.UserSettingCRCName},
            { SharpCRParams.AreaCRC, CommandConfig.AreaCRCName},
            { SharpCRParams.FPGACRC, CommandConfig.FPGACRCName},

            {SharpCRParams.ContamiChannel, CommandConfig.ContamiChannelSetParamName },
            { SharpCRParams.DAValue, CommandConfig.DAValueSetParamName },
            { SharpCRParams.DeveloperMode, CommandConfig.DeveloperModeChangeParamName },
            
            { SharpCRParams.UserPassword, CommandConfig.UserPasswordName },
            { SharpCRParams.ContamiThresholdLow, CommandConfig.ContamiThresholdLowName },
            { SharpCRParams.ContamiThresholdHigh, CommandConfig.ContamiThresholdHighName },
            { SharpCRParams.Reserved3, CommandConfig.Reserved3ParamName },
        };

        /// <summary>
        /// Builds the query, sends it and returns it. ParameterValue is set only when
        /// CommunicationStatus ends as OK.
        /// </summary>
        public static SharpCR Send(SharpCRParams parameterName)
        {
            var SharpCRType = new SharpCR(parameterName);
            if (SharpCRType.CommunicationStatus != CommunicationStatus.OK)
            {
                SharpCRType.SendCommand();
            }

            return SharpCRType;
        } 

        private SharpCR(SharpCRParams parameterName)
        { 
            if (ParamType.ContainsKey(parameterName))
            { 
                ParameterName = ParamType[parameterName];
                InitializeParams();
            }
            else
            {
                CommunicationStatus = CommunicationStatus.MessageCreationError;
            }
        }

        protected override void InitializeParams()
        {
            // Status is at 3–4, right after "#CR". Data starts at 6, and 11 characters lie outside
            // it. The CRC is four characters starting five from the end. Worked for a 20-character
            // reply: data is 6–14 (20 − 11 = 9 characters), the CRC is 15–18, and index 19 is the
            // last character.
            Cmd = "#CR";
            ReceiveCRCReverseIndexOffset = 5;
            ReceiveStatusIndex = 3;
            HasDataField = true;
            ReceiveDataIndex = 6;
            LengthExceptDataField = 11;
            NeedToReshapeData = true;
            NeedToWaitInterval = false;
        }

        protected override string CreateMessage()
        {
            // For SerialNumber this yields "#CRserial_numberFFFF\n". A fixed DummyCRC is sent in
            // place of a computed value.
            return Cmd + ParameterName + DummyCRC + MessageEnd;
        }

        protected override bool ReshapeData(string receiveData)
        {
            var isReshapedData = false;

            // Only the text between the first and second '=' becomes the value. Anything after a
            // second '=' is dropped.
            string[] reshapedData = receiveData.Split('=');

            // A reply naming a different parameter than the one asked for makes SendCommand report
            // DataReshapeError.
            if (reshapedData[0] != ParameterName)
            {
                isReshapedData = false;
            }
            else
            {
                ParameterValue = reshapedData[1];
                isReshapedData = true;
            }

            return isReshapedData;
        }

        protected override bool AnalyzeReceiveMessage(string receivedMessage)
        {
            // Any exception from the Substring calls, such as a start or length outside the reply,
            // becomes false, which SendCommand reports as ProtocolError.
            try
            {
                Status = receivedMessage.Substring(ReceiveStatusIndex, ReceiveStatusLength);
                receiveCRC = receivedMessage.Substring(receivedMessage.Length - ReceiveCRCReverseIndexOffset, ReceiveCRCLength);
                receivedValue = receivedMessage.Substring(ReceiveDataIndex, receivedMessage.Length - LengthExceptDataField);

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
