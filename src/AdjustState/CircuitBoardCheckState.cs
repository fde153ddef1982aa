/*
 * Runs the circuit board check through a single callback and picks which adjustment state follows.
 * It has no constructor, so IsDetailLogFileOutputEnable stays false from the base. Even so,
 * FinalizeExec still tries to save partial output and shows a cancel or an error dialog.
 */
using System;

namespace BRIVETEC.AdjustState
{
  class CircuitBoardCheckState : BaseAdjustState
  {
    public static Func<bool> CircuitBoardCheckCallback { private get; set; }


    public override void Exec()
    {
      try
      {
        if (CalcResult == StateResult.NotStarted)
        {
          CalcResult = StateResult.Calculating;
          if (CircuitBoardCheckCallback())
            CalcResult = StateResult.Completed;
          else
            CalcResult = StateResult.ErrorOccured;
        }
      }
      catch (OperationCanceledException)
      {
        // Kept apart from ErrorOccured so that FinalizeExec can choose the interruption message
        // instead of the start-failure one.
        CalcResult = StateResult.Canceled;
        SetSystemStateCallback(ApplicationState.Stopping);
      }
    }

    public override void FinalizeExec()
    {
      AsyncShowLogsCallback(NoticeLevel.Info, new ShowMessages("Saving data in a file.", "調整が完了しなかったため、調整結果の途中経過をファイル出力します"));
      if (!OutputFileCallback())
        AsyncShowLogsCallback(NoticeLevel.Error, new ShowMessages("Failed to save log file.", "結果ファイルの出力に失敗しました"));
      if (CalcResult == StateResult.Canceled)
      {
        AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages(FailedText, "調整途中で中断されたため、調整は正常に完了していません"));
      }
      else
      {
        AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages(FailedText, "調整は正常に開始できませんでした"));
      }
      IsDetailLogFileOutputEnable = false;
    }

    public override IAdjustState Transmit()
    {
      IAdjustState nextState;
      switch (CalcResult)
      {
        case StateResult.Completed:
          // Config.SelectedConfig decides the next state: no1Config goes to AdjustingState, and
          // every other value goes to NewAdjustingState.
          if (Config.SelectedConfig == SelectConfig.no1Config)
          {
            nextState = new AdjustingState();
          }
          else
          {
            nextState = new NewAdjustingState();
          }
          break;
        case StateResult.Canceled:
        case StateResult.ErrorOccured:
          nextState = this;
          break;
        default:
          // Also hit if Transmit runs before Exec has finished.
          throw new InvalidOperationException();
      }
      return nextState;
    }
  }
}
