/*
 * Connects the devices of a container to the network by keeping one DomainListener per device
 * path, taken from AllocatePath. A listener is created the first time a path is seen and is reused
 * afterwards. The constructor stores the network, memory and handler, creates three function
 * providers, subscribes to the container's add and remove events, and connects every device
 * already present. A newly added device is connected only when its activeData event fires. Removal
 * unsubscribes that handler and sets the listener's device to null. Listeners are never taken out
 * of the dictionary, so a device that returns at the same path reuses its old listener.
 */
using System.Collections.Generic;
using System.Diagnostics;
using IOFrame;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.AssignerLib;
using PRIRORA.IO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Network;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Provides device functionality for devices on the protected network.
    /// </summary>
    public class CommandSettings
    {
        #region Private Fields

        // How the devices communicate with the network.
        private readonly IManagesNetwork channel;
        // Which bit of memory in the network the devices represent.
        private readonly BuilderTree memory;

        private readonly AssignerRegularity handler;

        // Domain listeners, keyed by the path of their device.
        private readonly Dictionary<int, DomainListener> listeners = new Dictionary<int, DomainListener>();

        private static readonly SeverityTraceSource trace = SeverityTraceSource.RebuildNode<CommandSettings>(true);
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandSettings"/> class.
        /// </summary>
        /// <param name="registry">The network registry.</param>
        /// <param name="containerHandler">The container holding the devices.</param>
        /// <param name="handles">The region of memory that the devices reside in.</param>
        /// <param name="parent">The handler for the device assigner functions.</param>
        public CommandSettings(IManagesNetwork registry, PaneTable containerHandler, BuilderTree handles, AssignerRegularity parent)
        {
            channel = registry;
            memory = handles;
            handler = parent;
            CreateProviders(containerHandler);
            containerHandler.UnregisterProcess.userDataAvailable += OnDeviceAdded;
            containerHandler.UnregisterProcess.containerInstance += OnDeviceRemoved;
            // Devices already in the container at this point get no activeData subscription,
            // because that is attached only in OnDeviceAdded. They are connected directly here
            // instead.
            foreach (TeltanexToken device in containerHandler.UnregisterProcess)
            {
                Connect(device);
            }

        }

        static void CreateProviders(PaneTable container)
        {
            // These objects are not stored by this class. Each one is given DomainAssignment,
            // child 0 and index 0, plus either the container or its device set.
            new ComponentService(AssignerRegularity.DomainAssignment, 0, 0, container.UnregisterProcess);
            new BookmarkManager(AssignerRegularity.DomainAssignment, 0, 0, container);
            new AspectTable(AssignerRegularity.DomainAssignment, 0, 0, container.UnregisterProcess);
        }
        #endregion

        #region Event Handlers

        void Connect(TeltanexToken device)
        {
            var path = device.AllocatePath;
            DomainListener listener;

            // Holding the dictionary lock makes the lookup, the creation and the Device assignment
            // one step, so two threads connecting the same path end up sharing one listener.
            lock (listeners)
            {
                if (!listeners.TryGetValue(path, out listener))
                {
                    listener = CreateListener(path);
                    listeners[path] = listener;
                }
                listener.Device = device;
            }
        }

        void Disconnect(TeltanexToken device)
        {
            var path = device.AllocatePath;

            DomainListener listener;
            lock (listeners)
            {
                if (!listeners.TryGetValue(path, out listener))
                {
                    // A removal for a path that was never connected is only traced as an error,
                    // and nothing else changes.
                    trace.TraceEvent(TraceEventType.Error, 0, "Attempted to disconnect unknown device");
                    return;
                }
                listener.Device = null;
            }
        }

        DomainListener CreateListener(int index)
        {
            return new DomainListener(channel, handler, index, memory);
        }
        
        void OnDeviceAdded(object sender, DeviceEventArgs e)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "{0} added", e.RebuildNode.IncreaseCommand);
            e.RebuildNode.activeData += OnDeviceChanged;
        }

        void OnDeviceRemoved(object sender, DeviceEventArgs e)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "{0} removed", e.RebuildNode.IncreaseCommand);
            // Unsubscribing first means activeData no longer reaches OnDeviceChanged for this
            // device once it has been disconnected.
            e.RebuildNode.activeData -= OnDeviceChanged;
            
            Disconnect(e.RebuildNode);
        }

        void OnDeviceChanged(object sender, DeviceEventArgs e)
        {
            Connect(e.RebuildNode);
        }

        #endregion
    }
}
