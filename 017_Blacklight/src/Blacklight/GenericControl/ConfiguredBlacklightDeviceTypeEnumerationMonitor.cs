/*
 * An output-only assigner function that reflects a primary port driver's configured device type on
 * displays. It checks the driver once during construction and again each time the driver raises
 * ConfiguredDeviceTypeChanged, so the output state follows the driver from creation on.
 */
using System;
using Options;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.Blacklight;

namespace Blacklight.GenericControl
{
    internal class ConfiguredBlacklightDeviceTypeEnumerationMonitor : OutputOnlyAssignerFunction
    {
        private readonly PrimaryBlacklightPortDriver blacklightPortDriver;

        public ConfiguredBlacklightDeviceTypeEnumerationMonitor(FunctionId functionId, PrimaryBlacklightPortDriver blacklightPortDriver)
            : base(functionId, DisplayAs.BlacklightDeviceTypeEnumeration)
        {
            PriroraAssert.Assert(functionId != null, "functionId != null");
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");

            this.blacklightPortDriver = blacklightPortDriver;

            // The driver's event keeps a reference to this handler, which keeps the monitor
            // reachable while the driver is, even when its creator discards the instance.
            this.blacklightPortDriver.ConfiguredDeviceTypeChanged += this.OnConfiguredDeviceTypeChanged;

            this.CheckForValidDeviceType();
        }

        private void OnConfiguredDeviceTypeChanged(object sender, EventArgs args)
        {
            this.CheckForValidDeviceType();
        }

        private void CheckForValidDeviceType()
        {
            BlacklightDeviceType? configuredDeviceType = this.blacklightPortDriver.ConfiguredDeviceType;

            // With a configured type present, validity becomes NotPermitted and the type is sent
            // as its integer enum value; with none, validity becomes NoError and no value is sent.
            if (configuredDeviceType != null)
            {
                this.SetOutputValidity(OutputValidity.NotPermitted);
                this.SendToDisplays(new IntValueEventArgs((int)configuredDeviceType));
            }
            else
            {
                this.SetOutputValidity(OutputValidity.NoError);
            }
        }
    }
}
