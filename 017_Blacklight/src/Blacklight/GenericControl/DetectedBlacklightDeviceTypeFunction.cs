/*
 * Publishes a primary port driver's detected device type as an integer output-only function value.
 * The value is sent at construction and again on each DetectedDeviceTypeChanged event.
 */
using System;
using PRIRORA.Blacklight;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// Exposes the detected device type of blacklight devices.
    /// </summary>
    internal class DetectedBlacklightDeviceTypeFunction : OutputOnlyAssignerFunction
    {
        public DetectedBlacklightDeviceTypeFunction(FunctionId functionId, PrimaryBlacklightPortDriver blacklightPortDriver)
            : base(functionId, DisplayAs.Blacklight, null)
        {
            PriroraAssert.Assert(functionId != null, "functionId != null");
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");

            m_blacklightPortDriver = blacklightPortDriver;
            // The subscription keeps this function reachable through the driver, so the creator
            // need not hold it.
            m_blacklightPortDriver.DetectedDeviceTypeChanged += EhBlacklightPortDriverDetectedDeviceTypeChanged;

            UpdateValueFromBlacklightPortDriver();
        }

        private void EhBlacklightPortDriverDetectedDeviceTypeChanged(object sender, EventArgs e)
        {
            UpdateValueFromBlacklightPortDriver();
        }

        private void UpdateValueFromBlacklightPortDriver()
        {
            // Unlike the configured-type function, this sends every value, Unknown included, and
            // never sets the output validity.
            SendToDisplays(new IntValueEventArgs((int)m_blacklightPortDriver.DetectedDeviceType));
        }

        private readonly PrimaryBlacklightPortDriver m_blacklightPortDriver;
    }
}
