namespace PRIRORA.Blacklight.GenericControl
{
    using BulkIO;
    using SolraLor.GenericControl;
    using NetworkTypes;
    using NetworkTypes.IODevice;
    using UtilsLib;

    /// <summary>
    /// Shows the detected device type on the displays, as opposed to the configured type. The value
    /// is always sent, even when the detection is unknown.
    /// </summary>
    internal class BlacklightDeviceTypeOutputOnlyAssignerFunction : OutputOnlyAssignerFunction
    {
        private readonly PrimaryBlacklightPortDriver _blacklightPortDriver;

        public BlacklightDeviceTypeOutputOnlyAssignerFunction(FunctionId functionId, PrimaryBlacklightPortDriver blacklightPortDriver)
            : base(functionId, DisplayAs.DisplayAsEnum)
        {
            PriroraAssert.Assert(functionId != null, "functionId != null");
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");

            _blacklightPortDriver = blacklightPortDriver;
            _blacklightPortDriver.DetectedDeviceTypeChanged += EventHandlerForDetectedDeviceTypeChanged;
            // Pushes the current detected type at construction so displays have a value before the
            // first change event.
            Resolve();
        }

        private void EventHandlerForDetectedDeviceTypeChanged(object sender, System.EventArgs eventArgs)
        {
            //In some cases the end user wishes to see the detected Blacklight device type rather than the configured type and therefore we must periodically advertise the detected type.
            Resolve();
        }

        private void Resolve()
        {
            // The enum is sent as its integer value, so display mappings depend on the enum's
            // numeric order.
            SendToDisplays(new IntValueEventArgs((int)_blacklightPortDriver.DetectedDeviceType));
        }
    }
}
