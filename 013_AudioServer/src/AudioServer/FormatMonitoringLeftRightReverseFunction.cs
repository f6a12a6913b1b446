/*
 * A boolean switch control, off by default, owned by a PluginTable. The constructor registers a
 * switch assigner with three legends, plain snapshot storage, and link-to master/slave grouping.
 * When the base class asks for a hardware update, the current bool value is traced and the owner's
 * SaveDirectory is called.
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
    /// A switch for reversing the left and right channels
    /// </summary>
    class FormatMonitoringLeftRightReverseFunction : BoolGenericFunction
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
        /// Three legend strings of increasing length, handed to the switch assigner.
        /// </summary>
        private static readonly string[] legends = new string[] { "Rev", "LR Rev", "LR Reverse" };

        /// <summary>
        /// Takes regularity before index, like the other switch control and unlike the knob
        /// controls. Callers must keep this order.
        /// </summary>
        public FormatMonitoringLeftRightReverseFunction(string name, AssignerRegularity regularity, int index, int offset, PluginTable owner)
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
        /// Only logs and triggers the owner. The value is not passed as an argument.
        /// </summary>
        protected override void UpdateHardware()
        {
            PluginTable.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "FormatMonitoringLeftRightReverseFunction: Update Hardware called with value {0}",
                        CurrentBoolValue);
            processingBlock.SaveDirectory();
        }
    }
}
