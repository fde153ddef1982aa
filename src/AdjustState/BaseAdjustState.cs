/*
 * Common base for every adjustment step. It holds each instance's result and flags, plus the
 * static callbacks that all subclasses share for messages, file output and system state changes.
 */
using System;


namespace BRIVETEC.AdjustState
{
  abstract class BaseAdjustState : IAdjustState
  {
    public bool IsDetailLogFileOutputEnable { get; protected set; }

    public bool IsAdjustCompleted { get; protected set; }
    public StateResult CalcResult { get; protected set; }
    protected string CompletedText = "Adjustment completed.";
    protected string FailedText = "Adjustment failed. Please try again." + Environment.NewLine + "If it fails repeatedly, contact the help desk.";

    /// <summary>
    /// These are static, so one assignment serves every state class; each must be set before a
    /// state that invokes it runs.
    /// </summary>
    public static Action<ApplicationState> SetSystemStateCallback { protected get; set; }
    public static bool IsFileOutputEnable { protected get; set; }
    public static Action<NoticeLevel, ShowMessages> AsyncShowLogsCallback { protected get; set; }
    public static Func<bool> OutputFileCallback { protected get; set; }

    public BaseAdjustState()
    {
      CalcResult = StateResult.NotStarted;
      IsAdjustCompleted = false;
      IsDetailLogFileOutputEnable = false;
    }

    public abstract void Exec();
    public abstract IAdjustState Transmit();
    public abstract void FinalizeExec();

    /// <summary>
    /// Canceled and ErrorOccured become InternalError, and Completed plus the three user-facing
    /// error results become Connected; NotStarted or Calculating throw.
    /// </summary>
    public void SetSystemStateByResult()
    {
      switch (CalcResult)
      {
        case StateResult.Canceled:
        case StateResult.ErrorOccured:
          SetSystemStateCallback(ApplicationState.InternalError);
          break;

        case StateResult.Completed:
        case StateResult.FileCreateTestError:
        case StateResult.MasterSlaveSettingCheckError:
        case StateResult.PasswordAuthCanceled:
          SetSystemStateCallback(ApplicationState.Connected);
          break;

        default:
          throw new InvalidOperationException();
      }
    }
  }
}
