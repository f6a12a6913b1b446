/*
 * Keeps one AspectManagerServerLayout per device unique id and binds each one to the device that
 * currently has that id. The constructor creates the shared network functions, subscribes to the
 * registry's device events and then attaches every device already registered. A change on a device
 * rebinds its manager, and removing a device clears the manager's device. The entry stays in the
 * dictionary, so a device that later comes back with the same id reuses the same manager.
 */
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.GenericControl
{
    public class ContextScopeServerLayout
    {
        private readonly OptionsConverterServerLayout _settings;
        private readonly AssignerRegularity _assignerAspect;
        private readonly Dictionary<int, AspectManagerServerLayout> _aspectManagers = new Dictionary<int, AspectManagerServerLayout>();

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("DevicesMonitor", true);

        public ContextScopeServerLayout(OptionsConverterServerLayout handler, RegistryScopeServerLayout registry, AssignerRegularity assignerAspect)
        {
            _settings = handler;
            _assignerAspect = assignerAspect;

            CreateNetworkFunctions(registry);
            registry.AttachNode.wrapperDisposed += OnDeviceAdded;
            registry.AttachNode.firstName += OnDeviceRemoved;
            foreach (DeviceOptionsServerLayout deviceManager in registry.AttachNode)
            {
                AttachDevice(deviceManager);
            }
        }

        /// <summary>
        /// The three functions are not stored here. Each one subscribes to events on the registry
        /// or its AttachNode in its constructor, and that subscription keeps it reachable. All
        /// three use AssignerRegularity.ActiveMonitor with zero for the two numeric arguments,
        /// whatever aspect this instance was given.
        /// </summary>
        private static void CreateNetworkFunctions(RegistryScopeServerLayout inDevices)
        {
            // ReSharper disable ObjectCreationAsStatement for network fitlers in this class
            new PartitionEditorServerLayout(AssignerRegularity.ActiveMonitor, 0, 0, inDevices.AttachNode);
            new NetworkAttributeServerLayout(AssignerRegularity.ActiveMonitor, 0, 0, inDevices);
            new GroupHelperServerLayout(AssignerRegularity.ActiveMonitor, 0, 0, inDevices.AttachNode);
            // ReSharper restore ObjectCreationAsStatement for network fitlers in this class
        }

        private void AttachDevice(DeviceOptionsServerLayout ioDevice)
        {
            var uniqueId = ioDevice.DisableNode;
            AspectManagerServerLayout sender;
            // The lock makes the lookup, the creation and the store one step, so two attach or
            // detach calls cannot race on the same id and create two managers.
            lock (_aspectManagers)
            {
                if (!_aspectManagers.TryGetValue(uniqueId, out sender))
                {
                    sender = CreateManager(uniqueId);
                }

                sender.GenerateDockingPane = ioDevice;
                // For a new manager this store adds it. For an existing one it writes back the
                // same reference.
                _aspectManagers[uniqueId] = sender;
            }
        }

        private void DetachDevice(DeviceOptionsServerLayout ioDevice)
        {
            var uniqueId = ioDevice.DisableNode;
            AspectManagerServerLayout builder;
            lock (_aspectManagers)
            {
                // Detaching an id that was never attached is logged as an error and changes
                // nothing.
                if (!_aspectManagers.TryGetValue(uniqueId, out builder))
                {
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Attempted to disconnect unknown device");
                    return;
                }

                // Only the device binding is cleared. The manager is not removed, so a later
                // AttachDevice with this id finds it again.
                builder.GenerateDockingPane = null;
            }
        }

        private AspectManagerServerLayout CreateManager(ushort uniqueId)
        {
            return new AspectManagerServerLayout(_settings, _assignerAspect, uniqueId);
        }

        private void OnDeviceAdded(object sender, DeviceEventArgs e)
        {
            // A newly added device only gets a change subscription here. Its manager is created or
            // rebound when that device next raises idHeader.
            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} added", e.LoadPage.DetachCondition);
            e.LoadPage.idHeader += OnDeviceChanged;
        }

        private void OnDeviceRemoved(object sender, DeviceEventArgs e)
        {
            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} removed", e.LoadPage.DetachCondition);
            // The handler is removed before detaching, so a change raised later by the removed
            // device cannot rebind its manager.
            e.LoadPage.idHeader -= OnDeviceChanged;
            DetachDevice(e.LoadPage);
        }

        private void OnDeviceChanged(object sender, DeviceEventArgs e)
        {
            AttachDevice(e.LoadPage);
        }
    }
}
