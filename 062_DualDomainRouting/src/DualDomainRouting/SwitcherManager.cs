using System;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Domains;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace DualDomainRouting
{
	/// <summary>
	///   Applies dual-domain channel configuration to the domains of a Dante audio device.
	/// </summary>
	internal sealed class SwitcherManager : DisposableObject
	{
		private static readonly string s_popCommanderDeviceHostIdAsString = SubHostId.DanteAudio.ToString();

		private readonly Slot[] m_danteDeviceSlots;
		private readonly SubHost m_danteDeviceSubHostDomain;

		/// <summary>
		///   Initialises a new instance of the <see cref="SwitcherManager"/> class.
		/// </summary>
		/// <param name="danteDeviceHostDomain">
		///   The <see cref="Host"/> representing the dante IO device with which this instance of
		///   <see cref="SwitcherManager"/> is associated.
		/// </param>
		/// <exception cref="ArgumentException">
		///   <paramref name="danteDeviceHostDomain"/> lacks a Dante audio subhost.
		/// </exception>
		public SwitcherManager(Host danteDeviceHostDomain)
		{
			PriroraAssert.Assert(danteDeviceHostDomain != null);

			m_danteDeviceSubHostDomain = FindSubHostDomain(danteDeviceHostDomain);

			if (m_danteDeviceSubHostDomain == null)
				throw new ArgumentException("Provided host has no Dante audio sub-host",
					"danteDeviceHostDomain");

			// Every sub-domain of the sub-host must be a Slot, or Cast throws. The slots are
			// captured once, so slots added later are never configured.
			m_danteDeviceSlots = m_danteDeviceSubHostDomain.SubDomains.Cast<Slot>().ToArray();
		}

		// Returns the subhost that houses the dante audio device with the supplied domain.
		private static SubHost FindSubHostDomain(Host danteDeviceHostDomain)
		{
			PriroraAssert.Assert(danteDeviceHostDomain != null);

			// NB exact string match rather than IS-A.
			return danteDeviceHostDomain.SubDomains.FirstOrDefault(domain =>
				string.Equals(domain.Name, s_popCommanderDeviceHostIdAsString)) as SubHost;
		}

		/// <summary>
		///   Configures the dante IO device with the dual domain switcher routing.
		/// </summary>
		/// <param name="danteDeviceConfiguration">
		///   The <see cref="ISpecifiesDualDomainDevice"/> that specifies the dual domain configuration for the Dante
		///   device.
		/// </param>
		public void ApplyDualDomainConfigurationToDriver(ISpecifiesDualDomainDevice danteDeviceConfiguration)
		{
			PriroraAssert.Assert(danteDeviceConfiguration != null);

			// Channels are ordered before they are registered, and connected state is computed
			// last from the registered channels. Changing the order would leave IsConnected out of
			// date.
			AddDualDomainChannelsFromConfigurationToDeviceSlot(danteDeviceConfiguration);
			RegisterIOToAtuManagerFromDualDomainConfiguration(danteDeviceConfiguration);
			UpdateStateOfDomains();
		}

		/// <summary>
		///   Applies the default virtual tie-line configuration to the channels of the device.
		/// </summary>
		public void ApplyDefaultConfigurationToDevice()
		{
			// Both directions are configured from the same default, sources first and then
			// destinations.
			AddDualDomainChannelsFromConfigurationToDeviceSlot(DialogTypeDriveConverter.DeployCommand,
				IoStyle.Source);
			AddDualDomainChannelsFromConfigurationToDeviceSlot(DialogTypeDriveConverter.DeployCommand,
				IoStyle.Destination);
		}

		private void AddDualDomainChannelsFromConfigurationToDeviceSlot(ISpecifiesDualDomainDevice danteDeviceConfiguration)
		{
			PriroraAssert.Assert(danteDeviceConfiguration != null);

			// These will end up being distinct.
			AddDualDomainChannelsFromConfigurationToDeviceSlot(
				danteDeviceConfiguration.DualDomainChannelsInputConfiguration, IoStyle.Destination);

			AddDualDomainChannelsFromConfigurationToDeviceSlot(
				danteDeviceConfiguration.DualDomainChannelsOutputConfiguration, IoStyle.Source);
		}

		private void RegisterIOToAtuManagerFromDualDomainConfiguration(ISpecifiesDualDomainDevice danteDeviceConfiguration)
		{
			PriroraAssert.Assert(danteDeviceConfiguration != null);

			// These will end up being distinct.
			RegisterIOToAtuManagerFromDualDomainConfiguration(
				danteDeviceConfiguration.DualDomainChannelsInputConfiguration, IoStyle.Destination);

			RegisterIOToAtuManagerFromDualDomainConfiguration(
				danteDeviceConfiguration.DualDomainChannelsOutputConfiguration, IoStyle.Source);
		}

		private void AddDualDomainChannelsFromConfigurationToDeviceSlot
			(ISpecifiesDualDomainChannelsConfiguration configuration, IoStyle ioStyle)
		{
			foreach (var dualDomainChannel in
				from slot in m_danteDeviceSlots
				from channel in
					slot.SubDomains.Cast<Io>().Where(k => k.IOStyle == ioStyle).OrderBy(p => p.Index)
						.SelectVirtualTieLinesChannels(configuration)
				select channel)
			{
				VectorManagerDriveConverter.OrderResource(dualDomainChannel);
				// Child domains of each channel are handled in the same way as the channel itself.
				foreach (var slotti in dualDomainChannel.SubDomains)
					VectorManagerDriveConverter.OrderResource(slotti);
			}
		}

		private void RegisterIOToAtuManagerFromDualDomainConfiguration
			(ISpecifiesDualDomainChannelsConfiguration configuration, IoStyle ioStyle)
		{
			PriroraAssert.Assert(configuration != null);

			foreach (var channel in
				from slot in m_danteDeviceSlots
				from childIo in
					slot.SubDomains.Cast<Io>().Where(k => k.IOStyle == ioStyle).OrderBy(p => p.Index)
						.SelectDualDomainRoutingChannels(configuration)
				select childIo)
			{
				// These should be ddr channels now.
				VectorManagerDriveConverter.AddCommand(channel);

				foreach (var slotti in channel.SubDomains)
					VectorManagerDriveConverter.AddCommand(slotti);
			}
		}

		/// <summary>
		///   Updates the connected state of each slot and of the sub-host from their channels.
		/// </summary>
		private void UpdateStateOfDomains()
		{
			foreach (Slot slot in m_danteDeviceSlots)
			{
				// A slot counts as connected when any of its domains passes CheckComponent. The
				// sub-host is connected when any slot is, so a device with no slots ends up
				// disconnected.
				slot.IsConnected = slot.SubDomains.Any(domain => VectorManagerDriveConverter.CheckComponent(domain));
			}

			m_danteDeviceSubHostDomain.IsConnected = m_danteDeviceSlots.Any(slot => slot.IsConnected);
		}
	}
}
