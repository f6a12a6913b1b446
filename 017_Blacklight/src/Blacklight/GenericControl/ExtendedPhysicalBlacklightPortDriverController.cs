/*
 * Holds the controller types for blacklight ports. PrimaryBlacklightPortController extends the
 * base port controller with a MADI-on-blacklight controller and, when bridge devices are
 * supported, a bridge disabler. Its InitControl adds the port-mode functions, the device-type
 * monitors and a handler that applies each detected device type to the MADI controller.
 * SecondaryBlacklightPortController only completes base initialisation.
 * DetectedBlacklightDeviceTypeMonitor pushes the driver's detected type to displays.
 * MadiOnBlacklightDisabler clears bridged MADI devices and turns redundancy off when the
 * configured type changes while the port is in a bridge mode.
 */
using System;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice.DeviceCollection;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.GenericControl.Reporting;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    internal class DetectedBlacklightDeviceTypeMonitor : OutputOnlyAssignerFunction
    {
        private readonly PrimaryBlacklightPortDriver blacklightPortDriver;

        public DetectedBlacklightDeviceTypeMonitor(FunctionId functionId, PrimaryBlacklightPortDriver blacklightPortDriver)
            : base(functionId, DisplayAs.BlacklightDeviceTypeEnumeration)
        {
            PriroraAssert.Assert(functionId != null, "functionId != null");
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");

            this.blacklightPortDriver = blacklightPortDriver;

            this.blacklightPortDriver.DetectedDeviceTypeChanged += this.OnDetectedDeviceTypeChanged;

            // Sends the current detected type once, so displays receive a value before the first
            // change event.
            this.SendDetectedDeviceType();
        }

        private void OnDetectedDeviceTypeChanged(object sender, EventArgs args)
        {
            this.SendDetectedDeviceType();
        }

        private void SendDetectedDeviceType()
        {
            // The type is cast to int for IntValueEventArgs; unlike the configured-type monitor,
            // there is no null case and validity is never changed.
            this.SendToDisplays(new IntValueEventArgs((int)this.blacklightPortDriver.DetectedDeviceType));
        }
    }

    internal class MadiOnBlacklightDisabler
    {
        /// <summary>
        /// Copied once, when the type is first used, so later changes to the engine's connector
        /// list are not seen here.
        /// </summary>
        private static readonly int[] PortIndicesWithMadiOnBlacklightSupport = AudioEngine.RemoteMadiConnectorIndices.ToArray();

        private readonly PrimaryBlacklightPortDriver blacklightPortDriver;
        private readonly DeviceManager deviceManager;
        private readonly MadiOnBlacklightController madiOnBlacklightController;

        public MadiOnBlacklightDisabler(PrimaryBlacklightPortDriver blacklightPortDriver, DeviceManager deviceManager, MadiOnBlacklightController madiOnBlacklightController)
        {
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");
            PriroraAssert.Assert(deviceManager != null, "deviceManager != null");

            this.blacklightPortDriver = blacklightPortDriver;
            this.deviceManager = deviceManager;
            this.blacklightPortDriver.ConfiguredDeviceTypeChanged += this.OnConfiguredDeviceTypeChanged;
            this.madiOnBlacklightController = madiOnBlacklightController;
        }

        private void OnConfiguredDeviceTypeChanged(object sender, EventArgs args)
        {
            // The mode is read when the event fires, so a port already out of bridge mode skips
            // both the device clearing and the redundancy reset.
            if (!this.blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode.IsBridgeMode())
            {
                return;
            }

            this.DisableBridges(this.blacklightPortDriver.IndexInRange);
            // After clearing, each MADI port controller with redundancy enabled has it set to
            // false with Remote as the origin; controllers already false are left alone.
            foreach (var mpc in this.madiOnBlacklightController.AllMadiPortControllers)
            {
                if (mpc.RedundancyEnabledStateFunction.CurrentBoolValue.BoolValue)
                {
                    mpc.RedundancyEnabledStateFunction.SetValue(new BoolValueEventArgs(false), false, FunctionNewValueOrigin.Remote);
                }
            }
        }

        private void DisableBridges(int portIndex)
        {
            // Each port owns a block of eight connector positions. For portIndex 1,
            // Skip(8).Take(8) yields positions 8 to 15 of the list; a shorter list yields fewer
            // devices to clear, or none.
            foreach (int madiPortIndex in PortIndicesWithMadiOnBlacklightSupport.Skip(portIndex*8).Take(8))
            {
                this.deviceManager.ClearDevice(madiPortIndex, 0, RemovalPolicy.StandardRemove);
            }
        }
    }

    internal sealed class PrimaryBlacklightPortController : BlacklightPortController
    {
        private readonly MadiOnBlacklightController madiOnBlacklightController;

        public PrimaryBlacklightPortController(PrimaryBlacklightPortDriver blacklightPortDriver, DeviceManager deviceManager)
            : base(blacklightPortDriver)
        {
            PriroraAssert.Assert(blacklightPortDriver != null);
            PriroraAssert.Assert(deviceManager != null);

            this.madiOnBlacklightController = new MadiOnBlacklightController(blacklightPortDriver.MadiOnBlacklight, deviceManager);

            // The disabler is not stored; its subscription to the driver's event is what keeps it
            // working.
            if (Options.Options.SupportsBridgeDevices)
            {
                new MadiOnBlacklightDisabler(blacklightPortDriver, deviceManager, this.madiOnBlacklightController);
            }
        }

        public MadiOnBlacklightController MadiOnBlacklightController
        {
            get
            {
                PriroraAssert.Assert(madiOnBlacklightController != null);
                return madiOnBlacklightController;
            }
        }

        public override void InitControl()
        {
            // The order here is base functions, then the optional modes provider, then
            // HandleInitControlComplete, then the device-type monitors and the detected-type
            // handler.
            base.InitControl();

            PrimaryBlacklightPortDriver primaryBlacklightPortDriver = (PrimaryBlacklightPortDriver)this.BlacklightPortDriver;

            if (Options.Options.SupportsBridgeDevices)
            {
                primaryBlacklightPortDriver.SetBlacklightPortModesProvider(new BlacklightPortModeFunctionsProvider(this.FunctionIdBuilder, primaryBlacklightPortDriver));
            }

            this.BlacklightPortDriver.HandleInitControlComplete();

            new DetectedBlacklightDeviceTypeMonitor(this.FunctionIdBuilder.BuildFunctionId("BlacklightDeviceType"), primaryBlacklightPortDriver);
            new ConfiguredBlacklightDeviceTypeEnumerationMonitor(this.FunctionIdBuilder.BuildFunctionId("ConfiguredBlacklightDeviceType"), primaryBlacklightPortDriver);

            primaryBlacklightPortDriver.DetectedDeviceTypeChanged += this.OnDetectedDeviceTypeChanged;

            // Applies the currently detected type at once; the handler ignores its arguments, so
            // passing null for both is acceptable.
            this.OnDetectedDeviceTypeChanged(null, null);
        }

        private void OnDetectedDeviceTypeChanged(object sender, EventArgs eventArgs)
        {
            // The cast holds because the constructor accepts only a PrimaryBlacklightPortDriver.
            this.madiOnBlacklightController.ApplyDeviceType(((PrimaryBlacklightPortDriver)this.BlacklightPortDriver).DetectedDeviceType);
        }
    }

    internal class SecondaryBlacklightPortController : BlacklightPortController
    {
        public SecondaryBlacklightPortController(SecondaryBlacklightPortDriver blacklightPortDriver)
            : base(blacklightPortDriver)
        {
        }

        public override void InitControl()
        {
            base.InitControl();
            // Secondary ports add no functions of their own and go straight to
            // HandleInitControlComplete after base setup.
            this.BlacklightPortDriver.HandleInitControlComplete();
        }
    }
}
