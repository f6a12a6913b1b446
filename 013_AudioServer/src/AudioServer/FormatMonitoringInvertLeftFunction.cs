/*
 * A boolean switch control, off by default, owned by a PluginTable rather than a StreamEventArgs
 * block. The constructor registers a switch assigner with a single legend, plain snapshot storage,
 * and link-to master/slave grouping. When the base class asks for a hardware update, the current
 * bool value is traced and the owner's ExitAddin is called.
 */
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.Utils;

namespace AudioServer
{
    /// <summary>
    /// A bool switch for inverting the left channel
    /// </summary>
    class FormatMonitoringInvertLeftFunction : BoolGenericFunction
    {
        /// <summary>
        /// Shared static default, so every instance starts switched off.
        /// </summary>
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        /// <summary>
        /// Kept only so UpdateHardware can call back into the owning PluginTable.
        /// </summary>
        private readonly PluginTable processingBlock;

        /// <summary>
        /// A single legend string handed to the switch assigner.
        /// </summary>
        private static readonly string[] legends = new string[] { "ØL" };

        /// <summary>
        /// The parameters come in the order name, regularity, index, offset. The real-valued
        /// controls take index before regularity, so callers must match this order.
        /// </summary>
        public FormatMonitoringInvertLeftFunction(string name, AssignerRegularity regularity, int index, int offset, PluginTable owner)
            : base(defaultValue, false)
        {
            processingBlock = owner;
           

            SetFunctions(
                        new SwitchGenericAssignerFunction(name,
                                                          regularity,
                                                          index,
                                                          offset,
                                                          legends,
                                                          this),
                        new SnapshotStorageGenericStorage(this, owner.AutoSection),
                        new LinkToMasterSlaveGenericGrouping(this)
                        );
        }

        /// <summary>
        /// Does not pass the value on. Any code that needs it must read it from this function.
        /// </summary>
        protected override void UpdateHardware()
        {
            PluginTable.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "FormatMonitoringInvertLeftFunction: Update Hardware called with value {0}",
                        CurrentBoolValue);
            processingBlock.ExitAddin();
        }
    }
}
