using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
  /// <summary>
  /// Represents the Mod Rate function
  /// </summary>
  class AddinLayout : RealGenericFunction
  {
    /// <summary>
    /// The knob starts at 0.8 and is limited to 0.01 to 10.0 by the base constructor.
    /// </summary>
    private static readonly RealValueEventArgs initialValue = new RealValueEventArgs(0.8);

    private ResourceStream m_Parent;

    public AddinLayout(string functionName, int deviceId, AssignerRegularity channelType, int instanceNumber, ResourceStream parent)
      : base(initialValue, 0.01, 10.0, Double.NaN, Double.NaN, false /*No discrete*/)
    {
      // Storage and grouping use factors, so linked rate knobs scale in proportion.
      SetFunctions(new KnobGenericAssignerFunction(functionName, channelType, deviceId, instanceNumber,
      /*Display as*/ DisplayAs.DisplayAsReal,
      /*Display as show (chars)*/StandardLegends.ModRateLegends,
      /*This function*/ this,
      /*Use title suffix*/ false,
      /*Scale type*/ScaleType.Linear,
      /*Minimum*/Double.NaN,
      /*Maximum*/Double.NaN),
      /*generic storage*/new FactorRealSnapshotStorageGenericStorage(this, (parent).AutoSection),
      /*generic grouping*/new FactorRelativeMasterSlaveGenericGrouping(this));
      m_Parent = parent;
    }

    protected override void UpdateHardware()
    {

      ResourceStream.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
        "ChorusGuitarModRateFunction: Update Hardware called with value {0}",
        CurrentRealValue);

      // There is no band index: the parent reads the rate from its own function.
      m_Parent.AttachToolbox();
    }
  }
}
