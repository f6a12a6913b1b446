/*
 * Reacts to configured-device-type changes on one primary port driver, but only while the
 * configured port mode is a bridge mode. In that case it clears that port's remote MADI devices
 * and turns off redundancy on every MADI port that has it on. The constructor stores the driver,
 * the device manager and the MADI controller, then subscribes UpdateState to the driver event.
 * EditorDesigner creates it only when bridge devices are supported.
 */
using System;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    internal class RegistryScope
    {
        /// <summary>
        /// Each port controller owns a block of this many consecutive entries in
        /// RemoteMadiConnectorIndices.
        /// </summary>
        private const int NumRemoteMadiConnectorsPerSlot = 8;

        /// <summary>
        /// Copied once when the type is first used, so later changes to the engine's sequence are
        /// not seen.
        /// </summary>
        private static readonly int[] RemoteMadiConnectorIndices = AudioEngine.RemoteMadiConnectorIndices.ToArray();

        private readonly PrimaryBlacklightPortDriver _pmaBlacklightPortDriver;
        private readonly DeviceManager _deviceManager;
        private readonly MadiOnBlacklightController _madiOnBlacklightController;

        public RegistryScope(PrimaryBlacklightPortDriver pmaBlacklightPortDriver,
                            DeviceManager deviceManager,
                            MadiOnBlacklightController madiOnBlacklightController)
        {
            PriroraAssert.Assert(pmaBlacklightPortDriver != null, "blacklightPortDriver != null");
            PriroraAssert.Assert(deviceManager != null, "deviceManager != null");

            _pmaBlacklightPortDriver = pmaBlacklightPortDriver;
            _deviceManager = deviceManager;
            _madiOnBlacklightController = madiOnBlacklightController;

            _pmaBlacklightPortDriver.ConfiguredDeviceTypeChanged += UpdateState;
        }

        private void UpdateState(object sender, EventArgs e)
        {
            if (!_pmaBlacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode.IsBridgeMode())
            {
                return;
            }

            // Devices are cleared before redundancy is switched off on the MADI ports.
            ClearOwnDevices(_pmaBlacklightPortDriver.IndexInRange);

            foreach (MadiPortController madiPortController in _madiOnBlacklightController.AllMadiPortControllers)
            {
                // Ports already off are skipped, so only enabled ones receive a new value.
                if (!madiPortController.RedundancyEnabledStateFunction.CurrentBoolValue.BoolValue)
                {
                    continue;
                }

                // The change is tagged with origin Internal.
                madiPortController.RedundancyEnabledStateFunction.SetValue(new BoolValueEventArgs(false),
                                                              false,
                                                              FunctionNewValueOrigin.Internal);
            }
        }

        private void ClearOwnDevices(int blacklightPortControllerIndex)
        {
            // Clear all remote madi ports.
            foreach (int i in RemoteMadiConnectorIndices.Skip(blacklightPortControllerIndex * NumRemoteMadiConnectorsPerSlot).Take(NumRemoteMadiConnectorsPerSlot))
            {
                const ushort invalidCardType = 0;
                _deviceManager.ClearDevice(i, invalidCardType, DeviceCollection.RemovalPolicy.DowngradeOwnDevices);
            }
        }
    }
}
