using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;

namespace PRIRORA.DualDomainRouting
{
	/// <summary>
	/// <para>
	/// Class that applies the dual-domain channels configuration to configured devices once they are ready for
	/// audio routing.
	/// </para>
	/// </summary>
	/// 
	public class DualDomainDeviceIOAutoDisconnector
	{
		/// <summary>
		/// <para>
		/// Map associating devices not yet ready for audio routing with their configurations.
		/// </para>
		/// </summary>
		/// 
		/// <seealso cref="ISpecifiesDualDomainDevice"/>
		/// <seealso cref="DanteDeviceDriver"/>
		/// 
		private readonly Dictionary<DanteDeviceDriver, ISpecifiesDualDomainDevice> _pendingConfiguredDevices =
			new Dictionary<DanteDeviceDriver, ISpecifiesDualDomainDevice>();

		/// <summary>
		/// <para>
		/// Initializes a new instance of the <see cref="DualDomainDeviceIOAutoDisconnector"/> class.
		/// </para>
		/// </summary>
		/// 
		/// <param name="configuredDeviceDetector">
		/// <para>
		/// A detector of devices that are configured for dual-domain routing. 
		/// </para>
		/// </param>
		/// 
		/// <seealso cref="ConfiguredDeviceDetector"/>
		/// 
		public DualDomainDeviceIOAutoDisconnector(ConfiguredDeviceDetector configuredDeviceDetector)
		{
			// Subscriptions are never removed, so the detector keeps this instance alive for as
			// long as the detector lives.
			configuredDeviceDetector.DetectedConfiguredDevice += this.OnConfiguredDeviceDetected;
			configuredDeviceDetector.PreConfiguredDeviceRemoved += this.OnPreConfiguredDeviceRemoved;
		}

		/// <summary>
		/// <para>
		/// Handles new device detected event.
		/// </para>
		/// </summary>
		/// 
		/// <param name="sender">
		/// <para>
		/// The object where the event handler is attached.
		/// </para>
		/// </param>
		/// 
		/// <param name="args">
		/// <para>
		/// An object that contains event data.
		/// </para>
		/// </param>
		/// 
		/// <seealso cref="DanteDeviceDriver"/>
		/// <seealso cref="ConfiguredDualDomainDeviceEventArgs"/>
		/// <seealso cref="DanteRoutingDeviceHost"/>
		/// <seealso cref="DualDomainDeviceIOAutoDisconnector.OnDanteRoutingDeviceReadyForAudioRouting"/>
		/// <seealso cref="DualDomainRoutingDeviceConfigurationExtensions.ApplyDualDomainChannelsConfiguration"/>
		/// 
		private void OnConfiguredDeviceDetected(
			object sender, ConfiguredDualDomainDeviceEventArgs args)
		{
			var danteDevice = args.DanteDevice;
			var deviceConfiguration = args.DeviceConfiguration;

			var routingDevice = danteDevice.DanteRoutingDeviceHost;
			lock (_pendingConfiguredDevices)
			{
				// The indexer overwrites, so a second detection of the same device keeps only
				// the latest configuration.
				_pendingConfiguredDevices[danteDevice] = deviceConfiguration;
			}

			// The entry is stored before the handler is attached and readiness is checked, so a
			// ready event raised at any point finds it.
			routingDevice.ReadyForAudioRouting += this.OnDanteRoutingDeviceReadyForAudioRouting;

			if (!routingDevice.IsReadyForAudioRouting)
			{
				return;
			}

			// Already ready: the subscription is undone and the configuration is applied right
			// away instead of waiting for an event.
			routingDevice.ReadyForAudioRouting -= this.OnDanteRoutingDeviceReadyForAudioRouting;
			bool claimed;
			lock (_pendingConfiguredDevices)
			{
				claimed = _pendingConfiguredDevices.Remove(danteDevice);
			}

			if (claimed)
			{
				danteDevice.ApplyDualDomainChannelsConfiguration(deviceConfiguration);
			}
		}

		/// <summary>
		/// <para>
		/// Handles pre-configured device removed event.
		/// </para>
		/// </summary>
		/// 
		/// <param name="sender">
		/// <para>
		/// The object where the event handler is attached.
		/// </para>
		/// </param>
		/// 
		/// <param name="args">
		/// <para>
		/// An object that contains event data.
		/// </para>
		/// </param>
		/// 
		private void OnPreConfiguredDeviceRemoved(
			object sender, DanteDeviceEventArgs args)
		{
			lock (_pendingConfiguredDevices)
			{
				// Removing an absent device is a no-op, so the removal event may also arrive for
				// devices already applied.
				_pendingConfiguredDevices.Remove(args.DanteDevice);
			}
		}

		/// <summary>
		/// <para>
		/// Handles ready for audio routing event.
		/// </para>
		/// </summary>
		/// 
		/// <param name="sender">
		/// <para>
		/// The object where the event handler is attached.
		/// </para>
		/// </param>
		/// 
		/// <param name="args">
		/// <para>
		/// An object that contains event data.
		/// </para>
		/// </param>
		/// 
		/// <seealso cref="DualDomainDeviceIOAutoDisconnector.OnConfiguredDeviceDetected"/>
		/// 
		private void OnDanteRoutingDeviceReadyForAudioRouting(object sender, EventArgs args)
		{
			// Unsubscribing first makes the configuration apply at most once per detection, even
			// if readiness is raised again.
			DanteRoutingDeviceHost routingDevice = ((DanteRoutingDeviceHost)sender);
			routingDevice.ReadyForAudioRouting -= this.OnDanteRoutingDeviceReadyForAudioRouting;

			var danteDevice = routingDevice.DeviceDriver;

			ISpecifiesDualDomainDevice deviceConfiguration;

			lock (_pendingConfiguredDevices)
			{
				// No pending entry means the device was removed or already handled, so nothing is
				// applied.
				if (!_pendingConfiguredDevices.TryGetValue(danteDevice, out deviceConfiguration))
				{
					return;
				}

				_pendingConfiguredDevices.Remove(danteDevice);
			}

			// Applied outside the lock so a slow apply does not block detection and removal
			// handlers.
			danteDevice.ApplyDualDomainChannelsConfiguration(deviceConfiguration);
		}
	}
}
