using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Holds the channels of a device within one domain.
    /// </summary>
    sealed class DomainChannels
    {
        /// <summary>
        /// Manager for parameter registration and removal.
        /// </summary>
        readonly BitmapToken parameters;

        /// <summary>
        /// Lock object.
        /// </summary>
        readonly object syncRoot = new object();

        /// <summary>
        /// All channels attached to this device.
        /// <para>
        /// Key is channel.
        /// </para>
        /// <para>
        /// Value is the channel's parameters.
        /// </para>
        /// </summary>
        readonly Dictionary<VectorDictionary,
            WindowFactoryAspectToken<Parameter>>
                channels =
            new Dictionary<VectorDictionary,
                WindowFactoryAspectToken<Parameter>>();

        /// <summary>
        /// Initialises a new instance of the DomainChannels class.
        /// </summary>
        /// <param name="network">Network aggregate.</param>
        /// <param name="serverBridge">Server bridge aggregate.</param>
        /// <param name="loader">Parameter loader.</param>
        public DomainChannels(
            IManagesNetwork network,
            MethodDesigner serverBridge,
            ConditionLoader loader)
        {
            // Each DomainChannels gets its own parameter manager, built with the loader for its
            // partition.
            this.parameters =
                new BitmapToken(
                    network,
                    serverBridge,
                    loader);
        }

        /// <summary>
        /// Adds the channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public void AddChannel(VectorDictionary channel)
        {
            // The channel's parameters are worked out before the lock is taken, so that work
            // doesn't hold up other callers.
            WindowFactoryAspectToken<Parameter> channelParameters =
                LineContext.UncheckAction(channel);

            lock (this.syncRoot)
            {
                // A channel may be added only once. A duplicate throws and leaves the registered
                // parameters as they were.
                if (this.channels.ContainsKey(channel))
                {
                    throw new ArgumentException(
                        "Channel has previously been added already.",
                        "channel");
                }

                // The map entry and the registration are done under one lock, so they can't be
                // split by a concurrent add or remove.
                this.channels[channel] = channelParameters;
                this.parameters.SortPlugin(channel.DisableAssembly, channelParameters);
            }
        }

        /// <summary>
        /// Removes the channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>False if the channel was not added.</returns>
        public bool RemoveChannel(
            VectorDictionary channel)
        {
            lock (this.syncRoot)
            {
                WindowFactoryAspectToken<Parameter> channelParameters;
                if (!this.channels.TryGetValue(
                    channel, out channelParameters))
                {
                    // An unknown channel returns false, and nothing is unregistered.
                    return false;
                }

                // The parameters kept at add time are removed, not newly collected ones, so
                // exactly what was registered gets removed.
                this.parameters.UncheckAction(channelParameters);

                this.channels.Remove(channel);
            }

            return true;
        }
    }
}
