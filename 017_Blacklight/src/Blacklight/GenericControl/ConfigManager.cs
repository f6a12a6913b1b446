/*
 * Publishes a primary port driver's detected device type as an enum display value. It pushes the
 * value once at construction and again on each DetectedDeviceTypeChanged event.
 */
using PRIRORA.Blacklight;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using System;

namespace Blacklight.GenericControl
{
    class ConfigManager : OutputOnlyAssignerFunction
    {
        readonly PrimaryBlacklightPortDriver driver;

        public ConfigManager(FunctionId functionId, PrimaryBlacklightPortDriver device) : base(functionId, DisplayAs.Enum, null)
        {
            driver = device;
            driver.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;
            // The initial push makes the display show the current type before any change event
            // fires.
            UpdateDisplays();
        }

        void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
        {
            UpdateDisplays();
        }

        private void UpdateDisplays()
        {
            SendToDisplays(new IntValueEventArgs((int)driver.DetectedDeviceType));
        }
    }
}
