/*
 * Sends one name=value parameter setting and reads back only the status and CRC. Callers use the
 * static Send, which builds the instance and then calls the inherited SendCommand unless the
 * parameter was unknown. This class supplies the framing offsets, the outgoing text and the reply
 * parsing.
 */
using System.Collections.Generic;

namespace BRIVETEC.Command
{
  class SharpCW : BaseSharp
  {
    public override string Cmd { get; protected set; }
    protected override int ReceiveCRCReverseIndexOffset { get; set; }
    protected override int ReceiveStatusIndex { get; set; }
    protected override bool HasDataField { get; set; }
    protected override int ReceiveDataIndex { get; set; }
    protected override int LengthExceptDataField { get; set; }
    protected override bool NeedToReshapeData { get; set; }
    protected override bool NeedToWaitInterval { get; set; }

    public string SendParameterName { get; private set; }
    private string SendParameterValueLength { get; set; }
    public int SendParameterValue { get; private set; }

    /// <summary>
    /// The instance is returned even when nothing was sent, so callers must check
    /// CommunicationStatus, which is MessageCreationError for an unknown parameter.
    /// </summary>
    public static SharpCW Send(SharpCWParams parameterName, int parameterValue)
    {
      SharpCW instance = new SharpCW(parameterName, parameterValue);

      if (instance.CommunicationStatus != CommunicationStatus.MessageCreationError)
      {
        instance.SendCommand();
      }
      return instance;
    }

    /// <summary>
    /// Maps each supported parameter to two CommandConfig values: the name put in the message
    /// (index 0) and the format string for its value (index 1). A SharpCWParams value missing here
    /// cannot be sent.
    /// </summary>
    readonly Dictionary<SharpCWParams, string[]> ParamType = new Dictionary<SharpCWParams, string[]>()
    {
      { SharpCWParams.DiagnosticModeSet, new string[]{CommandConfig.DiagnosticModeChangeParamName, CommandConfig.DiagnosticModeChangeParamLength} },
      { SharpCWParams.DeveloperModeSet, new string[]{CommandConfig.DeveloperModeChangeParamName, CommandConfig.DeveloperModeChangeParamLength} },
      { SharpCWParams.ContamiChannelSet, new string[]{CommandConfig.ContamiChannelSetParamName, CommandConfig.ContamiChannelSetParamLength} },
      { SharpCWParams.DAValueSet, new string[]{CommandConfig.DAValueSetParamName, CommandConfig.DAValueSetParamLength} },
      { SharpCWParams.ContamiAdjustingFlagSet, new string[]{CommandConfig.ContamiAdjustingFlagSetParamName, CommandConfig.ContamiAdjustingFlagSetParamLength} },
      { SharpCWParams.ContamiThresholdLow, new string[]{CommandConfig.ContamiThresholdLowName, CommandConfig.ContamiThresholdParamsLength} },
      { SharpCWParams.ContamiThresholdHigh, new string[]{CommandConfig.ContamiThresholdHighName, CommandConfig.ContamiThresholdParamsLength} },
      { SharpCWParams.Reserved3, new string[]{CommandConfig.Reserved3ParamName, CommandConfig.Reserved3ParamLength} },
    };

    private SharpCW(SharpCWParams parameterName, int parameterValue)
    {
      // ParamType's initializer runs before this constructor body, so the lookup already sees the
      // full table.
      if (ParamType.ContainsKey(parameterName))
      {
        this.SendParameterName = this.ParamType[parameterName][0];
        this.SendParameterValueLength = this.ParamType[parameterName][1];
        this.SendParameterValue = parameterValue;
        InitializeParams();
      }
      else
      {
        // InitializeParams is skipped on this path, so Cmd and the framing properties stay unset.
        this.CommunicationStatus = CommunicationStatus.MessageCreationError;
      }
    }

    protected override void InitializeParams()
    {
      Cmd = "#CW";
      ReceiveCRCReverseIndexOffset = 5;
      ReceiveStatusIndex = 3;
      HasDataField = false;
      ReceiveDataIndex = 6;
      LengthExceptDataField = 10;
      NeedToReshapeData = false;
      NeedToWaitInterval = true;
    }

    protected override string CreateMessage()
    {
      // The layout is Cmd, parameter name, '=', formatted value, DummyCRC, MessageEnd.
      // SendParameterValueLength is passed to int.ToString as a numeric format string, so its
      // content decides how the value is written.
      return Cmd + SendParameterName + "=" + SendParameterValue.ToString(SendParameterValueLength) + DummyCRC + MessageEnd;
    }

    protected override bool ReshapeData(string receiveData)
    {
      return true;
    }

    protected override bool AnalyzeReceiveMessage(string receivedMessage)
    {
      try
      {
        this.Status = receivedMessage.Substring(ReceiveStatusIndex, ReceiveStatusLength);
        this.receiveCRC = receivedMessage.Substring(receivedMessage.Length - ReceiveCRCReverseIndexOffset, ReceiveCRCLength);
        return true;
      }
      catch
      {
        return false;
      }
    }

  }
}
