namespace BRIVETEC.AdjustState
{
  /// <summary>
  /// One adjustment step: Exec does the work, Transmit picks the next state, FinalizeExec reports
  /// the end.
  /// </summary>
  interface IAdjustState
  {
    void Exec();

    IAdjustState Transmit();

    void FinalizeExec();
  }
}
