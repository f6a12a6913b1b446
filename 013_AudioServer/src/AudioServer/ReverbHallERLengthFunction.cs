using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
  /// <summary>
  /// Knob for early-reflection length, limited to 50 to 100 with a default of 100. It uses its own
  /// three legend strings.
  /// </summary>
  internal class ReverbHallERLengthFunction : RealGenericFunction {
    // Default value for this parameter
    private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(100);

    /// <summary>
    /// Set before SetFunctions, so an UpdateHardware raised during set-up already has the block.
    /// </summary>
    private readonly ReverbHallProcessingBlock m_block;

    /// <summary>
    /// Construct the function and its
    /// associated assigner function.
    /// Called during start up.
    /// </summary>
    public ReverbHallERLengthFunction(string name, int regular, AssignerRegularity regularity,
                                int index, ReverbHallProcessingBlock block) :
      base(DefaultValue, 50.0, 100.0,
           double.NaN, double.NaN, false) {
      // Store references to block so we can call methods
      // on it later to update the DSP
      m_block = block;

      // Set up the function. This passes this into
      // the assigner- that pattern is similar across all the function types.
      SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index,
                                                   DisplayAs.CompThreshold,
                                                   new[] {"ERLn", "ERLength", "ER Length"},
                                                   this, noLabel: false),
                   new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                   new OffsetRelativeMasterSlaveGenericGrouping(this));
    }

    /// <summary>
    /// Function called when something changes.
    /// Forward to the processing block
    /// and let it decide what to do with 
    /// the new value- it will check if DSP is alive
    /// and update it if so.
    /// </summary>
    protected override void UpdateHardware() {
      ReverbHallProcessingBlock.Tracer.TraceEvent(TraceEventType.Verbose, 0,
                             "ReverbHallERLengthFunction: Update Hardware called with value {0}", CurrentRealValue);
      m_block.UpdateEarlyRLength();
    }
  }
}
