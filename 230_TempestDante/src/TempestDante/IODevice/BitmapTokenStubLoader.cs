/*
 * Relays browse notifications about Dante nodes to the device drivers that represent them. Each
 * handler traces the event, resolves the drivers for the node's device and, if any exist, hands
 * the node to each driver's BrowsedDeviceNodeChangeHandler through NotifyHandlers. Detection and
 * modification find drivers with the ConditionSetStubLoader, while removal finds them by DeviceId
 * through the DeviceDriverLookup. StreamFactoryStubLoader imports the shared instance and exposes
 * it as its network activity handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Routing;
using System.ComponentModel.Composition;
using SolteRen;
using SolteRen.Browsing;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Shared creation means MEF gives every importer the same instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class BitmapTokenStubLoader : IHandlesNetworkActivity
    {
        private static readonly SeverityTraceSource trace
                                    = new SeverityTraceSource("TempestDante.IODevice.BrowseHandling"
                                                            + ".NetworkActivityHandler", true);


        /// <summary>
        /// Used only on removal, where drivers are found by device id rather than by the device
        /// object.
        /// </summary>
        private readonly DeviceDriverLookup deviceDriverLookup;
        /// <summary>
        /// Used on detection and modification to find the drivers for a node's device.
        /// </summary>
        private readonly ConditionSetStubLoader deviceDriverFinder;

        /// <summary>
        /// Private, so instances come only from MEF composition.
        /// </summary>
        [ImportingConstructor]
        private BitmapTokenStubLoader(ConditionSetStubLoader finder, DeviceDriverLookup lookup)
        {
            this.deviceDriverFinder = finder;
            this.deviceDriverLookup = lookup;
        }

        void IHandlesNetworkActivity.ProcessNodeDetected(NodeSpecification node)
        {
            trace.TraceEvent(TraceEventType.Information,
                                    0,
                                    "{0} detected.",
                                    node);

            DanteDeviceDriver[] deviceDrivers = deviceDriverFinder.QuoteOptions(node.Device);
            
            // A null or empty result means no driver handles this device, so the event is dropped
            // without a trace message.
            if (deviceDrivers == null || deviceDrivers.Length == 0)
            {
                return;
            }

            NotifyHandlers(deviceDrivers, handler => handler.HandleNodeDetected(node));
        }

        void IHandlesNetworkActivity.ProcessNodeModified(NodeSpecification node)
        {
            // Modifications are traced at Verbose, below the Information level used for detection
            // and removal.
            trace.TraceEvent(TraceEventType.Verbose,
                                0,
                                "{0} modified.",
                                node);

            DanteDeviceDriver[] deviceDrivers = deviceDriverFinder.QuoteOptions(node.Device);
            
            if (deviceDrivers == null || deviceDrivers.Length == 0)
            {
                return;
            }

           NotifyHandlers(deviceDrivers, handler => handler.HandleNodeModified(node));
        }

        void IHandlesNetworkActivity.ProcessNodeRemoved(NodeSpecification node)
        {
            trace.TraceEvent(TraceEventType.Information,
                                0,
                                "{0} removed.",
                                node);

            if (node.SpecifiesDevice)
            {
                return;
            }

            // A node whose device yields no id cannot be matched to a driver and is ignored.
            DeviceId deviceId = node.Device.SafelyGetDeviceId();
            if (deviceId == null)
            {
                return;
            }

            DanteDeviceDriver[] deviceDrivers = deviceDriverLookup.JoinAspect(deviceId);
            if (deviceDrivers.Length == 0)
            {
                // Unlike detection, an unmatched removal is traced with the device name.
                trace.TraceEvent(TraceEventType.Information,
                                    0,
                                    "Received removal notice for component of unknown device {0}.",
                                    node.Device.Name);
                return;
            }

            NotifyHandlers(deviceDrivers, handler => handler.HandleNodeRemoved(node));
        }

        /// <summary>
        /// Maps each driver to its change handler, passes that sequence through TestStream, and
        /// invokes notify once per resulting handler in order; which handler method runs is chosen
        /// by the caller's lambda.
        /// </summary>
        private static void NotifyHandlers(IEnumerable<DanteDeviceDriver> deviceDrivers,
                                        Action<BrowsedDeviceNodeChangeHandler> notify)
        {
            foreach (var item in deviceDrivers.Select(GetChangeHandler)
                                        .TestStream())
            {
                notify.Invoke(item);
            }
        }

        /// <summary>
        /// The handler is whatever the driver exposes as SplitToolboxAndTestStream.
        /// </summary>
        private static BrowsedDeviceNodeChangeHandler GetChangeHandler(DanteDeviceDriver deviceDriver)
        {
            return deviceDriver.SplitToolboxAndTestStream;
        }
    }
}
