using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace BlacklightIIBridge.DualDomain
{
	/// <summary>
	/// Manages configuring each channel's domain on MADI port depending on Madi connection.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IBlacklightBridgeInitComponent))]
	internal sealed class DualDomainChannelsConfigurator : IBlacklightBridgeInitComponent
	{
		private readonly BlacklightPortDriversManager blacklightPortDriversManager;
		private readonly IProvidesBlacklightBridgeDualDomainDevices providesDualDomainDevices;
		private readonly ConsoleSampleRateStatus consoleSampleRateStatus;

		/// <summary>
		/// Initializes a new instance of the <see cref="DualDomainChannelsConfigurator"/> class.
		/// </summary>
		/// <param name="blacklightPortDriversManager">
		/// A reference to the BLACKLIGHT II port manager instance.
		/// </param>
		/// <param name="providesDualDomainDevices">
		/// A reference to the <see cref="IProvidesBlacklightBridgeDualDomainDevices"/> instance.
		/// </param>
		/// <param name="consoleSampleRateStatus">
		/// A reference to the <see cref="ConsoleSampleRateStatus"/> instance.
		/// </param>
		[ImportingConstructor]
		public DualDomainChannelsConfigurator(BlacklightPortDriversManager blacklightPortDriversManager,
			IProvidesBlacklightBridgeDualDomainDevices providesDualDomainDevices,
			ConsoleSampleRateStatus consoleSampleRateStatus)
		{
			this.blacklightPortDriversManager = blacklightPortDriversManager;
			this.providesDualDomainDevices = providesDualDomainDevices;
			this.consoleSampleRateStatus = consoleSampleRateStatus;
			
			this.providesDualDomainDevices.ConfigurationChanged += this.OnProvidesDualDomainDevicesConfigurationChanged;
			
			// Hooks every primary port up front, so ports not reported by
			// AllPrimaryBlacklightPortDrivers at construction get no device-type or sample-rate
			// updates.
			foreach (PrimaryBlacklightPortDriver primaryBlacklightPortDriver in
				this.blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
			{
				primaryBlacklightPortDriver.ConfiguredDeviceTypeChanged +=
					this.OnBlacklightPortDriverConfiguredDeviceTypeChanged;
				primaryBlacklightPortDriver.SampleRateChanged += this.OnBlacklightPortDriverSampleRateChanged;
			}
		}

		/// <summary>
		/// Applies Dual Domain configuration when the Dual Domain device configuration changes.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The <see cref="DualDomainRoutingConfigurationEventArgs"/> instance.
		/// </param>
		private void OnProvidesDualDomainDevicesConfigurationChanged(
			object sender, DualDomainRoutingConfigurationEventArgs e)
		{
			// Only the first configuration in the event is applied; the rest are ignored, and an
			// empty list fails the assert.
			ISpecifiesDualDomainDevice dualDomainDevice = e.Configurations.FirstOrDefault();
			PriroraAssert.Assert(dualDomainDevice != null);

			PrimaryBlacklightPortDriver blacklightPortDriver =
				this.blacklightPortDriversManager.GetMainDspPrimaryBlacklightPortDriver(
					dualDomainDevice.TdmPortNumber);
			// Non-fiber ports and port numbers with no main DSP driver are skipped, matching the
			// fiber-only check in the per-port path.
			if (blacklightPortDriver != null &&
				blacklightPortDriver.ConfiguredDeviceType == BlacklightDeviceType.Fiber)
				this.ApplyConfigurations(blacklightPortDriver, dualDomainDevice);
		}
		
		/// <summary>
		/// Occurs when the configured device type changes.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The <see cref="EventArgs"/> instance.
		/// </param>
		private void OnBlacklightPortDriverConfiguredDeviceTypeChanged(object sender, EventArgs e)
		{
			// Handlers shared with other senders must tolerate a sender that is not a primary port
			// driver, so anything else is ignored.
			var port = sender as PrimaryBlacklightPortDriver;
			if (port == null)
				return;

			this.ApplyConfigurations(port);
		}

		/// <summary>
		/// Occurs when the sample rate changes.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The <see cref="EventArgs" /> instance.
		/// </param>
		private void OnBlacklightPortDriverSampleRateChanged(object sender, EventArgs e)
		{
			var port = sender as PrimaryBlacklightPortDriver;
			if (port == null)
				return;

			this.ApplyConfigurations(port);
		}

		/// <summary>
		/// Calculates appropriate <see cref="ISpecifiesDualDomainDevice"/> from <see cref="BlacklightPortDriversManager"/>
		/// instance's device type changes.
		/// </summary>
		/// <param name="blacklightPortDriver">
		/// A reference to the <see cref="PrimaryBlacklightPortDriver"/> instance.
		/// </param>
		private void ApplyConfigurations(PrimaryBlacklightPortDriver blacklightPortDriver)
		{
			// Routing is applied only to fiber ports; changes on any other device type leave the
			// channel layout untouched.
			if (blacklightPortDriver.ConfiguredDeviceType != BlacklightDeviceType.Fiber)
				return;
			// Converts the driver's range index into the regular numbering used by the dual domain
			// configuration lookup, so both paths resolve the same TDM port.
			var configMadiPort =
				AssignerRegularityHelper.ToRegular(AssignerRegularity.One,
					blacklightPortDriver.IndexInRange);

			var configuration = this.providesDualDomainDevices.GetConfigurationAtTdmPortNumber(configMadiPort);			
			this.ApplyConfigurations(blacklightPortDriver, configuration);
		}

		/// <summary>
		/// Applies Dual Domain's channel configurations to the destination BLACKLIGHT II port.
		/// </summary>
		/// <param name="blacklightPortDriver">
		/// The pointer BLACKLIGHT II port driver.
		/// </param>
		/// <param name="configuration">
		/// The pointer configuration instance.
		/// </param>
		private void ApplyConfigurations(PrimaryBlacklightPortDriver blacklightPortDriver,
			ISpecifiesDualDomainDevice configuration)
		{
			// A port without a configuration is left as it is rather than cleared.
			if (blacklightPortDriver == null || configuration == null)
				return;

			// FilterIo is passed as a callback, so the sample rate is read when the configuration
			// is applied, not when the event fired.
			blacklightPortDriver.MadiOnBlacklight.ApplyDualDomainChannelsConfiguration(configuration,
				this.FilterIo);
		}

		/// <summary>
		/// Filters the <see cref="PRIRORA.SolraLor.Domains.Domain"/> array to match the corresponding
		/// console sample rate and MADI port connection.
		/// </summary>
		/// <param name="domains">
		/// An array of <see cref="PRIRORA.SolraLor.Domains.Domain"/> objects.
		/// </param>
		/// <returns>
		/// An array of <see cref="PRIRORA.SolraLor.Domains.Domain"/> objects matching the
		/// console sample rate and MADI connection.
		/// </returns>
		private PRIRORA.SolraLor.Domains.Domain[] FilterIo(
			PRIRORA.SolraLor.Domains.Domain[] domains)
		{
			// A null sample rate, or any value other than single or double, ends in the exception
			// below, so configuration fails until the console reports a rate.
			SampleRate? sampleRate = this.consoleSampleRateStatus.SampleRate;
			if (sampleRate != null)
			{
				switch (sampleRate.Value)
				{
					case SampleRate.kSingleSampleRate:					
						// At single rate the first 256 domains are kept and any beyond that are
						// dropped.
						return domains.Take(256).ToArray();
					case SampleRate.kDoubleSampleRate:
						ushort doubleChannelCount =
							SampleRate.kDoubleSampleRate.MadiConnectionChannelCount();
						var channels = new List<PRIRORA.SolraLor.Domains.Domain>();
						// At double rate each of the 8 blocks keeps only its first half. If
						// MadiConnectionChannelCount gave 32, block i keeps domains 64*i to
						// 64*i+31, so 256 inputs become 256 outputs taken from eight 64-wide
						// blocks.
						for (var i = 0; i < 8; ++i)
						{
							var startIndex = doubleChannelCount * 2 * i;
							channels.AddRange(domains.Skip(startIndex).Take(doubleChannelCount));
						}
						return channels.ToArray();
				}
			}
			throw new InvalidOperationException("FilterIo: Invalid sample rate.");
		}
	}
}
