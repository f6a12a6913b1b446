/*
 * Responds to changes in a primary port driver's configured device type. When the driver's
 * configured port mode is a bridge mode, it removes the remote MADI devices in this port's block
 * from the device manager. It then turns off redundancy on every MADI port controller that has it
 * enabled. For any other mode the handler returns without doing anything. The code that creates
 * the helper does not keep it, so the driver's event subscription is what keeps it referenced.
 */
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using DeviceManager = PRIRORA.BulkIO.DeviceManager;

namespace PRIRORA.Blacklight.GenericControl
{
	/// <summary>
	/// Responsible for clearing MADI port devices and disabling redundancy when the configured blacklight port mode is a bridge mode.
	/// </summary>
	internal class NodeHelper
	{
		public NodeHelper(PrimaryBlacklightPortDriver blacklightPortDriver, DeviceManager deviceManager, MadiOnBlacklightController madiOnBlacklightController)
		{
			PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");
			PriroraAssert.Assert(deviceManager != null, "deviceManager != null");

			m_blacklightPortDriver = blacklightPortDriver;
			m_deviceManager = deviceManager;
			// This argument is not asserted; if it is null, the failure shows only on the first
			// bridge-mode change.
			m_madiOnBlacklightController = madiOnBlacklightController;

			m_blacklightPortDriver.ConfiguredDeviceTypeChanged += HandleConfigurationChange;
		}

		/// <summary>
		/// Each port owns a contiguous block of eight entries in the remote MADI connector index
		/// list.
		/// </summary>
		private const int MadiPortsPerBlacklightPort = 8;

		/// <summary>
		/// The connector list is copied into an array once, when the type is first used.
		/// </summary>
		private static readonly int[] s_allRemoteMadiConnectorIndices = AudioEngine.RemoteMadiConnectorIndices.ToArray();

		private void HandleConfigurationChange(
			object sender,
			System.EventArgs e)
		{
			if (!m_blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode.IsBridgeMode())
			{
				return;
			}
			// Devices are cleared before redundancy is turned off.
			ClearMadiPortDevices(m_blacklightPortDriver.IndexInRange);
			foreach (var madiOnBlacklightPortController in m_madiOnBlacklightController.AllMadiPortControllers)
			{
				// Only controllers with redundancy on are written, so those already off receive no
				// new value.
				if (madiOnBlacklightPortController.RedundancyEnabledStateFunction.CurrentBoolValue.BoolValue)
				{
					madiOnBlacklightPortController.RedundancyEnabledStateFunction.SetValue(new BoolValueEventArgs(false), false, GenericFunctionLib.FunctionNewValueOrigin.FunctionAssigner);
				}
			}
		}

		/// <summary>
		/// Clears from the BulkIO DeviceTree the MADI PhysicalPorts' BulkIO Devices on the given blacklight port index.
		/// </summary>
		private void ClearMadiPortDevices(int index)
		{
			// For example, index 1 skips entries 0 to 7 and takes entries 8 to 15. If the list is
			// shorter, Take returns fewer entries or none, and no error is raised.
			var iolink = s_allRemoteMadiConnectorIndices.Skip(index * MadiPortsPerBlacklightPort).Take(MadiPortsPerBlacklightPort);
			foreach (var port in iolink)
			{
				// Each connector is cleared at sub-index 0 with its device removed.
				m_deviceManager.ClearDevice(port, 0, DeviceCollection.RemovalPolicy.RemoveDevice);
			}
		}

		#region Private Members

		private readonly PrimaryBlacklightPortDriver m_blacklightPortDriver;
		private readonly DeviceManager m_deviceManager;
		private readonly MadiOnBlacklightController m_madiOnBlacklightController;

		#endregion
	}
}
