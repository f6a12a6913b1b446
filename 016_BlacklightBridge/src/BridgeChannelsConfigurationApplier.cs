/*
 * Pushes a port's dual-domain channel configuration to the MADI link of primary Blacklight port
 * drivers configured as bridges, and trims the input domains by console sample rate. It runs when
 * a caller passes a configuration in. It also runs whenever a port driver reports a device-type or
 * sample-rate change, and then the configuration is looked up by the port's regular TDM number.
 * Both paths end in ApplyChannelsConfiguration, which hands FilterIo to the driver as the domain
 * filter.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.Utils;
using PRIRORA.IODevice;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.BridgeDevice;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain;

using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;

using System.Collections.Generic;

using PRIRORA.DualDomainRouting;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


namespace Blacklight.Bridge
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class BridgeChannelsConfigurationApplier : IBlacklightBridgeInitComponent
	{
		private readonly BlacklightPortDriversManager blacklight;
		private readonly IProvidesBlacklightBridgeDualDomainDevices providesDevices;


		[ImportingConstructor]
		public BridgeChannelsConfigurationApplier(BlacklightPortDriversManager blacklight,
			IProvidesBlacklightBridgeDualDomainDevices providesDevices)
		{
			this.blacklight = blacklight;
			this.providesDevices = providesDevices;

			// Only drivers listed when this shared instance is built are subscribed, and both
			// events lead to the same refresh in UpdateView.
			foreach (var mainDsp in this.blacklight.AllPrimaryBlacklightPortDrivers)
			{
				mainDsp.ConfiguredDeviceTypeChanged += this.HandleConfiguredDeviceTypeChanged;
				mainDsp.SampleRateChanged += this.HandleSampleRateChanged;
			}
		}


		internal void ApplyConfiguration(ISpecifiesDualDomainDevice config)
		{
			PriroraAssert.Assert(config != null);

			// A port number with no driver gives null, and a port not configured as a bridge is
			// left untouched.
			var portDriver = this.blacklight.GetMainDspPrimaryBlacklightPortDriver(config.TdmPortNumber);
			if (portDriver != null
			    && portDriver.IsConfiguredDeviceTypeBridge)
			{
				this.ApplyChannelsConfiguration(portDriver, config);
			}
		}


		private void HandleConfiguredDeviceTypeChanged(object sender, EventArgs ea)
		{
			var portDriver = sender as PrimaryBlacklightPortDriver;
			if (portDriver == null)
			{
				return;
			}

			this.UpdateView(portDriver);
		}


		private void HandleSampleRateChanged(object sender, EventArgs ea)
		{
			var portDriver = sender as PrimaryBlacklightPortDriver;
			if (portDriver == null)
			{
				return;
			}

			this.UpdateView(portDriver);
		}


		private void UpdateView(PrimaryBlacklightPortDriver portDriver)
		{
			if (!portDriver.IsConfiguredDeviceTypeBridge)
			{
				return;
			}

			// The driver's index within the primary-port range is turned back into a regular port
			// number before the lookup. A null result is absorbed by ApplyChannelsConfiguration.
			ISpecifiesDualDomainDevice configuration =
				this.providesDevices.GetConfigurationAtTdmPortNumber(
					(
						AssignerRegularityHelper.ToRegular(
							AssignerRegularity.PrimaryBlacklightPorts,
							portDriver.IndexInRange
						)
					));

			this.ApplyChannelsConfiguration(portDriver, configuration);
		}


		private void ApplyChannelsConfiguration(PrimaryBlacklightPortDriver portDriver,
		                         ISpecifiesDualDomainDevice config)
		{
			// If either argument is null, the update is skipped without error.
			if (portDriver == null
			    || config == null)
			{
				return;
			}

			portDriver.MadiOnBlacklight
				.ApplyDualDomainChannelsConfiguration(config,
				                                      this
				                                      .FilterIo);
		}


		private Domain[] FilterIo(Domain[] inputDomains)
		{
			// The rate is read from the console status each time the filter runs, not when the
			// configuration was applied.
			SampleRate? rate = ConsoleSampleRateStatus.Instance.SampleRate;

			if (rate != null)
			{
				const int MaxInputDomainsCountAs16Devices = 256;

				switch (rate.Value)
				{
					case SampleRate.Single:
						// At single rate only the first 256 domains pass, and a shorter array
						// passes whole.
						return inputDomains.Take(MaxInputDomainsCountAs16Devices).ToArray();

					case SampleRate.Double:
						const int endChannelsInterleaver = 8;
						ushort channelsCount = SampleRateExtensions.MadiConnectionChannelCount(SampleRate.Double);

						List<Domain> result = new List<Domain>();

						// Keeps eight blocks of channelsCount domains, with block i starting at
						// 2·channelsCount·i. For a count c this takes domains 0 to c-1, 2c to
						// 3c-1, and so on up to 14c to 15c-1, giving 8c domains.
						for (int i = 0; i < endChannelsInterleaver; i++)
						{
							int skip = channelsCount * 2 * i;

							result.AddRange(inputDomains.Skip(skip).Take(channelsCount));
						}

						return result.ToArray();
				}
			}

			// Reached when no rate is known or when the rate is neither single nor double.
			throw new InvalidOperationException("FilterIo: Invalid sample rate.");
		}
	}
}
