/*
 * Defines an on/off switch that defaults to false and sends its hardware updates to a
 * TeltanexManager owner. The constructor stores the owner. It then gives SetFunctions a switch
 * assigner with three legends, plain rather than offset snapshot storage in the owner's
 * AutoSection, and link-style master/slave grouping, which suits a boolean value.
 */
namespace AudioServer
{
    using System.Diagnostics;

    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class ControlEventArgs : BoolGenericFunction
    {
        private static readonly string[] legends =
        {
            "Rev",
            "LR Rev",
            "LR Reverse",
        };

        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        private readonly TeltanexManager owner;

        public ControlEventArgs(
            string name,
            AssignerRegularity regularity,
            int stripIndex,
            int controlIndex,
            TeltanexManager owner)
            : base(defaultValue, false)
        {
            this.owner = owner;
            this.SetFunctions(
                new SwitchGenericAssignerFunction(
                    name,
                    regularity,
                    stripIndex,
                    controlIndex,
                    legends,
                    this),
                new SnapshotStorageGenericStorage(
                    this,
                    owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Logs the current bool value at Verbose level through the owner type's static trace
        /// source, then calls EditConfig on this function's own owner instance.
        /// </summary>
        protected override void UpdateHardware()
        {
            TeltanexManager.rootFont.TraceEvent(
                TraceEventType.Verbose,
                0,
                "FormatMonitoringLeftRightReverseFunction: Update Hardware called with value {0}",
                this.CurrentBoolValue);

            this.owner.EditConfig();
        }
    }
}
