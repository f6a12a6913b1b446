using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
  /// <summary>
  /// Knob for the reverb degen amount, from 0 to 100 with a default of 50. It shows on the
  /// compressor-threshold display type.
  /// </summary>
  internal class ReverbDegenAmountFunction : RealGenericFunction {
    // Default value for this parameter
    private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(50);

    /// <summary>
    /// Set after SetFunctions in the constructor, so UpdateHardware must not run during
    /// SetFunctions or it would find m_block null.
    /// </summary>
    private readonly ReverbDegenProcessingBlock m_block;

    /// <summary>
    /// Construct the function
    /// and its associated assigner function.
    /// Called when starting up.
    /// </summary>
    public ReverbDegenAmountFunction(string name, int regular, AssignerRegularity regularity,
                               int index, ReverbDegenProcessingBlock block) :
      base(DefaultValue, 0.0, 100.0,
           double.NaN, double.NaN, false) {
      // Set the function and its assigner function up.
      SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index,
                                                   DisplayAs.CompThreshold,
                                                   StandardLegends.FxAmountLegends,
                                                   this, noLabel: false),
                   new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                   new OffsetRelativeMasterSlaveGenericGrouping(this));

      // Store references to block so we can call methods
      // on it later to update the DSP
      m_block = block;
    }

    /// <summary>
    /// This function is called when
    /// something changes.
    /// Tell the processing block
    /// and let it decide whether to update
    /// its DSP object to actually affect
    /// the change.
    /// </summary>
    protected override void UpdateHardware() {
      // The block decides whether the DSP is written.
      ReverbDegenProcessingBlock.Tracer.TraceEvent(TraceEventType.Verbose, 0,
                             "ReverbDegenAmountFunction: Update Hardware called with value {0}", CurrentRealValue);
      m_block.UpdateDegenAmount();
    }
  }
}
