/*
 * Is an output-only function that shows a primary Blacklight port's configured device type as an
 * enum value. It resolves once on construction and again on each ConfiguredDeviceTypeChanged event
 * from the driver.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using BulkIO;
    using SolraLor.GenericControl;
    using NetworkTypes;
    using NetworkTypes.IODevice;
    using UtilsLib;

    internal class ConfiguredBlacklightDeviceTypeOutputOnlyAssignerFunction : OutputOnlyAssignerFunction
    {
        private readonly PrimaryBlacklightPortDriver _blacklightPortDriver;

        public ConfiguredBlacklightDeviceTypeOutputOnlyAssignerFunction(FunctionId functionId, PrimaryBlacklightPortDriver blacklightPortDriver)
            : base(functionId, DisplayAs.DisplayAsEnum)
        {
            PriroraAssert.Assert(functionId != null, "functionId != null");
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");

            _blacklightPortDriver = blacklightPortDriver;
            // Subscribed before the first Resolve, so every change after construction is also
            // shown.
            _blacklightPortDriver.ConfiguredDeviceTypeChanged += EventHandlerForConfiguredDeviceTypeChanged;
            Resolve();
        }

        private void EventHandlerForConfiguredDeviceTypeChanged(object sender, System.EventArgs eventArgs)
        {
            Resolve();
        }

        private void Resolve()
        {
            BlacklightDeviceType? blacklightDeviceType = _blacklightPortDriver.ConfiguredDeviceType;
            // A null type or BlacklightDeviceType.None marks the output invalid and sends nothing
            // to displays. Any other value marks the output valid before its integer value is
            // sent.
            if (blacklightDeviceType.HasValue && blacklightDeviceType != BlacklightDeviceType.None)
            {
                SetOutputValidity(OutputValidity.OutputValid, true);
                SendToDisplays(new IntValueEventArgs((int)blacklightDeviceType));
            }
            else
            {
                SetOutputValidity(OutputValidity.OutputInvalid, true);
            }
        }
    }
}
