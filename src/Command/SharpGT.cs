/*
 * Sends the #GT request and decodes the reply into fixed header fields and arrays of paired range
 * and intensity values. AnalyzeReceiveMessage cuts the header and the data field at fixed offsets.
 * ReshapeData then splits that field into 8-character blocks.
 */
using System.Globalization;

namespace BRIVETEC.Command
{
  class SharpGT : BaseSharp
  {
    public override string Cmd { get; protected set; }
    protected override int ReceiveCRCReverseIndexOffset { get; set; }
    protected override int ReceiveStatusIndex { get; set; }
    protected override bool HasDataField { get; set; }
    protected override int ReceiveDataIndex { get; set; }
    protected override int LengthExceptDataField { get; set; }
    protected override bool NeedToReshapeData { get; set; }
    protected override bool NeedToWaitInterval { get; set; }


    public string TimeStamp { get; private set; }
    public string AreaNumber { get; private set; }
    public string DetectionOutput { get; private set; }
    public int[] RangeValue { get; private set; }
    public int[] IntensityValue { get; private set; }


    public static SharpGT Send()
    {
      SharpGT instance = new SharpGT();
      instance.SendCommand();
      return instance;
    }

    private SharpGT()
    {
      InitializeParams();
    }

    protected override void InitializeParams()
    {
      this.Cmd = "#GT";
      this.ReceiveCRCReverseIndexOffset = 5;
      this.ReceiveStatusIndex = 3;
      this.HasDataField = true;
      this.ReceiveDataIndex = 26;
      this.LengthExceptDataField = 31;
      this.NeedToReshapeData = true;
      this.NeedToWaitInterval = false;
    }

    protected override string CreateMessage()
    {
      // The request carries a single "0" argument between Cmd and the CRC.
      return this.Cmd + "0" + DummyCRC + MessageEnd;
    }

    protected override bool ReshapeData(string receiveData)
    {
      // Each block is exactly 8 characters, so a remainder means a malformed field. An empty field
      // passes and yields two empty arrays.
      if (receiveData.Length % 8 != 0)
      {
        return false;
      }
      else
      {
        int stepCount = receiveData.Length / 8;
        this.RangeValue = new int[stepCount];
        this.IntensityValue = new int[stepCount];

        for (int j = 0; j < stepCount; j++)
        {
          string data = receiveData.Substring(j * 8, 8);
          int tempVal;
          int tempVal2;
          // The first 4 hex digits give the range and the last 4 the intensity; e.g. block
          // "00A00010" gives 160 and 16. Four hex digits are at most 65535, so an int cannot
          // overflow.
          bool rangeTryParse = int.TryParse(data.Substring(0, 4), NumberStyles.HexNumber, null, out tempVal);
          bool intensityTryParse = int.TryParse(data.Substring(4, 4), NumberStyles.HexNumber, null, out tempVal2);
          if (rangeTryParse && intensityTryParse)
          {
            this.RangeValue[j] = tempVal;
            this.IntensityValue[j] = tempVal2;
          }
          else
          {
            // A bad block stops parsing and leaves the arrays partly filled.
            return false;
          }
        }
        return true;
      }
    }

    protected override bool AnalyzeReceiveMessage(string receivedMessage)
    {
      try
      {
        this.Status = receivedMessage.Substring(ReceiveStatusIndex, ReceiveStatusLength);
        this.TimeStamp = receivedMessage.Substring(6, 12);
        this.AreaNumber = receivedMessage.Substring(19, 2);
        this.DetectionOutput = receivedMessage.Substring(21, 4);
        this.receiveCRC = receivedMessage.Substring(receivedMessage.Length - ReceiveCRCReverseIndexOffset, ReceiveCRCLength);
        // The data field starts at index 26 and its length is the message length minus 31 fixed
        // characters; e.g. a 55-character reply yields 24 characters, which is three blocks.
        this.receivedValue = receivedMessage.Substring(ReceiveDataIndex, receivedMessage.Length - LengthExceptDataField);
        return true;
      }
      catch
      {
        // A reply too short for these offsets makes Substring throw, which is reported as false.
        return false;
      }
    }

  }
}
