/*
 * Provides the I/O device environment: one container of services, built when the composition
 * framework creates this shared export. The constructor receives the router, streaming node
 * factory and terminal lookup by injection, registers them alongside the platform's registry and
 * manager singletons and new MIDI and operating-level providers, and publishes itself through the
 * static Instance only once the container is complete.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;

using PRIRORA.DspIO;
using PRIRORA.GpiIO;
using PRIRORA.MidiIO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TalbeVik.IO;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using IBuildsFirmwareVersionData = PRIRORA.RalneRen.Platform.IO.IBuildsFirmwareVersionData;

namespace PRIRORA.ConsoleIO
{
	[Export(typeof(IEnvironment))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public sealed class DeviceEnvironment : IEnvironment
	{
		private static readonly SeverityTraceSource KTraceSource = new SeverityTraceSource("ConsoleIO.DeviceEnvironment");

		private static DeviceEnvironment theInstance;

		public static DeviceEnvironment Instance
		{
			get { return theInstance; }
			private set { theInstance = value; }
		}

		private readonly Container services;

		[ImportingConstructor]
		private DeviceEnvironment(Router router, StaticStreamingNode.Factory tdmNodeFactory,
			ILooksUpLocalHostTdmTerminals bulkAddressLookup)
		{
			// Only one environment may be built; Instance is set at the end of a successful
			// construction.
			PriroraAssert.Assert(Instance == null, "Instance == null");

			try
			{
				var building = new Container();
				building.Register<DspSignalRouter>(DspSignalRouter.Instance);
				building.Register<DspIoRegistry>(DspIoRegistry.Instance);
				building.Register<GpiIoRegistry>(GpiIoRegistry.Instance);
				building.Register<MidiIoRegistry>(MidiIoRegistry.Instance);
				building.Register<NetManager>(NetManager.Instance);
				building.Register<Router>(router);
				building.Register<StaticStreamingNode.Factory>(tdmNodeFactory);
				building.Register<ILooksUpLocalHostTdmTerminals>(bulkAddressLookup);
				// global:: is needed because ConsoleIO alone would resolve to the enclosing
				// PRIRORA.ConsoleIO namespace.
				building.Register<IHasMidiControllers>(new global::ConsoleIO.AudioEngineMidiControllers());
				building.Register<IProvidesOperatingLevel>(new OperatingLevelProvider());

				IOFirmwareUpdater firmwareUpdater = AudioEngineLib.AudioEngine.Instance.IoFirmwareUpdater;
				// The firmware version builder is registered only when the audio engine has an
				// updater, so the container may lack it.
				if (firmwareUpdater != null)
				{
					building.Register<IBuildsFirmwareVersionData>(firmwareUpdater.VersionDataBuilder);
				}

				services = building;
			}
			catch (Exception exception)
			{
				KTraceSource.TraceEvent(TraceEventType.Error, 0, "Error in I/O device environment init: {0}", exception);
				services = null;
				// The error is logged and rethrown, so construction fails and Instance stays
				// unset.
				throw;
			}

			Instance = this;
		}


		public Container Services
		{
			get { return services; }
		}
	}
}
