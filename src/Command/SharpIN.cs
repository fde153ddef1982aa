/*
 * Sends the #IN request and parses the reply's data field into a dictionary keyed by parameter
 * name. Each entry is a SharpINParameterSet that holds the name, a type looked up in TypeTable,
 * and the raw value text.
 */
using System.Collections.Generic;
using System.Linq;

namespace BRIVETEC.Command
{
  /// <summary>
  /// Immutable record of one received parameter; its readonly fields are set only by the
  /// constructor.
  /// </summary>
  struct SharpINParameterSet
  {
    public readonly string Name;
    public readonly SharpParamType Type;
    public readonly string Value;

    public SharpINParameterSet(string name, SharpParamType type, string value)
    {
      this.Name = name;
      this.Type = type;
      this.Value = value;
    }
  }

  class SharpIN : BaseSharp
  {
    public override string Cmd { get; protected set; }
    protected override int ReceiveCRCReverseIndexOffset { get; set; }
    protected override int ReceiveStatusIndex { get; set; }
    protected override bool HasDataField { get; set; }
    protected override int ReceiveDataIndex { get; set; }
    protected override int LengthExceptDataField { get; set; }
    protected override bool NeedToReshapeData { get; set; }
    protected override bool NeedToWaitInterval { get; set; }

    /// <summary>
    /// ReshapeData fills this and never clears it, so entries added before a parse failure remain.
    /// </summary>
    public Dictionary<string, SharpINParameterSet> ReceivedParams { get; protected set; }

    public static SharpIN Send()
    {
      SharpIN instance = new SharpIN();

      instance.SendCommand();
      return instance;
    }

    private SharpIN()
    {
      InitializeParams();
      ReceivedParams = new Dictionary<string, SharpINParameterSet>();
    }

    protected override void InitializeParams()
    {
      Cmd = "#IN";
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
      return Cmd + DummyCRC + MessageEnd;
    }

    protected override bool AnalyzeReceiveMessage(string receivedMessage)
    {
      try
      {
        this.Status = receivedMessage.Substring(ReceiveStatusIndex, ReceiveStatusLength);
        this.receiveCRC = receivedMessage.Substring(receivedMessage.Length - ReceiveCRCReverseIndexOffset, ReceiveCRCLength);
        // The data field starts at index 6 and spans the message length minus 11 fixed characters.
        this.receivedValue = receivedMessage.Substring(ReceiveDataIndex, receivedMessage.Length - LengthExceptDataField);
        return true;
      }
      catch
      {
        return false;
      }
    }

    protected override bool ReshapeData(string receiveData)
    {
      bool hasError = false;
      try
      {
        // Entries are separated by ':' and each has the form name,key=value. For example, "P1,X=7"
        // stores P1 with type TypeTable["X"] and value "7", provided X is a TypeTable key.
        var paramList = receiveData.Split(':');
        foreach (var data in paramList)
        {
          // Empty pieces, such as those left by a leading, trailing or doubled ':', are skipped. A
          // non-empty piece without a comma fails the whole parse.
          if (data.Length > 0 && data.Contains(','))
          {
            var dataArray = data.Split(',');
            // Only the first two comma parts and the first two '=' parts are read; anything after
            // them is ignored.
            if(dataArray[1].Length > 0 && dataArray[1].Contains('='))
            {
              var valueArray = dataArray[1].Split('=');
              SharpParamType type;
              if (TypeTable.ContainsKey(valueArray[0]))
              {
                type = TypeTable[valueArray[0]];
              }
              else
              {
                hasError = true;
                break;
              }
              if (dataArray[0].Length > 0 && valueArray[1].Length > 0)
              {
                // Dictionary.Add throws on a repeated name, and the catch below turns that into
                // false.
                ReceivedParams.Add(dataArray[0], new SharpINParameterSet(dataArray[0], type, valueArray[1]));
              }
              else
              {
                hasError = true;
                break;
              }
            }
            else
            {
              hasError = true;
              break;
            }
          }
          else if (data.Length != 0)
          {
            hasError = true;
            break;
          }
        }
        if (hasError)
        {
          return false;
        }
        else
        {
          return true;
        }
      }
      catch
      {
        return false;
      }
    }
  }
}
