/*
 * Keeps each configured Dante device's streaming node in step with sample rate changes. The
 * constructor hooks the configured-device detector's detect, change and remove events and
 * subscribes to every device already configured, so device rate changes reach
 * OnDeviceAudioSampleRateChanged. A change on one device rebuilds only that device's node, while a
 * console-wide change rebuilds the nodes of all configured devices. Either path then tells the
 * usage reporters to recompute.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.DualDomainRouting
{
	public abstract class DeviceSampleRateHandler
	{
		private readonly StreamingNodeBuilder streamingNodeBuilder;
		private readonly IProvidesResourcesUsageReportersForAggregation usageReporter;
		private readonly ConfiguredDeviceDetector configuredDeviceDetector;

		protected DeviceSampleRateHandler( StreamingNodeBuilder streamingNodeBuilder, ConfiguredDeviceDetector configuredDeviceDetector, IProvidesResourcesUsageReportersForAggregation usageReporter )
		{
			PriroraAssert.Assert( streamingNodeBuilder != null );
			PriroraAssert.Assert( configuredDeviceDetector != null );
			PriroraAssert.Assert( usageReporter != null );

			this.streamingNodeBuilder = streamingNodeBuilder;
			this.configuredDeviceDetector = configuredDeviceDetector;
			this.configuredDeviceDetector.DetectedConfiguredDevice += OnDetectedConfiguredDevice;
			this.configuredDeviceDetector.DeviceConfigurationChanged += OnDeviceConfigurationChanged;
			this.configuredDeviceDetector.PreConfiguredDeviceRemoved += OnPreConfiguredDeviceRemoved;
			// Devices configured before this handler existed raise no detection event, so they are
			// subscribed here directly.
			this.configuredDeviceDetector.ConfiguredDevices.ForEach( RegisterForSampleRateChanges );

			this.usageReporter = usageReporter;
			// The console rate applies to every device at once, so this one subscription drives
			// the rebuild of all configured devices.
			ConsoleSampleRateStatus.Instance.SampleRateChanged += OnConsoleSampleRateChanged;
		}

		private void OnDeviceConfigurationChanged( object sender, ConfiguredDualDomainDeviceEventArgs e )
		{
			var activeDevice = e.DanteDevice;

			if( activeDevice is null )
			{
				return;
			}

			activeDevice.AudioSampleRateChanged -= OnDeviceAudioSampleRateChanged; // Just in case we were already registered in a prior configuration.
			activeDevice.AudioSampleRateChanged += OnDeviceAudioSampleRateChanged;
		}

		private void OnPreConfiguredDeviceRemoved( object sender, DanteDeviceEventArgs e )
		{
			var activeDevice = e.DanteDevice;

			if ( activeDevice is null )
			{
				return;
			}

			activeDevice.AudioSampleRateChanged -= OnDeviceAudioSampleRateChanged;
		}

		private void OnDetectedConfiguredDevice( object sender, ConfiguredDualDomainDeviceEventArgs e )
		{
			var danteDevice = e.DanteDevice;

			if ( danteDevice is null )
			{
				return;
			}
            
			danteDevice.AudioSampleRateChanged += OnDeviceAudioSampleRateChanged;
		}

		private void OnDeviceAudioSampleRateChanged( object sender, EventArgs e )
		{
			// Only a DanteDeviceDriver sender can be rebuilt; any other sender is ignored.
			if ( !( sender is DanteDeviceDriver danteDevice ) )
			{
				return;
			}

			RebuildStreamingNode( danteDevice );
			NotifyReportersOfSampleRateChange();
		}

		private void OnConsoleSampleRateChanged( object sender, SampleRateEventArgs e )
		{
            // Rebuilds run one device at a time in the detector's order; a failing device is only
            // traced and does not stop the rest.
            configuredDeviceDetector.ConfiguredDevices.ForEach( RebuildStreamingNode );
			NotifyReportersOfSampleRateChange();
		}

		private void RebuildStreamingNode( DanteDeviceDriver device )
		{
			// A false result is logged as an error and not thrown, so reporters are still notified
			// after a failed rebuild.
			if( !streamingNodeBuilder.RebuildStreamingNode( device ) )
			{
				trace.TraceEvent( TraceEventType.Error, 0, "RebuildStreamingNode({0}): failed to rebuild streaming node; routing will not be possible at the target device.", device.Name );
			}
		}

		private void NotifyReportersOfSampleRateChange()
		{
            // Cast requires every reporter to be a DeviceResourcesUsageReporter or null;
            // WhereNotNull then drops the null entries.
            usageReporter.Reporters.Cast<DeviceResourcesUsageReporter>().WhereNotNull().ForEach( reporter => reporter.HandleSampleRateChanged() );
		}

		private void RegisterForSampleRateChanges( DanteDeviceDriver device )
		{
			device.AudioSampleRateChanged += OnDeviceAudioSampleRateChanged;
		}

		private static readonly System.Diagnostics.TraceSource trace = new PRIRORA.Severity.SeverityTraceSource( "DualDomainRouting.DeviceSampleRateHandler", System.Diagnostics.SourceLevels.Information );
	}
}
