using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Object for monitoring router devices.
    /// </summary>
    /// <typeparam name="TSourceDevice">
    /// The type of device that has routes to a device.
    /// </typeparam>
    /// <typeparam name="TDestinationDevice">
    /// The type of devices to which other devices have routes.
    /// </typeparam>
    public abstract class ActionDesignerServerLayout<TSourceDevice, TDestinationDevice>
        where TSourceDevice : class, FormSetServerLayout
        where TDestinationDevice : class, FormSetServerLayout
    {
        /// <summary>
        /// Recursion is disallowed, so code holding this lock must not call back into anything that
        /// takes it again; the extension hooks run while the write lock is held.
        /// </summary>
        private readonly ReaderWriterLockSlim m_syncLock =
            new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        private readonly MethodSettingsServerLayout<TSourceDevice, TDestinationDevice> m_editors;

        private readonly TemplateListServerLayout m_routers;

        /// <summary>
        /// Monitors are keyed by device and created or dropped only by the device added and removed
        /// handlers, always under the write lock.
        /// </summary>
        private readonly Dictionary<TDestinationDevice,
            DialogServerLayout<TDestinationDevice>> m_destinationDeviceMonitors
            = new Dictionary<TDestinationDevice, DialogServerLayout<TDestinationDevice>>();

        private readonly Dictionary<TSourceDevice,
            DialogServerLayout<TSourceDevice>> m_sourceDeviceMonitors
            = new Dictionary<TSourceDevice, DialogServerLayout<TSourceDevice>>();

        protected ActionDesignerServerLayout(
            MethodSettingsServerLayout<TSourceDevice, TDestinationDevice> editors,
            TemplateListServerLayout routers)
        {
            m_editors = editors;
            m_routers = routers;
            
            // Handlers are attached in the constructor and never detached, so this object stays
            // reachable for as long as the editors and routers that raise these events.
            m_editors.DisconnectAspect.activeManager += Router_SourceDeviceAdded;
            m_editors.DisconnectAspect.wrapperDisposed += Router_SourceDeviceRemoved;

            m_editors.QuoteReference.activeManager += Router_DestinationDeviceAdded;
            m_editors.QuoteReference.wrapperDisposed += Router_DestinationDeviceRemove;

            // Route events drive the refresh of the monitors on both ends of each route.
            m_routers.QuoteReference.firstName
                += Router_RouteAdded;
            m_routers.QuoteReference.filterInitialized += Router_RouteRemoved;
        }

        /// <summary>
        /// The trace source used for reporting.
        /// </summary>
        protected abstract PRIRORA.Severity.SeverityTraceSource UncheckMethod
        {
            get;
        }

        /// <summary>
        /// The source devices in the system.
        /// </summary>
        public MethodSettingsServerLayout<TSourceDevice, TDestinationDevice> EditDrive
        {
            get
            {
                return m_editors;
            }
        }

        /// <summary>
        /// The lock object for the device monitors dictionaries.
        /// </summary>
        protected ReaderWriterLockSlim AttachContext
        {
            get
            {
                return m_syncLock;
            }
        }

        /// <summary>
        /// The router devices in the system.
        /// </summary>
        public TemplateListServerLayout CloseFunction
        {
            get
            {
                return m_routers;
            }
        }

        /// <summary>
        /// Gets the monitor for the specified destination device.
        /// </summary>
        /// <param name="destinationDevice">The destination device.</param>
        /// <returns>
        /// The monitor for the destination device; or null if the device is not monitored.
        /// </returns>
        public DialogServerLayout<TDestinationDevice> ExitPlugin(TDestinationDevice destinationDevice)
        {
            // The lock taken here is not the write lock used by the add and remove handlers, so
            // lookups run under a separate lock mode from the changes to the dictionaries.
            using (Utils.ToolboxHelperServerLayout.EnablePane(m_syncLock))
            {
                DialogServerLayout<TDestinationDevice> deviceMonitor;

                // A device that is unknown or already removed yields null and a warning rather
                // than an exception, so callers must check the result for null.
                if (!m_destinationDeviceMonitors.TryGetValue(destinationDevice, out deviceMonitor))
                {
                    UncheckMethod.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "Failed to find monitoring object for routes into {0}.",
                        destinationDevice);
                }

                return deviceMonitor;
            }
        }

        /// <summary>
        /// Gets the monitor for the specified source device.
        /// </summary>
        /// <param name="sourceDevice">The source device.</param>
        /// <returns>
        /// The monitor for the source device; or null if the device is not monitored.
        /// </returns>
        public DialogServerLayout<TSourceDevice> BatchBuildIcon(TSourceDevice sourceDevice)
        {
            using (Utils.ToolboxHelperServerLayout.EnablePane(m_syncLock))
            {
                DialogServerLayout<TSourceDevice> deviceMonitor;

                if (!m_sourceDeviceMonitors.TryGetValue(sourceDevice, out deviceMonitor))
                {
                    UncheckMethod.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "Failed to find monitoring object for routes from {0}.",
                        sourceDevice);
                }

                return deviceMonitor;
            }
        }

        /// <summary>
        /// Provides an extension hook for when a source device is added.
        /// </summary>
        /// <param name="source">The added source device.</param>
        protected virtual void GenerateDockingPane(TSourceDevice source)
        {
        }

        /// <summary>
        /// Provides an extension hook for when a source device is removed.
        /// </summary>
        /// <param name="source">The removed source device.</param>
        protected virtual void DisableWindow(TSourceDevice source)
        {
        }

        /// <summary>
        /// Provides an extension hook for when a destination device is added.
        /// </summary>
        /// <param name="destination">The added destination device.</param>
        protected virtual void SortReference(TDestinationDevice destination)
        {
        }

        /// <summary>
        /// Provides an extension hook for when a destination device is removed.
        /// </summary>
        /// <param name="destination">The removed destination device.</param>
        protected virtual void ExitActivator(TDestinationDevice destination)
        {
        }

        /// <summary>
        /// Updates the device monitors from the specified route.
        /// </summary>
        /// <param name="route">The route to update the device monitors with.</param>
        private void UpdateDeviceMonitors(PRIRORA.RoutingEngine.Route route)
        {
            // The same port variable receives both lookups' output; its value is not used after
            // either call.
            int port;
            var destinationRouter = m_editors.QuoteReference.SortReference(
                route.Destination.Address, out port);
            // An address that resolves to no destination device is skipped, and the source end is
            // still refreshed.
            if (destinationRouter != null)
            {
                var destinationDeviceMonitor = ExitPlugin(destinationRouter);
                if (destinationDeviceMonitor != null)
                {
                    destinationDeviceMonitor.PrintStub();
                }
            }

            // The source end is refreshed even when the destination end could not be resolved.
            var sourceRouter = m_editors.DisconnectAspect
                .SortReference(route.Source.Address, out port);
            if (sourceRouter != null)
            {
                var sourceDeviceMonitor = BatchBuildIcon(sourceRouter);
                if (sourceDeviceMonitor != null)
                {
                    sourceDeviceMonitor.PrintStub();
                }
            }
        }

        /// <summary>
        /// Handles source device added events.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="args">The event data.</param>
        private void Router_SourceDeviceAdded(
            Object sender,
            PRIRORA.SolraLor.RegistrationEventArgs<OutlineStackServerLayout<TSourceDevice>> args)
        {
            // A monitor is built over a new pane for the device rather than over the registration
            // item itself.
            var sourceDevice = args.Item.SearchPartition;
            var sourceAliasPane
                = new OutlineStackServerLayout<TSourceDevice>(sourceDevice, args.Item.DeployIcon);
            // Indexer assignment replaces any monitor already held for the device, so a repeated
            // add event leaves one monitor instead of throwing.
            using (Utils.ToolboxHelperServerLayout.LoadPage(AttachContext))
            {
                m_sourceDeviceMonitors[sourceDevice]
                    = new DialogServerLayout<TSourceDevice>(sourceAliasPane);
                // The hook runs inside the write lock; an override must not call ExitPlugin or
                // BatchBuildIcon, which would try to take the lock again and throw under
                // NoRecursion.
                GenerateDockingPane(sourceDevice);
            }
        }

        /// <summary>
        /// Handles source device removed events.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="args">The event data.</param>
        private void Router_SourceDeviceRemoved(
            Object sender,
            PRIRORA.SolraLor.RegistrationEventArgs<OutlineStackServerLayout<TSourceDevice>> args)
        {
            var firstDevice = args.Item.SearchPartition;

            using (Utils.ToolboxHelperServerLayout.LoadPage(AttachContext))
            {
                // Removing a device that has no monitor is a no-op, but the hook still runs.
                m_sourceDeviceMonitors.Remove(firstDevice);
                DisableWindow(firstDevice);
            }
        }

        /// <summary>
        /// Handles destination device added events.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="args">The event data.</param>
        private void Router_DestinationDeviceAdded(
            Object sender,
            PRIRORA.SolraLor.RegistrationEventArgs<OutlineStackServerLayout<TDestinationDevice>> args)
        {
            var destinationDevice = args.Item.SearchPartition;
            var destinationAliasPane
                = new OutlineStackServerLayout<TDestinationDevice>(destinationDevice, args.Item.DeployIcon);
            using (Utils.ToolboxHelperServerLayout.LoadPage(AttachContext))
            {
                // A repeated add for the same destination replaces its monitor.
                m_destinationDeviceMonitors[destinationDevice]
                    = new DialogServerLayout<TDestinationDevice>(destinationAliasPane);
                // Runs under the write lock, with the same no-reentry rule as the source hook.
                SortReference(destinationDevice);
            }
        }

        /// <summary>
        /// Handles destination device removed events.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="args">The event data.</param>
        private void Router_DestinationDeviceRemove(
            Object sender,
            PRIRORA.SolraLor.RegistrationEventArgs<OutlineStackServerLayout<TDestinationDevice>> args)
        {
            var destinationDevice = args.Item.SearchPartition;

            using (Utils.ToolboxHelperServerLayout.LoadPage(AttachContext))
            {
                m_destinationDeviceMonitors.Remove(destinationDevice);
                ExitActivator(destinationDevice);
            }
        }

        /// <summary>
        /// Performs any recovery required after a route has been 
        /// added to the router.
        /// </summary>
        /// <param name="route">The route that was added.</param>
        private void OnRouteAdded(PRIRORA.RoutingEngine.Route route)
        {
            // Added and removed routes get the same treatment: the monitors on both ends are
            // refreshed.
            UpdateDeviceMonitors(route);
        }

        /// <summary>
        /// Performs any recovery required after a route has been 
        /// removed from the router.
        /// </summary>
        /// <param name="route">The route that was removed.</param>
        private void OnRouteRemoved(PRIRORA.RoutingEngine.Route route)
        {
            UpdateDeviceMonitors(route);
        }

        /// <summary>
        /// Handles route added events.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="args">The event data.</param>
        private void Router_RouteAdded(Object sender, NodeProviderServerLayout args)
        {
            OnRouteAdded(args.LoadPage);
        }

        /// <summary>
        /// Handles route removed events.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="args">The event data.</param>
        private void Router_RouteRemoved(Object sender, NodeProviderServerLayout args)
        {
            OnRouteRemoved(args.LoadPage);
        }
    }
}
