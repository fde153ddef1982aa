/*
 * Runs password authentication through a callback before preparation begins. A Cancel result
 * becomes PasswordAuthCanceled, which SetSystemStateByResult maps to Connected. An
 * OperationCanceledException becomes Canceled instead, which maps to InternalError. OK moves to a
 * new PrepareState, and every other result keeps this instance.
 */
using System;


namespace BRIVETEC.AdjustState
{
  class PasswordAuthState : BaseAdjustState
  {
    public static Func<PasswordAuthResult> PasswordAuthCallback { private get; set; }


    public override void Exec()
    {
      try
      {
        if (CalcResult == StateResult.NotStarted)
        {
          CalcResult = StateResult.Calculating;
          var result = PasswordAuthCallback();
          if (result == PasswordAuthResult.OK)
          {
            CalcResult = StateResult.Completed;
          }
          else if (result == PasswordAuthResult.Cancel)
          {
            CalcResult = StateResult.PasswordAuthCanceled;
          }
          else
          {
            // Any PasswordAuthResult other than OK and Cancel is treated as an error.
            CalcResult = StateResult.ErrorOccured;
          }
        }
      }
      catch (OperationCanceledException)
      {
        CalcResult = StateResult.Canceled;
        SetSystemStateCallback(ApplicationState.Stopping);
      }
    }

    public override IAdjustState Transmit()
    {
      IAdjustState nextState;
      switch (CalcResult)
      {
        case StateResult.Completed:
          nextState = new PrepareState();
          break;

        // Canceled is listed here, as in the other states, so a cancelled run stays here instead
        // of throwing.
        case StateResult.Canceled:
        case StateResult.ErrorOccured:
        case StateResult.PasswordAuthCanceled:
          nextState = this;
          break;

        default:
          throw new InvalidOperationException();
      }
      return nextState;
    }

    public override void FinalizeExec()
    {
      // No file is written here. A plain Canceled result falls into the else branch and gets the
      // same message as an error.
      if (CalcResult == StateResult.PasswordAuthCanceled)
      {
        AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages("Adjustment is not started due to password authentication failure.", "パスワード認証がキャンセルされたため、調整は開始されませんでした"));
      }
      else
      {
        AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages(FailedText, "パスワード取得失敗により、調整は開始されませんでした"));
      }
    }
  }
}
