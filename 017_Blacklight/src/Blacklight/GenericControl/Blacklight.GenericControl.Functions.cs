/*
 * Two output-only functions that show a primary port driver's device type on displays as an
 * integer. Each subscribes to its driver's change event in the constructor and pushes the current
 * value at once, so displays are filled before the first change. EditorToken follows the
 * configured type and also sets validity, while ServerQueue follows the detected type and sends it
 * unconditionally.
 */
namespace Blacklight.GenericControl
{
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;

    using static PRIRORA.UtilsLib.PriroraAssert;

    internal class EditorToken : OutputOnlyAssignerFunction
    {
        private readonly PrimaryBlacklightPortDriver blacklightPortDriver;

        public EditorToken(FunctionId functionId, PrimaryBlacklightPortDriver blacklightPortDriver) :
                base(functionId, DisplayAs.Default, null)
        {
            Assert(functionId != null, "functionId != null");
            Assert(blacklightPortDriver != null, "blacklightPortDriver != null");
            this.blacklightPortDriver = blacklightPortDriver;
            blacklightPortDriver.ConfiguredDeviceTypeChanged += this.OnConfiguredDeviceTypeChanged;
            this.UpdateOutput();
        }

        private void OnConfiguredDeviceTypeChanged(object sender, System.EventArgs e)
        {
            this.UpdateOutput();
        }

        /// <summary>
        /// Called both from the constructor and on every change event, so it reads the driver
        /// afresh each time rather than caching the type.
        /// </summary>
        private void UpdateOutput()
        {
            var configuredDeviceType = this.blacklightPortDriver.ConfiguredDeviceType;
            // A missing configured type or None counts as unknown: validity becomes Unknown and no
            // new value is sent.
            if (configuredDeviceType.HasValue && configuredDeviceType != BlacklightDeviceType.None)
            {
                this.SetOutputValidity(OutputValidity.Valid, true);
                this.SendToDisplays(new IntValueEventArgs((int)configuredDeviceType.Value));
            }
            else
            {
                this.SetOutputValidity(OutputValidity.Unknown, true);
            }
        }
    }

    internal class ServerQueue : OutputOnlyAssignerFunction
    {
        private readonly PrimaryBlacklightPortDriver blacklightPortDriver;

        public ServerQueue(FunctionId functionId, PrimaryBlacklightPortDriver blacklightPortDriver) :
                base(functionId, DisplayAs.Default, null)
        {
            Assert(functionId != null, "functionId != null");
            Assert(blacklightPortDriver != null, "blacklightPortDriver != null");
            this.blacklightPortDriver = blacklightPortDriver;
            blacklightPortDriver.DetectedDeviceTypeChanged += this.OnDetectedDeviceTypeChanged;
            this.UpdateOutput();
        }

        private void OnDetectedDeviceTypeChanged(object sender, System.EventArgs e)
        {
            this.UpdateOutput();
        }

        private void UpdateOutput()
        {
            // Unlike EditorToken, validity is never changed here and the detected type is sent as
            // its integer with no check.
            this.SendToDisplays(new IntValueEventArgs((int)this.blacklightPortDriver.DetectedDeviceType));
        }
    }
}
