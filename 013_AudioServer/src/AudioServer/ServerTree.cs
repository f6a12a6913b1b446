/*
 * Builds a real-valued function whose base receives a shared 500 value object, 100 and 1000, and
 * NaN limits, then registers a meter-displayed knob assigner, snapshot storage over the given
 * names and master/slave grouping, all bound to this instance.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;


namespace AudioServer
{
  internal class ServerTree : RealGenericFunction
  {
    public ServerTree(
      string nameToken,
      AssignerRegularity reasonCount,
      int syncObjectLength,
      int activeKeywords,
      AutoSection activeNames)
      : base(
        windowCount,
        100d, 1000d,
        double.NaN, double.NaN, // unlimited
        false)
    {
      GenericAssignerFunction upperAssignerFunction = new KnobGenericAssignerFunction(
        nameToken,
        reasonCount,
        syncObjectLength,
        activeKeywords,
        DisplayAs.Meter,
        StandardLegends.MeterReleaseLegends,
        this,
        initialExclude: false);

      SetFunctions(
        upperAssignerFunction,
        new SnapshotStorageGenericStorage(this, activeNames),
        new LinkToMasterSlaveGenericGrouping(this));
    }

    /// <summary>
    /// Being static, it is initialized before the base constructor call reads it, and every
    /// instance shares the same object.
    /// </summary>
    private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(500d);

    /// <summary>
    /// Left empty, so this class adds no hardware step.
    /// </summary>
    protected override void UpdateHardware()
    {
    }
  }
}
