using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Network;
using PRIRORA.NetworkTypes.IODevice;
using DotParameter = PRIRORA.SolraLor.Parameters.Parameter;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Registers the device in a specific <see cref="Domain"/> and its channels with the network,
    /// and publishes the classification of that device.
    /// </summary>
    internal sealed class DomainListener
    {
        #region Private Fields

        // How the device can communicate with the network.
        private readonly IManagesNetwork network;

        // Describes the device assigner handler that manages assigner functions.
        private readonly AssignerRegularity handler;

        // Describes the child function hander where functions should be assigned.
        private readonly int childFunction;

        // Which bit of memory in the network the devices represent.
        private readonly BuilderTree memory;


        /// <summary>
        /// Guards the device and all registrations tied to it, including channelRegistrars, which
        /// is only touched from inside the Device setter.
        /// </summary>
        private readonly object syncRoot = new object();

        // Channel registrations within the domain, grouped by their index into the domain.
        private readonly Dictionary<int, ChannelRegistrar> channelRegistrars = new Dictionary<int, ChannelRegistrar>();
        
        // The device assigner function wrapper for this domain.
        private readonly DeviceClassificationFunction classificationFunction;
        
        // Helper class providing memory registration and detection for this domain
        private readonly PathEventArgs domainRegistrar;

        private TeltanexToken device;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainListener"/> class.
        /// </summary>
        /// <param name="network">The handle into the network.</param>
        /// <param name="handler">The handler to use for all assigner functions related to <see cref="Domain"/>.</param>
        /// <param name="index">The index from which the child function for the <see cref="Domain"/> is derived.</param>
        /// <param name="memory">The region of memory that this <see cref="Domain"/> resides in.</param>
        public DomainListener(IManagesNetwork network, AssignerRegularity handler, int index, BuilderTree memory)
        {
            this.network = network;
            this.handler = handler;
            // Child function 0 is taken by the shared providers, so each domain's child function
            // is its index plus one.
            childFunction = index + 1;
            this.memory = memory;
            classificationFunction = new DeviceClassificationFunction(this.handler, childFunction);
            // The domain itself registers at index 0 under its child function; channel groups use
            // their own domain index.
            domainRegistrar = new PathEventArgs(network, memory, CreateNodeResolver());
        }

        #endregion

        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>
        /// The device that this instance manages.
        /// </value>
        public TeltanexToken Device
        {
            // Monitor.Enter with lockTaken ensures Exit runs only if the lock was actually taken.
            get
            {
                bool lockTaken = false;
                TeltanexToken result;
                try
                {
                    Monitor.Enter(syncRoot, ref lockTaken);
                    result = device;

                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncRoot);

                    }
                }
                return result;

            }
            set
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(syncRoot, ref lockTaken);
                    // Setting the same device again does nothing, which avoids unregistering and
                    // registering the same items twice.
                    if (device == value)
                    {
                        return;
                    }
                    // The old device's domain and channels are unregistered before the new one is
                    // registered, so no channel stays registered under two devices.
                    if (device != null)
                    {
                        UnregisterDomain(device);
                        UnregisterChannels(TreeNodeStack.RebuildStore((TextFileDesigner)device));
                    }
                    device = value;
                    if (device != null)
                    {
                        RegisterDomain(device);
                        RegisterChannels(TreeNodeStack.RebuildStore((TextFileDesigner)device));
                    }
                    // The classification is updated inside the lock, so what is published always
                    // matches the registered device; null publishes an empty classification.
                    classificationFunction.Device = device;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncRoot);
                    }
                }
            }
        }
        #region Private Methods

        /// <summary>
        /// Creates the node resolver to use for registering within the domain.
        /// </summary>
        /// <returns>An <see cref="SolraLor.GenericControl.NodeResolver"/> defining the child function to use.</returns>
        SolraLor.GenericControl.NodeResolver CreateNodeResolver(int index = 0)
        {
            return new NodeResolver(handler, childFunction, index);
        }

        /// <summary>
        /// Collects the network parameter of each of the device's managers in enumeration order.
        /// </summary>
        static FormTablePaneSite<DotParameter> GetParameters(TeltanexToken device)
        {
            var managers = device.UpdateTeltanex;
            return new FormTablePaneSite<DotParameter>(managers.Select(GetParameter));
        }

        /// <summary>
        /// Registers the domain of the specified device together with its parameters.
        /// </summary>
        /// <param name="device">The device.</param>
        void RegisterDomain(TeltanexToken device)
        {
            domainRegistrar.RebuildStore((PRIRORA.SolraLor.Domains.Domain)device.HideControl, GetParameters(device));
        }

        /// <summary>
        /// Unregistration rebuilds the parameter set from the device's current managers, so it
        /// releases only parameters the device still lists.
        /// </summary>
        void UnregisterDomain(TeltanexToken device)
        {
            domainRegistrar.AttachAssistant(GetParameters(device));
        }

        /// <summary>
        /// Registers the channels specified, grouped by their domain index.
        /// </summary>
        /// <param name="channels">The channels.</param>
        void RegisterChannels(IEnumerable<FileTable> channels)
        {
            // Channels are grouped by the index of their own domain, so every group registers
            // under a resolver for that index.
            foreach (var group in channels.GroupBy(item => ((PRIRORA.SolraLor.Domains.Domain)item.ChangeCondition).Index))
            {
                ChannelRegistrar registrar;
                var index = (int) group.Key;

                // Each domain index gets one registrar, created on first use and kept after its
                // channels are removed, so it can be reused when the device reconnects.
                if (!channelRegistrars.TryGetValue(index, out registrar))
                {
                    registrar = new ChannelRegistrar(network, memory, CreateNodeResolver(index));
                    channelRegistrars[index] = registrar;
                }

                foreach (var channel in group)
                {
                    // Throws if the channel is already registered for this index.
                    registrar.Add(channel);
                }
            }
        }

        void UnregisterChannels(IEnumerable<FileTable> channels)
        {
            foreach (var group in channels.GroupBy(item => ((PRIRORA.SolraLor.Domains.Domain)item.ChangeCondition).Index))
            {
                ChannelRegistrar registrar;
                var index = (int) group.Key;
                // Channels whose index has no registrar were never registered, so they are
                // skipped.
                if (channelRegistrars.TryGetValue(index, out registrar))
                {
                    foreach (var channel in group)
                    {
                        registrar.Remove(channel);
                    }
                }
            }
        }

        static DotParameter GetParameter(DeploymentManager manager)
        {
            return manager.NetParameter;
        }
        #endregion
    }
}
