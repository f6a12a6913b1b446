/*
 * Publishes a primary Blacklight port's configured device type as an output-only function value.
 * It reads the value once at construction and again each time the driver raises
 * ConfiguredDeviceTypeChanged.
 */
using System;
using PRIRORA.Blacklight;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    internal class BlacklightControllerConfigurationFunction : OutputOnlyAssignerFunction
    {
        public BlacklightControllerConfigurationFunction(FunctionId functionId, PrimaryBlacklightPortDriver blacklightPortDriver)
            : base(functionId, DisplayAs.Blacklight, null)
        {
            PriroraAssert.Assert(functionId != null, "functionId != null");
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");

            m_blacklightPortDriver = blacklightPortDriver;
            // The driver's event now holds a reference to this function, so the function stays
            // reachable as long as the driver does, even though the creator keeps no reference.
            m_blacklightPortDriver.ConfiguredDeviceTypeChanged += EhBlacklightPortConfiguredDeviceTypeChanged;

            // Pushes the current state at once, so there is a value before the first change event.
            UpdateValueFromBlacklightPortDriver();
        }

        private void EhBlacklightPortConfiguredDeviceTypeChanged(object sender, EventArgs e)
        {
            UpdateValueFromBlacklightPortDriver();
        }

        private void UpdateValueFromBlacklightPortDriver()
        {
            var configuredDeviceType = m_blacklightPortDriver.ConfiguredDeviceType;
            // A missing type and Unknown are handled the same way. For example, Unknown skips the
            // send and only sets NotAvailableValueState.
            if (configuredDeviceType.HasValue && configuredDeviceType.Value != BlacklightDeviceType.Unknown)
            {
                SetOutputValidity(OutputValidity.Value, true);
                // The enum goes out as its integer value.
                SendToDisplays(new IntValueEventArgs((int) configuredDeviceType.Value));
                return;
            }

            // No value is sent on this path; only the validity changes.
            SetOutputValidity(OutputValidity.NotAvailableValueState, true);
        }

        private readonly PrimaryBlacklightPortDriver m_blacklightPortDriver;
    }
}
