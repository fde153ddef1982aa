/*
 * Writes the detailed adjustment result through OutputFileCallback and, when the write succeeds,
 * hands over to a new FinalizeState. A failed write keeps this instance, and FinalizeExec shows a
 * failure dialog without trying the save again.
 */
using System;


namespace BRIVETEC.AdjustState
{
  class FileOutputState : BaseAdjustState
  {
    public FileOutputState()
    {
      IsDetailLogFileOutputEnable = true;
    }

    public override void Exec()
    {
      // There is no cancellation handler here, so an OperationCanceledException from
      // OutputFileCallback reaches the caller with CalcResult left at Calculating.
      if (CalcResult == StateResult.NotStarted)
      {
        CalcResult = StateResult.Calculating;

        AsyncShowLogsCallback(NoticeLevel.Info, new ShowMessages("Saving data in a file.", "調整結果の詳細をファイル出力します"));

        if (OutputFileCallback())
        {
          CalcResult = StateResult.Completed;
        }
        else
        {
          CalcResult = StateResult.ErrorOccured;
        }
      }
    }

    public override IAdjustState Transmit()
    {
      IAdjustState nextState;
      switch (CalcResult)
      {
        case StateResult.Completed:
          nextState = new FinalizeState();
          break;

        case StateResult.Canceled:
        case StateResult.ErrorOccured:
          nextState = this;
          break;
        default:
          throw new InvalidOperationException();
      }
      return nextState;
    }

    public override void FinalizeExec()
    {
      AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages(FailedText, "ログファイル出力に失敗したため、調整は完了していません"));
      IsDetailLogFileOutputEnable = false;
    }
  }
}
