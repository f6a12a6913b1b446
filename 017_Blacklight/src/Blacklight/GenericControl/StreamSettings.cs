/*
 * Publishes a primary driver's configured device type as an enum display. It marks the output
 * Invalid while no type is configured and refreshes on each ConfiguredDeviceTypeChanged event.
 */
using PRIRORA.Blacklight;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using System;

namespace Blacklight.GenericControl
{
    class StreamSettings : OutputOnlyAssignerFunction
    {
        readonly PrimaryBlacklightPortDriver driver;

        public StreamSettings(FunctionId functionId, PrimaryBlacklightPortDriver device) : base(functionId, DisplayAs.Enum, null)
        {
            driver = device;
            driver.ConfiguredDeviceTypeChanged += OnConfiguredDeviceTypeChanged;
            UpdateDisplays();
        }

        void OnConfiguredDeviceTypeChanged(object sender, EventArgs e)
        {
            UpdateDisplays();
        }

        private void UpdateDisplays()
        {
            var btlType = driver.ConfiguredDeviceType;
            // A configured type may be absent, so validity is set on every update as well as the
            // value.
            if (btlType.HasValue)
            {
                // Validity is set before the value is sent. This way a display moving from Invalid
                // to Valid receives the new value in a valid state.
                SetOutputValidity(OutputValidity.Valid, true);
                SendToDisplays(new IntValueEventArgs((int)btlType.Value));
            }
            else
            {
                SetOutputValidity(OutputValidity.Invalid, true);
            }
        }
    }
}
