/*
 * Tracks which Dante device is attached to each primary Blacklight port and passes devices on to
 * AddCommand only when the port's mode allows it. The portDevices array has one slot per primary
 * port driver and is created once the drivers manager reports its drivers built. That array also
 * serves as the lock for slot reads and writes, and device events arriving before it exists are
 * ignored. Device events from the base class fill and clear slots and reach the base only for
 * bridge-mode ports. Mode changes and JoinStream call AddCommand for non-bridge ports whose device
 * no port in another mode shares.
 */
namespace LiveAudioServer
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using PRIRORA.Blacklight.Bridge.Config;
	using PRIRORA.Blacklight;
	using PRIRORA.SolraLor;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.UtilsLib.Platform.Composition;
	using PRIRORA.DualDomainRouting;
	using PRIRORA.TempestDante.IODevice;

	/// <summary>
	/// Exported to MEF as an IServerBootstrapComponent with a shared creation policy, so each
	/// container creates one instance.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class StubDictionarySymbolSite : MenuItemTokenSymbolSite
	{
		private readonly BlacklightPortDriversManager portDriversManager;
		private DanteDeviceDriver[] portDevices;

		[ImportingConstructor]
		private StubDictionarySymbolSite(BlacklightPortDriversManager portDriversManager, ConfiguredBridgeDeviceDetector bridgeDeviceDetector)
					: base(CoreComponentsImporter.DomainsManager, new List<ConfiguredDeviceDetector>
				{
					bridgeDeviceDetector
				})
		{
			this.portDriversManager = portDriversManager;
			this.portDriversManager.AddPortDriversBuiltHandlerOrCall(this.OnPortDriversBuilt);
		}

		/// <summary>
		/// A missing manager or an index past the last driver gives default(BlacklightPortMode).
		/// </summary>
		private BlacklightPortMode GetPortMode(int portIndex)
		{
            if (this.portDriversManager == null)
                return default(BlacklightPortMode);
            if (this.portDriversManager.AllPrimaryBlacklightPortDrivers.Length <= portIndex)
                return default(BlacklightPortMode);
            return this.portDriversManager.AllPrimaryBlacklightPortDrivers[portIndex].ConfiguredBlacklightPortMode.BlacklightPortMode;			
		}

		private void OnPortDriversBuilt(object sender, EventArgs e)
		{
			// The new array is its own lock. portDevices is published only after every driver's
			// mode-change subscription is in place, so mode events before that point are ignored.
			DanteDeviceDriver[] devices = new DanteDeviceDriver[this.portDriversManager.AllPrimaryBlacklightPortDrivers.Length];
			lock (devices)
			{
				foreach (PrimaryBlacklightPortDriver primaryPortDriver in this.portDriversManager.AllPrimaryBlacklightPortDrivers)
				{
					// IndexInRange must be below the driver count, or this assignment throws.
					devices[primaryPortDriver.IndexInRange] = null;
					primaryPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += this.OnPortModeChanged;
				}
				this.portDevices = devices;
			}
		}

		/// <summary>
		/// True when any other slot holds the same device, compared with ==, and that slot's port
		/// mode differs from portMode; every slot is scanned.
		/// </summary>
		private bool IsUsedByOtherPortMode(int portIndex, DanteDeviceDriver device, BlacklightPortMode portMode)
		{
			bool result = false;
			if (this.portDevices != null)
			{
				lock (this.portDevices)
				{
					for (int i = 0; i < this.portDevices.Length; i++)
					{
						if (i != portIndex && this.portDevices[i] == device && this.GetPortMode(i) != portMode)
						{
							result = true;
						}
					}
				}
			}

			return result;
		}

		private void OnPortModeChanged(object sender, EventArgs e)
		{
			if (this.portDevices == null)
			{
				return;
			}

			lock (this.portDevices)
			{
			    // Mode events with any other args type are ignored.
			    if (!(e is BlacklightPortModeEventArgs portModeArgs)) return;

                // Converts the event's port number into an array slot using the
                // per-Blacklight-card range.
                int index = AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBlacklightCard, portModeArgs.PortNumber);
                if (this.portDevices[index] == null)
                    return;

                var blacklightPortMode = portModeArgs.EnumValue;
                // A port that switches to bridge mode has its device updated through
                // UpdateAssistant instead of getting a command.
                if (blacklightPortMode.IsBridgeMode())
                {
                    this.UpdateAssistant(this.portDevices[index]);
                    return;
                }

                if (this.IsUsedByOtherPortMode(index, this.portDevices[index], blacklightPortMode))
                    return;
                this.AddCommand(this.portDevices[index]);
			}
		}

		protected override void JoinStream()
		{
			if (this.portDevices != null)
			{
				lock (this.portDevices)
				{
					for (int i = 0; i < this.portDevices.Length; i++)
					{
						BlacklightPortMode blacklightPortMode = this.GetPortMode(i);
						DanteDeviceDriver danteDevice = this.portDevices[i];
						// Skips empty slots, bridge ports, devices for which ReduceDeployment
						// returns true, and devices shared with a port in another mode.
						if (danteDevice != null && !blacklightPortMode.IsBridgeMode() && !this.ReduceDeployment(danteDevice) && !this.IsUsedByOtherPortMode(i, danteDevice, blacklightPortMode))
						{
							this.AddCommand(danteDevice);
						}
					}
				}
			}
		}

		protected override void SearchMemory(object sender, ConfiguredDualDomainDeviceEventArgs e)
		{
			if (this.portDevices != null)
			{
				lock (this.portDevices)
				{
					// TdmPortNumber is 1-based, so port 1 fills slot 0. The slot is stored in
					// every mode, but the base handler runs only for bridge ports.
					int num = e.DeviceConfiguration.TdmPortNumber - 1;
					this.portDevices[num] = e.DanteDevice;
					if (this.GetPortMode(num).IsBridgeMode())
					{
						base.SearchMemory(sender, e);
					}
				}
			}
		}

		protected override void GenerateFunction(object sender, ConfiguredDualDomainDeviceEventArgs e)
		{
			if (this.portDevices != null)
			{
				lock (this.portDevices)
				{
					int num = e.DeviceConfiguration.TdmPortNumber - 1;
					this.portDevices[num] = e.DanteDevice;
					if (this.GetPortMode(num).IsBridgeMode())
					{
						base.GenerateFunction(sender, e);
					}
				}
			}
		}

		/// <summary>
		/// Clears every slot that holds the removed device, then always forwards the event to the
		/// base while still holding the lock.
		/// </summary>
		protected override void BuildForm(object sender, DanteDeviceEventArgs e)
		{
			if (this.portDevices != null)
			{
				lock (this.portDevices)
				{
					for (int i = 0; i < this.portDevices.Length; i++)
					{
						if (this.portDevices[i] == e.DanteDevice)
						{
							this.portDevices[i] = null;
						}
					}

					base.BuildForm(sender, e);
				}
			}
		}
	}
}
