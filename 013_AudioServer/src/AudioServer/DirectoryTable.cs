/*
 * Exposes an ambisonics decoder output-target setting as an enum generic function limited to Lab
 * and Stereo, with Lab as the starting value. The constructor wires in an assigner that uses the
 * names below, snapshot storage in the editor's AutoSection, and master/slave grouping. Hardware
 * updates are handed to the DialogEditor's AddDirectory.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Tracer = PRIRORA.DebugTracerLib.DebugTracerLib;

namespace AudioServer
{
  class DirectoryTable : EnumGenericFunction<AmbisonicsDecoderOutputTarget>
  {
    public static readonly EnumValueEventArgs<AmbisonicsDecoderOutputTarget> currentCancel =
      new EnumValueEventArgs<AmbisonicsDecoderOutputTarget>(
        AmbisonicsDecoderOutputTarget.Lab);

    private readonly DialogEditor wrapperLength;

    /// <summary>
    /// Alternative names of different lengths for this setting, handed to the assigner function.
    /// </summary>
    internal static readonly string[] urlList =
    {
      "Out", "Out Target",
      "Output Target"
    };

    public static readonly AmbisonicsDecoderOutputTarget[] childData =
    {
      AmbisonicsDecoderOutputTarget.Lab,
      AmbisonicsDecoderOutputTarget.Stereo
    };

    public DirectoryTable(string queryHeader, AssignerRegularity currentKeywords,
      int firstUserData, int timerMap,
      DialogEditor nodeLength)
      : base(currentCancel, childData, false)
    {
      // This must be set before SetFunctions, because the snapshot storage reads
      // wrapperLength.AutoSection.
      this.wrapperLength = nodeLength;
      SetFunctions(
        new EnumGenericAssignerFunction<AmbisonicsDecoderOutputTarget>(queryHeader,
          currentKeywords,
          firstUserData, timerMap,
          urlList, this, DisplayAs.AmbisonicsOutputTarget),
        new SnapshotStorageGenericStorage(this, wrapperLength.AutoSection),
        new LinkToMasterSlaveGenericGrouping(this));
    }

    protected override void UpdateHardware()
    {
      wrapperLength.AddDirectory();
    }
  }
}
