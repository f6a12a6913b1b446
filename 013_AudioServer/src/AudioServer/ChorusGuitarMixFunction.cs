using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
  /// <summary>
  /// Represents the Mix function
  /// </summary>
  class ChorusGuitarMixFunction : RealGenericFunction
  {
    private ResourceStream m_Parent;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="functionName">The function name passed to XML</param>
    /// <param name="deviceId">The device id as the function name needs to be unique per device</param>
    /// <param name="channelType">Typically front/back/middle etc. used by the database drivers</param>
    /// <param name="instanceNumber">In the case where there is more than one hardware instance</param>
    /// <param name="parent">Pass in the parent block</param>
    public ChorusGuitarMixFunction(string functionName, int deviceId, AssignerRegularity channelType, int instanceNumber, ResourceStream parent)
      : base(initialValue, 0.0, 100.0, Double.NaN, Double.NaN, false /*No discrete*/)
    {
      m_Parent = parent;
      // Storage and grouping use offsets, so linked mix knobs move by the same amount rather than
      // in proportion.
      SetFunctions(new KnobGenericAssignerFunction(functionName, channelType, deviceId, instanceNumber,
      /*Display as*/DisplayAs.DisplayAsPercent,
      /*Display as show (chars)*/StandardLegends.FxMixLegends,
      /*This function*/this),
      /*generic storage*/new OffsetRealSnapshotStorageGenericStorage(this, (parent).AutoSection),
      /*generic grouping*/new OffsetRelativeMasterSlaveGenericGrouping(this));
    }

    /// <summary>
    /// 0.5 * 200.0 gives 100, which is the top of the 0 to 100 range, so the mix starts fully wet.
    /// </summary>
    private static readonly RealValueEventArgs initialValue = new RealValueEventArgs(0.5 * 200.0);

    protected override void UpdateHardware()
    {
      ResourceStream.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
        "ChorusGuitarMixFunction: Update Hardware called with value {0}",
        CurrentRealValue);
      // The parent reads the current value from its own function and scales it.
      m_Parent.RebuildPartition();
    }
  }
}
