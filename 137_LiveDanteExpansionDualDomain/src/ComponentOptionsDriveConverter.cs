/*
 * Holds the single current Live Dante Expansion device configuration. It rebuilds that
 * configuration when the device name or the virtual tie line count changes, or when
 * SetVirtualTieLineCount is called. Every rebuild goes through StoreConfiguration, which ignores a
 * configuration equal to the stored one. Otherwise it raises ConfigurationChanging, swaps the
 * value and then raises ConfigurationChanged, notifying event subscribers first and then the one
 * attached handler. The handler gets the old configuration on changing and the new one on changed.
 * Lookups by TDM port or by device name return the current configuration only when it matches, and
 * null otherwise.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;
using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;
using DeviceConfiguration = PRIRORA.LiveDanteExpansion.DualDomain.Config.DeviceConfiguration;

namespace LiveDanteExpansion.DualDomain
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class ComponentOptionsDriveConverter : IProvidesDualDomainDevices
	{
		/// <summary>
		/// The total channel range. The dual-domain block is whatever is left after the VTL count.
		/// </summary>
		private const ushort MaxChannelCount = 64;

		private const ushort DefaultVirtualTieLineCount = 0;

		private readonly IProvidesLiveDanteExpansionVirtualTieLineCount m_virtualTieLineCountProvider;

		private readonly int m_madiPortNumber;

		private DeviceConfiguration m_currentConfiguration;

		private IHandlesDualDomainConfiguation m_configurationHandler;

		[ImportingConstructor]
		private ComponentOptionsDriveConverter(IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCountProvider)
		{
			m_virtualTieLineCountProvider = virtualTieLineCountProvider;
			m_madiPortNumber = MadiPortNumberSpecifier.MadiPortNumber;
			LiveDanteExpansionDeviceNameProvider.DeviceNameChanged += HandleDeviceNameChanged;
			m_virtualTieLineCountProvider.CountChanged += HandleVirtualTieLineCountChanged;
			// This is assigned directly rather than through StoreConfiguration, so no change
			// notifications fire during construction.
			m_currentConfiguration = DefaultConfiguration;
		}

		private static readonly PRIRORA.Severity.SeverityTraceSource Tracer = new PRIRORA.Severity.SeverityTraceSource("LiveDanteExpansion.DualDomain.Config.LdeCurrentConfigurationProvider", System.Diagnostics.SourceLevels.Information);

		private static DualDomainChannelsConfiguration CreateChannelsConfiguration(ushort virtualTieLineCount)
		{
			// Callers must pass at most 64, because the ushort subtraction would otherwise wrap.
			// For example, 16 VTLs give 48 channels, and 0 VTLs give 64 channels.
			var count = (ushort)(MaxChannelCount - virtualTieLineCount);
			// The block starts right after the VTLs: 16 VTLs give offset 16. When all 64 channels
			// are VTLs, the count is 0 and the offset is forced to 0 instead of 64.
			var offset = count == 0 ? (ushort)0 : (ushort)(MaxChannelCount - count);
			return new DualDomainChannelsConfiguration(count, offset);
		}

		/// <summary>
		/// A missing name becomes an empty string, so configurations built here never carry a null
		/// name.
		/// </summary>
		private string DeviceName => LiveDanteExpansionDeviceNameProvider.DeviceName ?? string.Empty;

		/// <summary>
		/// Built anew on each read with zero VTLs, which gives 64 channels at offset 0.
		/// </summary>
		public DeviceConfiguration DefaultConfiguration => new DeviceConfiguration(m_madiPortNumber, DeviceName, CreateChannelsConfiguration(DefaultVirtualTieLineCount));

		public DeviceConfiguration CloseReference
		{
			get
			{
				// The field is set in the constructor and replaced only with values that
				// StoreConfiguration has asserted are non-null.
				PriroraAssert.Assert(m_currentConfiguration!=null);
				return m_currentConfiguration;
			}
		}

		private DeviceConfiguration CreateConfigurationFromVirtualTieLineCount() => new DeviceConfiguration(m_madiPortNumber, DeviceName, ChannelsConfigurationFromVirtualTieLineCount());

		/// <summary>
		/// The provider's count is capped at 64 before the subtraction.
		/// </summary>
		private DualDomainChannelsConfiguration ChannelsConfigurationFromVirtualTieLineCount() => CreateChannelsConfiguration(Math.Min(m_virtualTieLineCountProvider.Count, MaxChannelCount));

		internal void SetVirtualTieLineCount(int virtualTieLineCount)
		{
			// Input is clamped into 0..64 before it is used: -5 becomes 0 and 100 becomes 64.
			var clampedCount = (ushort)Math.Min(Math.Max(virtualTieLineCount, 0), MaxChannelCount);
			StoreConfiguration(new DeviceConfiguration(m_madiPortNumber, DeviceName, CreateChannelsConfiguration(clampedCount)));
		}

		private void UpdateConfiguration()
		{
			StoreConfiguration(CreateConfigurationFromVirtualTieLineCount());
		}

		private void StoreConfiguration(DeviceConfiguration configuration)
		{
			PriroraAssert.Assert(configuration != null);
			// An equal configuration (same name, port and channel count and offset) raises no
			// notifications, so repeated events trigger no work downstream.
			if (m_currentConfiguration!=null && m_currentConfiguration.Equals(configuration))
				return;
			Tracer.TraceEvent(TraceEventType.Information, 0, "Storing {0}.", configuration);
			// Changing must fire while the old value is still stored, because the handler is
			// passed m_currentConfiguration. Swapping first would hand it the new configuration.
			RaiseConfigurationChanging();
			m_currentConfiguration = configuration;
			RaiseConfigurationChanged();
		}

		internal void AttachConfigurationHandler(IHandlesDualDomainConfiguation configurationHandler)
		{
			// Only the first handler is kept. Later attempts are logged as warnings and ignored.
			if (m_configurationHandler!=null)
			{
				Tracer.TraceEvent(TraceEventType.Warning, 0, "An attempt was made to attach multiple configuration handlers.");
				return;
			}
			m_configurationHandler = configurationHandler;
		}

		public event EventHandler ConfigurationChanging;

		private void RaiseConfigurationChanging()
		{
			ConfigurationChanging?.Invoke(this, EventArgs.Empty);
			m_configurationHandler?.HandleConfigurationChanging(m_currentConfiguration);
		}

		public event EventHandler ConfigurationChanged;

		private void RaiseConfigurationChanged()
		{
			ConfigurationChanged?.Invoke(this, EventArgs.Empty);
			m_configurationHandler?.HandleConfigurationChanged(m_currentConfiguration);
		}

		private void HandleDeviceNameChanged(object sender, EventArgs e) => UpdateConfiguration();

		private void HandleVirtualTieLineCountChanged(object sender, EventArgs e) => UpdateConfiguration();

		ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationAtTdmPortNumber(int tdmPortNumber)
		{
			// The cast is needed because TdmPortNumber is an explicit interface member of
			// DeviceConfiguration, and it reports the MADI port number.
			var currentDevice = (ISpecifiesDualDomainDevice)CloseReference;
			return tdmPortNumber == currentDevice.TdmPortNumber ? CloseReference : null;
		}

		ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationOfDevice(string deviceName)
		{
			// The comparison is ordinal and case-sensitive. A null name matches only a null
			// current name, which configurations built here never have.
			return string.Equals(deviceName, CloseReference.DeviceName) ? CloseReference : null;
		}
	}
}
