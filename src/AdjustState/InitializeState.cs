/*
 * Runs the pre-preparation callback and maps its result to separate StateResult values, so a
 * failed file write test or a master-slave setting problem stays distinct from other errors. On
 * completion, Transmit chooses password authentication or preparation according to Config, and
 * every error result keeps this instance. FinalizeExec only shows a dialog matched to the result
 * and writes no output file.
 */
using System;


namespace BRIVETEC.AdjustState
{
  class InitializeState : BaseAdjustState
  {
    public static Func<PrePrepareResult> PrePrepareCallback { private get; set; }


    public override void Exec()
    {
      try
      {
        if (CalcResult == StateResult.NotStarted)
        {
          CalcResult = StateResult.Calculating;
          var result = PrePrepareCallback();
          // Any PrePrepareResult other than the three checked here ends in ErrorOccured.
          if (result == PrePrepareResult.OK)
          {
            CalcResult = StateResult.Completed;
          }
          else if (result == PrePrepareResult.FileCreationError)
          {
            // Kept apart from ErrorOccured because SetSystemStateByResult maps FileCreateTestError
            // and MasterSlaveSettingCheckError to Connected, while ErrorOccured goes to
            // InternalError.
            CalcResult = StateResult.FileCreateTestError;
          }
          else if (result == PrePrepareResult.MSSettingCheckError)
          {
            CalcResult = StateResult.MasterSlaveSettingCheckError;
          }
          else
          {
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
          // With password authentication enabled the flow is PasswordAuthState then PrepareState;
          // otherwise it goes straight to PrepareState.
          if (Config.PasswordAuthenticationEnable)
          {
            nextState = new PasswordAuthState();
          }
          else
          {
            nextState = new PrepareState();
          }
          break;
        case StateResult.FileCreateTestError:
        case StateResult.MasterSlaveSettingCheckError:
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
      if (CalcResult == StateResult.FileCreateTestError)
      {
        AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages("Can not create log file. " + Environment.NewLine + "This application must be saved and executed from writable folder.", "ファイル書き込み確認エラー：ログファイルが出力できません。" + Environment.NewLine + "出力先にファイル書き込み可能なフォルダを指定してください"));
      }
      else if (CalcResult == StateResult.MasterSlaveSettingCheckError)
      {
        AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages("Disable the master-slave function before the adjustment by this application.", "マスタースレーブ設定エラー：" + Environment.NewLine + "調整中はマスタースレーブ機能をOFFにしてください"));
      }
      else
      {
        // Canceled and ErrorOccured share FailedText and differ only in the second message.
        if (CalcResult == StateResult.Canceled)
        {
          AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages(FailedText, "調整途中で中断されたため、調整は正常に完了していません"));
        }
        else
        {
          AsyncShowLogsCallback(NoticeLevel.DialogNG, new ShowMessages(FailedText, "エラーの発生により、調整は正常に完了していません"));
        }
      }
    }
  }
}
