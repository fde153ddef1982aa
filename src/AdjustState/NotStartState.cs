/*
 * Idle state: Exec and FinalizeExec do nothing, and Transmit keeps returning the same instance.
 */
namespace BRIVETEC.AdjustState
{
  class NotStartState : BaseAdjustState
  {
    public NotStartState()
    {
      IsDetailLogFileOutputEnable = false;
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
    }
  }
}
