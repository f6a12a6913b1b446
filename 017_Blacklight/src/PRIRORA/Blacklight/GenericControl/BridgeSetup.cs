/*
 * Clears remote MADI devices and switches off MADI port redundancy when a primary Blacklight
 * port's configuration changes to a bridge mode. It acts only on the driver's
 * ConfiguredDeviceTypeChanged event and ignores the event unless the configured port mode is a
 * bridge mode. In that case it first clears the devices at this port's slice of the remote MADI
 * connector indices. It then sets redundancy to false on each MADI port controller that has it
 * enabled.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using System.Linq;
    using BulkIO;
    using BulkIO.GenericControl;
    using AudioEngineLib;
    using GenericFunctionLib;
    using NetworkTypes;
    using NetworkTypes.IODevice;
    using UtilsLib;

    internal class BridgeSetup
    {
        /// <summary>
        /// Length of each port's slice in the remote MADI connector index list.
        /// </summary>
        private const int MadiConnectorCountPerBlacklightPort = 8;

        private readonly static int[] _remoteMadiConnectorIndices;
        private readonly PrimaryBlacklightPortDriver _blacklightPortDriver;
        private readonly DeviceManager _deviceManager;
        private readonly MadiOnBlacklightController _madiOnBlacklightController;

        static BridgeSetup()
        {
            // Read once for all instances, when the type is first used.
            _remoteMadiConnectorIndices = AudioEngine.RemoteMadiConnectorIndices.ToArray();
        }

        public BridgeSetup(PrimaryBlacklightPortDriver blacklightPortDriver, DeviceManager deviceManager, MadiOnBlacklightController madiOnBlacklightController)
        {
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");
            PriroraAssert.Assert(deviceManager != null, "deviceManager != null");

            _blacklightPortDriver = blacklightPortDriver;
            _blacklightPortDriver.ConfiguredDeviceTypeChanged += EventHandlerForConfiguredDeviceTypeChanged;

            _deviceManager = deviceManager;
            _madiOnBlacklightController = madiOnBlacklightController;
        }

        private void EventHandlerForConfiguredDeviceTypeChanged(object sender, System.EventArgs eventArgs)
        {
            if (!_blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode.IsBridgeMode())
            {
                return;
            }

            DeleteDevicesAtMadiConnectorIndices(_blacklightPortDriver.IndexInRange);
            foreach (MadiPortController madiPortController in _madiOnBlacklightController.AllMadiPortControllers)
            {
                if (madiPortController.RedundancyEnabledStateFunction.CurrentBoolValue.BoolValue)
                {
                    // Only controllers that currently have redundancy on are given a new value;
                    // those already off are left untouched.
                    madiPortController.RedundancyEnabledStateFunction.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(false), false, FunctionNewValueOrigin.Unknown);
                }
            }
        }

        private void DeleteDevicesAtMadiConnectorIndices(int madiBlacklightIndex)
        {
            // For example, IndexInRange 2 skips 2 * 8 = 16 entries and clears the devices at
            // entries 16 to 23. If the list is shorter, fewer devices or none are cleared.
            foreach (int madiConnectorIndex in _remoteMadiConnectorIndices.Skip(madiBlacklightIndex * MadiConnectorCountPerBlacklightPort).Take(MadiConnectorCountPerBlacklightPort))
            {
                _deviceManager.ClearDevice(madiConnectorIndex);
            }
        }
    }
}
