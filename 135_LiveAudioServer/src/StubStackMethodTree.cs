/*
 * Tracks which Dante device sits on each primary Blacklight port and forwards device events to the
 * FileInvokerMethodTree base only for ports in bridge mode. The portDevices array stays null until
 * the port drivers manager reports its drivers built, and until then every handler returns without
 * doing anything. OnPortDriversBuilt then sizes the array to the driver count and subscribes to
 * each driver's mode changes. Configuration events store the device in the slot for its TDM port,
 * SplitForm clears every slot holding its device, and mode changes call EditDialog on entering
 * bridge mode or ToggleDeployment on leaving it. Slot reads and writes happen under
 * portDevicesLock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class StubStackMethodTree :
		FileInvokerMethodTree
	{
		private readonly BlacklightPortDriversManager portDriversManager;
		private DanteDeviceDriver[] portDevices;
		private readonly object portDevicesLock = new object();
		[ImportingConstructor]
		private StubStackMethodTree(BlacklightPortDriversManager portDriversManager,
						 ConfiguredBridgeDeviceDetector bridgeDeviceDetector) :
			base(CoreComponentsImporter.DomainsManager,
				 new List<ConfiguredDeviceDetector>
				 {
					 bridgeDeviceDetector,
				 })
		{
			this.portDriversManager = portDriversManager;
			this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
		}
		/// <summary>
		/// Falls back to the enum's default mode when there is no manager or the index is past the
		/// driver count.
		/// </summary>
		private BlacklightPortMode GetPortMode(int portIndex)
		{
			if(portDriversManager == null)
			{
				return default;
			}
			if(portDriversManager.AllPrimaryBlacklightPortDrivers.Length <=
			   portIndex)
			{
				return default;
			}
			return portDriversManager.AllPrimaryBlacklightPortDrivers[portIndex]
											   .ConfiguredBlacklightPortMode
											   .BlacklightPortMode;
		}
		private void OnPortDriversBuilt(object sender, EventArgs e)
		{
			lock(portDevicesLock)
			{
				portDevices =
					new DanteDeviceDriver[portDriversManager.AllPrimaryBlacklightPortDrivers.Length];
				foreach(var portDriver in portDriversManager.AllPrimaryBlacklightPortDrivers)
				{
					portDevices[portDriver.IndexInRange] = null;
					portDriver.ConfiguredBlacklightPortMode
									 .BlacklightPortModeChanged += OnBlacklightPortModeChanged;
				}
			}
		}
		/// <summary>
		/// Returns true when any other port holds the same device in a different mode. For example,
		/// if ports 0 and 1 share a device, port 1 is in bridge mode and port 0 switches out, port
		/// 0 does not call ToggleDeployment. Taking the lock again from inside a locked caller is
		/// fine because C# locks are reentrant.
		/// </summary>
		private bool IsSharedWithPortInOtherMode(int portIndex,
								  DanteDeviceDriver device,
								  BlacklightPortMode portMode)
		{
			var isShared = false;
			if(portDevices != null)
			{
				lock(portDevicesLock)
				{
					for(var index = 0;
						index < portDevices.Length;
						++index)
					{
						if(index != portIndex &&
						   portDevices[index] == device &&
						   GetPortMode(index) != portMode)
						{
							isShared = true;
						}
					}
				}
			}
			return isShared;
		}
		private void OnBlacklightPortModeChanged(object sender, EventArgs e)
		{
			if(portDevices == null)
			{
				return;
			}
			lock(portDevicesLock)
			{
				if(!(e is BlacklightPortModeEventArgs modeArgs))
				{
					return;
				}
				var portIndex = AssignerRegularity.BlacklightInputPort.ToIndex(modeArgs.PortNumber);
				// Ports with no recorded device ignore mode changes.
				if(portDevices[portIndex] == null)
				{
					return;
				}
				BlacklightPortMode portMode = modeArgs.EnumValue;
				// Port converted to bridge mode
				if(portMode.IsBridgeMode())
				{
					EditDialog(portDevices[portIndex]);
				}
				// Port not converted to bridge mode and all other ports are out of bridge mode.
				else if(!IsSharedWithPortInOtherMode(portIndex,
								 portDevices[portIndex],
								 portMode))
				{
					ToggleDeployment(portDevices[portIndex]);
				}
			}
		}
		/// <summary>
		/// Calls ToggleDeployment for each recorded device whose port is out of bridge mode, for
		/// which PrintContext is false, and which no port in another mode shares.
		/// </summary>
		protected override void PublishCondition()
		{
			if(portDevices != null)
			{
				lock(portDevicesLock)
				{
					for(var portIndex = 0;
						portIndex < portDevices.Length;
						++portIndex)
					{
						var portMode = GetPortMode(portIndex);
						var device = portDevices[portIndex];
						if(device != null &&
						   !portMode.IsBridgeMode() &&
						   !PrintContext(device) &&
						   !IsSharedWithPortInOtherMode(portIndex, device, portMode))
						{
							ToggleDeployment(device);
						}
					}
				}
			}
		}
		protected override void NavigateStream(object sender,
							   ConfiguredDualDomainDeviceEventArgs e)
		{
			if(portDevices != null)
			{
				lock(portDevicesLock)
				{
					// TdmPortNumber counts from 1, so port 1 maps to slot 0; the device is
					// recorded in every mode but only reaches the base handler in bridge mode.
					var portIndex = e.DeviceConfiguration.TdmPortNumber - 1;
					portDevices[portIndex] = e.DanteDevice;
					if(GetPortMode(portIndex).IsBridgeMode())
					{
						base.NavigateStream(sender, e);
					}
				}
			}
		}
		protected override void AllocateBitmap(object sender,
								  ConfiguredDualDomainDeviceEventArgs e)
		{
			if(portDevices != null)
			{
				lock(portDevicesLock)
				{
					var portIndex = e.DeviceConfiguration.TdmPortNumber - 1;
					portDevices[portIndex] = e.DanteDevice;
					if(GetPortMode(portIndex).IsBridgeMode())
					{
						base.AllocateBitmap(sender, e);
					}
				}
			}
		}
		protected override void SplitForm(object sender,
						DanteDeviceEventArgs e)
		{
			if(portDevices != null)
			{
				lock(portDevicesLock)
				{
					// Just in case the event was fired for a configured device.
					for(var portIndex = 0;
						portIndex < portDevices.Length;
						++portIndex)
					{
						if(portDevices[portIndex] ==
						   e.DanteDevice)
						{
							portDevices[portIndex] = null;
						}
					}
					base.SplitForm(sender, e);
				}
			}
		}
	}
}
