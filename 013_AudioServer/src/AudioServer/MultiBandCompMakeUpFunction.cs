/*
 * Holds the make-up gain setting for one band of the multi-band compressor, with a default of 0,
 * and passes each change to the block that owns it. The constructor wires up a knob assigner,
 * snapshot storage in the block's AutoSection, and master/slave grouping. When the value changes,
 * UpdateHardware traces it and asks the block to recompute the DSP make-up gain for this band.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
  internal class MultiBandCompMakeUpFunction : RealGenericFunction {
    // Default value for this parameter
    private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);

    private readonly MultiBandCompProcessingBlock m_block;
    private readonly int m_band;

    public MultiBandCompMakeUpFunction(string name, int regular, AssignerRegularity regularity, int index,
                                    int band, MultiBandCompProcessingBlock block) :
      base(DefaultValue, -6.0, 36.0,
           double.NaN, double.NaN, false) {
      m_block = block;
      m_band = band;

      SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index,
                                                   DisplayAs.MultiBandCompMakeUp,
                                                   StandardLegends.DynMakeUpGainLegends,
                                                   this, noLabel: false),
                   new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                   new OffsetRelativeMasterSlaveGenericGrouping(this));
    }

    protected override void UpdateHardware() {
      MultiBandCompProcessingBlock.Tracer.TraceEvent(TraceEventType.Verbose, 0,
                             "MultiBandCompMakeUpFunction: UpdateHardware(m_band={0}) called with value {1}",
                             m_band, CurrentRealValue);
      // The block does not receive the value here. It reads it from its own
      // m_makeUpFunctions[m_band], so m_band must equal the array slot where the block stored this
      // instance.
      m_block.UpdateMakeUp(m_band);
    }
  }
}
