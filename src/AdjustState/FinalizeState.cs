/*
 * Terminal success state, created already Completed with IsAdjustCompleted set. Exec does nothing,
 * Transmit keeps returning itself, and FinalizeExec shows the success dialog and log line.
 */
namespace BRIVETEC.AdjustState
{
  class FinalizeState : BaseAdjustState
  {
    internal FinalizeState()
    {
      CalcResult = StateResult.Completed;
      IsAdjustCompleted = true;
      IsDetailLogFileOutputEnable = true;
    }

    public override void Exec()
    {
    }

    public override IAdjustState Transmit()
    {
      return this;
    }

    public override void FinalizeExec()
    {
      AsyncShowLogsCallback(NoticeLevel.DialogOK, new ShowMessages(CompletedText, "調整：正常完了　チェック：全てOK　終了処理：正常完了"));
      AsyncShowLogsCallback(NoticeLevel.Info, new ShowMessages(CompletedText, "調整：正常完了　チェック：全てOK　終了処理：正常完了"));
      IsDetailLogFileOutputEnable = false;
    }
  }
}
