/*
 * Uses the same framing as the #PD command. CreateMessage sends only Cmd, DummyCRC and MessageEnd,
 * and AnalyzeReceiveMessage takes the status from index 3 and the CRC from five characters before
 * the end. Send builds the instance and calls the inherited SendCommand at once, so the returned
 * object already holds the result.
 */
namespace BRIVETEC.Command
{
  class SharpPE : BaseSharp
  {
    public override string Cmd { get; protected set; }
    protected override int ReceiveCRCReverseIndexOffset { get; set; }
    protected override int ReceiveStatusIndex { get; set; }
    protected override bool HasDataField { get; set; }
    protected override int ReceiveDataIndex { get; set; }
    protected override int LengthExceptDataField { get; set; }
    protected override bool NeedToReshapeData { get; set; }
    protected override bool NeedToWaitInterval { get; set; }

    public static SharpPE Send()
    {
      SharpPE instance = new SharpPE();
      instance.SendCommand();
      return instance;
    }

    private SharpPE()
    {
      InitializeParams();
    }

    protected override void InitializeParams()
    {
      this.Cmd = "#PE";
      this.ReceiveCRCReverseIndexOffset = 5;
      this.ReceiveStatusIndex = 3;
      this.HasDataField = false;
      this.ReceiveDataIndex = 0;
      this.LengthExceptDataField = 10;
      this.NeedToReshapeData = false;
      this.NeedToWaitInterval = true;
    }

    protected override string CreateMessage()
    {
      return Cmd + DummyCRC + MessageEnd;
    }

    protected override bool AnalyzeReceiveMessage(string receivedMessage)
    {
      try
      {
        // A reply shorter than these offsets makes Substring throw, and the catch below reports
        // false instead.
        this.Status = receivedMessage.Substring(ReceiveStatusIndex, ReceiveStatusLength);
        this.receiveCRC = receivedMessage.Substring(receivedMessage.Length - ReceiveCRCReverseIndexOffset, ReceiveCRCLength);
        return true;
      }
      catch
      {
        return false;
      }
    }

    protected override bool ReshapeData(string receiveData)
    {
      // No data field is expected, so reshaping always succeeds.
      return true;
    }
  }
}
