/*
 * A boolean switch function labelled "Mute" or "LFE Mute" that shares one NetworkSet for two jobs:
 * it stores its snapshots through that set's AllocateNetwork, and every value change calls the
 * set's LoadProcess in UpdateHardware. It also links to master/slave grouping and shows a yellow
 * base colour.
 */
namespace AudioServer
{
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  internal class FileInfo : BoolGenericFunction
  {
    #region Static Fields

    private static readonly string[] childOptions = { "Mute", "LFE Mute" };

    #endregion

    #region Fields

    private readonly NetworkSet lineMap;

    #endregion

    #region Constructors and Destructors

    public FileInfo(
      string configTrailer,
      AssignerRegularity regularity,
      int driveId,
      int boxHandle,
      NetworkSet valueIndex)
      : base(BoolValueEventArgs.False, false)
    {
      // This must be assigned before SetFunctions, because the snapshot storage below reads
      // lineMap.AllocateNetwork while it is being built.
      this.lineMap = valueIndex;

      this.SetFunctions(
        new SwitchGenericAssignerFunction(
          configTrailer,
          regularity,
          driveId,
          boxHandle,
          childOptions,
          this),
        new SnapshotStorageGenericStorage(this, this.lineMap.AllocateNetwork),
        new LinkToMasterSlaveGenericGrouping(this));
      this.GenericAssignerFunction.SetBaseColour(LedColourType.Yellow);
    }

    #endregion

    #region Methods

    protected override void UpdateHardware()
    {
      this.lineMap.LoadProcess();
    }

    #endregion
  }
}
