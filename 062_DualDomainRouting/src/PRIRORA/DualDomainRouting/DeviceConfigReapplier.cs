using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.DualDomainRouting
{
	/// <summary>
	///   Handles the application of dual-domain configuration to Dante device drivers.
	/// </summary>
	public abstract class DeviceConfigReapplier
	{
		/// <summary>
		/// This source is set to Information so that each application of the configuration is
		/// recorded.
		/// </summary>
		private static readonly TraceSource s_trace =
			new SeverityTraceSource("DualDomainRouting.DeviceConfigReapplier", SourceLevels.Information);

		private readonly StreamingNodeBuilder m_streamingNodeBuilder;
		private readonly DeviceDriverLookup m_deviceDriverLookup;

		/// <summary>
		///   Initialises a new <see cref="DeviceConfigReapplier"/> instance.
		/// </summary>
		/// <param name="streamingNodeBuilder">
		///   The <see cref="StreamingNodeBuilder"/> to use to rebuild streaming nodes in the application of
		///   dual-domain configuration to devices.
		/// </param>
		/// <param name="deviceDriverLookup">
		///   The <see cref="DeviceDriverLookup"/> to use to find Dante drivers to apply updates to in <see
		///   cref="ApplyDualDomainConfigToDanteDriver(ISpecifiesDualDomainDevice)"/>.
		/// </param>
		protected DeviceConfigReapplier(StreamingNodeBuilder streamingNodeBuilder,
			DeviceDriverLookup deviceDriverLookup)
		{
			// Both collaborators must be non-null for the lifetime of the instance; no later code
			// null-checks them.
			PriroraAssert.Assert(streamingNodeBuilder != null, "streamingNodeBuilder != null");
			PriroraAssert.Assert(deviceDriverLookup != null, "deviceDriverLookup != null");

			m_streamingNodeBuilder = streamingNodeBuilder;
			m_deviceDriverLookup = deviceDriverLookup;
		}

		/// <summary>
		///   Applies the supplied dual-domain configuration to the Dante device driver corresponding to the supplied
		///   dual-domain device.
		/// </summary>
		/// <param name="configuration">
		///   The configuration to apply to the device driver.
		/// </param>
		public void ApplyDualDomainConfigToDanteDriver(ISpecifiesDualDomainDevice configuration)
		{
			PriroraAssert.Assert(configuration != null, "configuration != null");

			string danteDeviceName = configuration.DeviceName;

			if (danteDeviceName == null)
				return;

			// find the driver
			var danteDeviceDriver = 
				m_deviceDriverLookup.GetDeviceDrivers(danteDeviceName, false).FirstOrDefault();

			if (danteDeviceDriver == null)
				return;

			s_trace.TraceEvent(TraceEventType.Information, 0, "Applying VTL/DDR configuration {0}.", configuration);

			// now apply the config to the driver
			danteDeviceDriver.ApplyDualDomainChannelsConfiguration(configuration);

			// and try to rebuild the streaming nodes it's a member of
			bool routingUpdateStatus = m_streamingNodeBuilder.RebuildStreamingNode(danteDeviceDriver);

			// A failed rebuild is only traced, never thrown. AppliedConfiguration still fires, so
			// subscribers can't tell that the rebuild failed.
			if (!routingUpdateStatus)
				s_trace.TraceEvent(TraceEventType.Error, 0, "ApplyLatestConfigurationToDevice({0}): failed to rebuild "+
					"streaming node; routing will not be possible at the target device.", configuration);

			// This is raised after the driver has been configured and the rebuild attempted, as
			// the event documentation promises.
			OnAppliedConfiguration(new DualDomainRoutingConfigurationEventArgs(configuration));
		}

		/// <summary>
		///   Informs subscribers (*after* dual-domain config has been applied to the dante device driver that belongs
		///   to it) that dual-domain config has been applied with the new config.
		/// </summary>
		public event EventHandler<DualDomainRoutingConfigurationEventArgs> AppliedConfiguration;

		private void OnAppliedConfiguration(DualDomainRoutingConfigurationEventArgs dualDomainRoutingConfigurationEventArgs)
		{
			// The handler is read once by ?. so unsubscribing on another thread can't cause a null
			// call.
			AppliedConfiguration?.Invoke(this, dualDomainRoutingConfigurationEventArgs);
		}
	}
}
