/*
 * Two shared composition parts drive Dante routing. ProcessorBuilder builds one Processor from the
 * host environment, starts it at construction and starts it again on every interface-configuration
 * change, each time reading the configured NICs afresh. RoutingDeviceBuilder keeps routing devices
 * in step with the allocated browsing indices by comparing them with the registry on every change:
 * it builds devices for newly allocated indices and disposes those whose index has gone. Builds
 * run asynchronously and are registered by a continuation, so the pendingBuilds set of device
 * names stops a second build for a device name while one is already running.
 */
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.NetworkConfig;
using System;
using System.Linq;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.Severity;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;


namespace PRIRORA.TempestDante
{
	/// <summary>
	/// Triggers router operation on definition of a network environment and the configuration of network interfaces.
	/// </summary>
#pragma warning disable 1591
    // Methods are self-explanatory.
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IProvidesProcessor))]
	internal sealed class ProcessorBuilder : IProvidesProcessor
	{
		/// <summary>
		/// Built once in the constructor; every later StartRouting call starts this same instance
		/// again.
		/// </summary>
		private readonly Processor processor;
		private readonly IProvidesConfiguredInterfaces interfaceProvider;

        [ImportingConstructor]
		private ProcessorBuilder(EnvironmentAccessor environmentAccessor, IProvidesConfiguredInterfaces interfaces)
		{
			// Both fields must be set before StartRouting runs, and before the subscription can
			// deliver an event, because StartRouting reads both of them.
			processor = BuildProcessor(environmentAccessor.Environment);
			interfaceProvider = interfaces;
			interfaces.ConfiguredInterfacesChanged += HandleConfiguredInterfacesChanged;
			StartRouting();
		}

		/// <summary>
		/// There are three outcomes: a non-null configuration gives indices and shouldStart true;
		/// no configuration with ConfiguresToSpecification gives null and false; no configuration
		/// otherwise gives null and true, which the trace message describes as routing with
		/// defaults.
		/// </summary>
		private static PerNetworkResources<int> GetNicIndices(IProvidesConfiguredInterfaces provider, out bool shouldStart)
		{
			shouldStart = true;

			// Build per-network NIC indices, or exit quickly if NIC config not provided (or else provided as blank).
			PerNetworkResources<ManagerInterface> nics = provider.ConfiguredInterfaces;
			if (nics != null)
			{
                var appCfg = nics;
				var configuredNics = appCfg.Select(x => x.Value).ToArray();
				SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
					"TempestDante.Routing: routing will use {0}.",
					new object[] { configuredNics.Select(x => x.Name).AsString(false, true, " ") });

				// Indices are taken in the order the configured entries enumerate, e.g. NICs with
				// indices 7 and 3 give a resource built from the sequence 7, 3.
				return PerNetworkResources<int>.BuildFrom(configuredNics.Select(x => x.Index));
			}

			// This tells an explicit but blank configuration, which must block routing, apart from
			// no configuration at all.
			if (provider.ConfiguresToSpecification)
			{
				SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
					"TempestDante.Routing: host environment specified a blank NIC configuration; Dante routing can not be undertaken yet.");
				shouldStart = false;
			}
			else
			{
				SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
					"TempestDante.Routing: explicit network interface configuration has not been carried out; Dante routing will use defaults.");
			}
			return null;
		}

		private static Processor BuildProcessor(PRIRORA.DanteDotNet.Environment environment)
		{
			// CreateProcessorThread is passed as the thread factory, so the processor's threads
			// are created through it and registered with ThreadManager.
			var processor = new Processor(environment, DiagnosticResources.Trace, CreateProcessorThread);
			processor.SystemEventsTraceSource = SeverityTraces.SystemEventTrace;
			return processor;
		}

		private void HandleConfiguredInterfacesChanged(object sender, EventArgs e)
		{
			// This re-runs GetNicIndices, so a change to a blank specified configuration leaves
			// the processor without a new Start call.
			StartRouting();
		}

		private void StartRouting()
		{
			bool shouldStart;
			PerNetworkResources<int> networks = GetNicIndices(interfaceProvider, out shouldStart);
			if (shouldStart)
				processor.Start(networks, ThreadManager.Add);
		}

		/// <summary>
		/// This object's processor
		/// </summary>
		public Processor Processor
		{
			get
			{
				return processor;
			}
		}

		// Subroutine to build processor threads with debug names.
		private static Thread CreateProcessorThread(string name, ParameterizedThreadStart start)
		{
			Thread thread;
            // Background threads do not keep the process alive at shutdown; the name is what
            // appears in debuggers.
            var created = new Thread(start)
			{
				IsBackground = true,
				Name = name
			};
			thread = created;
			ThreadManager.Add(thread);
			return thread;
		}
	}

	/// <summary>
    /// Triggers and manages routing device creation and destruction in response
    /// to browsing table changes.
	/// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class RoutingDeviceBuilder :
        IServerBootstrapComponent
	{
        /// <summary>
        /// Serializes ValidateRoutingDevices, so overlapping index-change events cannot compare the
        /// same snapshot twice and issue duplicate builds or disposals.
        /// </summary>
        private readonly object syncRoot = new object();
		private readonly DeviceFactory deviceFactory;
		private readonly DirectoryQueueBuilderType querier;
        private readonly RoutingDeviceRegistry registry;
        /// <summary>
        /// Holds the names of devices whose asynchronous build has not yet reached
        /// RegisterBuiltDevice; this set is itself the lock object for that bookkeeping.
        /// </summary>
        private readonly HashSet<string> pendingBuilds =
            new HashSet<string>();
		private const string DebugNamePrefix = "TempestDante.RoutingDeviceBuilder";

		private static readonly TraceSource Trace =
			DiagnosticResources.Trace;

		[ImportingConstructor]
		private RoutingDeviceBuilder
		(
			DirectoryQueueBuilderType querier,
            IProvidesDeviceFactory factory,
			RoutingDeviceRegistry registry
		)
		{
			deviceFactory = factory.DeviceFactory;
			this.querier = querier;
			this.registry = registry;

			// No validation is run here, so devices are only built once the first
			// AllocatedIndicesChanged event arrives.
			querier.CheckAction.AllocatedIndicesChanged +=
				HandleAllocatedIndicesChanged;
            querier.DetachMethod.BrowsedDeviceNameChanged +=
                HandleBrowsedDeviceNameChanged;
		}

        private void ValidateRoutingDevices()
        {
            Trace.TraceEvent
                (TraceEventType.Start, 0, "ValidateRoutingDevices");
            try
            {
                lock(syncRoot)
                {
                    var allocatedIndices = querier.
                        CheckAction.
                        AllocatedIndices;
                    // The copy lets DisposeRoutingDevice deregister entries while the second loop
                    // enumerates, without touching the registry's own collection. It is taken
                    // before any build starts, and builds register later, so new devices are not
                    // in it.
                    var registeredIds = new HashSet<int>
                        ( registry.DevicesById.Keys );

                    {
                        // Example: allocated {1, 2, 3} and registered {2, 4} build indices 1 and 3
                        // and then dispose device 4.
                        var result = allocatedIndices.Where(x => !registeredIds.Contains(x));
                        foreach (var index in result)
                            BuildRoutingDevice(index);
                    }

                    {
                        var results = registeredIds.Where(n => !allocatedIndices.Contains(n));
                        foreach (var id in results)
                            DisposeRoutingDevice(id);
                    }
                }
            }
            finally
            {
                Trace.TraceEvent
                    (TraceEventType.Stop, 0, "ValidateRoutingDevices");
            }
        }

        /// <summary>
        /// Resolves index to browsed device ID and then to name, and gives up with a warning if
        /// either is null; a later validation retries, because the index still shows as
        /// unregistered.
        /// </summary>
        private void BuildRoutingDevice(int index)
        {
            Trace.TraceEvent(TraceEventType.Start, 0,
                "BuildRoutingDevice({0})", new object[] { index });

            try
            {
                var deviceId = querier.CheckAction.
                    GetDeviceIdByIndex(index);

                if (deviceId == null)
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0,
                        "BuildRoutingDevice({0}): " +
                        "failed to recover browsed device ID " +
                        "for provided browsing device index.",
                        new object[] { index });
                    return;
                }

                var deviceName = deviceId.ResolveIdToName();
                if (deviceName == null)
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0,
                        "BuildRoutingDevice({0}): " +
                        "failed to recover device name " +
                        "for provided browsing device index " +
                        "(browsed ID: {1}).",
                        new object[] { index, deviceId });
                    return;
                }

                // The registry check and the pendingBuilds insertion share the lock that
                // RegisterBuiltDevice takes for removal and registration, so a build finishing at
                // the same moment cannot fall between the check and the insertion.
                lock (pendingBuilds)
                {
                    var routingDevice = registry.
                        GetDeviceById(index);

                    if (routingDevice != null)
                    {
                        Trace.TraceEvent(TraceEventType.Warning, 0,
                            "BuildRoutingDevice({0}) for {1}: " +
                            "browsing index is already " +
                            "registered against \"{2}\".",
                            new object[]
                            {
                                index,
                                deviceName,
                                routingDevice.DebugName
                            });
                        return;
                    }

                    // The key is the device name, not the index. A build already pending for this
                    // name returns quietly, so two indices resolving to one name start only one
                    // build, registered against the first index.
                    if (!pendingBuilds.Add(deviceName))
                        return;

                    // The begin callback names the worker thread after the device being built, and
                    // the end callback clears that name.
                    var value = new TaskCallbacks();
                    value.BeginTaskCallback = () =>
                        ThreadManager.AddAndSetDebugName(
                            DebugNamePrefix +
                            " build " + @"""" + deviceName + @"""");
                    value.EndTaskCallback = () =>
                        ThreadManager.ClearDebugName();

                    // A ContinueWith with no options runs whether the build succeeded, returned
                    // null or faulted, so RegisterBuiltDevice always gets to clear the pending
                    // entry.
                    deviceFactory.BuildRemoteDeviceAsync(
                        deviceName, value).
                        ContinueWith
                        (task => RegisterBuiltDevice(task, index, deviceName));
                }
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0,
                    "BuildRoutingDevice({0})", new object[] { index });
            }
        }

        private void RegisterBuiltDevice(Task<RoutingDevice> task, int index, string deviceName)
        {
            // The continuation runs on a pool thread, so it gets its own debug name here, which
            // the finally block clears on every path.
            ThreadManager.AddAndSetDebugName(
                DebugNamePrefix +
                " register \"" + deviceName + "\"");
            try
            {
                // Result rethrows a faulted build as an AggregateException; the catch below then
                // removes the name from pendingBuilds, so a later build for that device can run.
                var device = task.Result;
                lock (pendingBuilds)
                {
                    // The name is removed before the null check, so a failed build can be tried
                    // again at the next validation.
                    pendingBuilds.Remove(deviceName);

                    if (device == null)
                    {
                       Trace.TraceEvent(TraceEventType.Warning, 0,
                           "BuildRoutingDevice({0}).Register: " +
                           "failed to build routing device.",
                           new object[] { index });
                        return;
                    }

                    // A failed registration is only logged at Error level. The built device is
                    // neither disposed nor retried here.
                    if (!registry.
                        Register
                            (index, device))
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0,
                            "BuildRoutingDevice({0}).Register: " +
                            "built routing device \"{1}\" but failed to register.",
                            new object[]
                            {
                                index,
                                device.DebugName
                            });
                    }
                }
            }
            catch
            {
                lock (pendingBuilds)
                {
                    pendingBuilds.Remove(deviceName);
                }
                throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// It throws ArgumentException for an unknown ID. ValidateRoutingDevices only passes IDs
        /// taken from the registry while holding syncRoot.
        /// </summary>
        private void DisposeRoutingDevice(int id)
        {
            Trace.TraceEvent(TraceEventType.Start, 0,
                "DisposeRoutingDevice({0})", new object[] { id });
            try
            {
                var device = registry.
                    GetDeviceById(id);

                if (device == null) throw new ArgumentException
                    (String.Format("No known {0} for ID {1}",
                        typeof(RoutingDevice),
                        id));

                // The device is deregistered before asynchronous disposal begins, so a following
                // validation may build a new device for the same index while the old one is still
                // being disposed.
                registry.Deregister(id);

                var value0 = new TaskCallbacks();
                value0.BeginTaskCallback = () =>
                    ThreadManager.AddAndSetDebugName(
                        DebugNamePrefix +
                        " dispose " + @"""" + device.DebugName + @"""");
                value0.EndTaskCallback = () =>
                    ThreadManager.ClearDebugName();

                // The returned task is not awaited, so disposal finishes in the background after
                // this method returns.
                deviceFactory.DisposeRoutingDeviceAsync(
                    device, value0);
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0,
                    "DisposeRoutingDevice({0})", new object[] { id });
            }
        }

        private void HandleAllocatedIndicesChanged
        (
            object sender,
            EventArgs e
        )
        {
            // This runs on whichever thread raises the event; syncRoot inside
            // ValidateRoutingDevices serializes concurrent raises.
            ValidateRoutingDevices();
        }

        private void HandleBrowsedDeviceNameChanged
        (
            object sender,
            NodeEventArgs e
        )
        {
        }
    }
}
