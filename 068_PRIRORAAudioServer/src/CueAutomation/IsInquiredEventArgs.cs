/*
 * Event data naming the regularity and automation section being asked about; both are set at
 * construction and read-only.
 */
namespace PRIRORA.AudioServer.CueAutomation
{
  using System;
  using NetworkTypes;

  public class IsInquiredEventArgs : EventArgs
  {
    public IsInquiredEventArgs(AssignerRegularity regularity, AutoSection autoSection)
    {
      Regularity = regularity;
      AutoSection = autoSection;
    }

    public AssignerRegularity Regularity { get; }

    public AutoSection AutoSection { get; }
  }
}
