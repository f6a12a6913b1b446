/*
 * Tracks, for each DeviceIO channel, the net parameters that were extracted from it and connected
 * through one ParameterRangeController, so that exact set can later be disconnected. AddChannel
 * extracts the parameters first. Under the lock it then records them and connects them to the
 * channel's parameterised net domain. RemoveChannel disconnects the recorded set and drops the
 * entry. Both methods share one lock, which keeps the map and the controller calls in step.
 */
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Controls Assigner parameter connections to all <see cref="PRIRORA.IODevice.Parameter.DeviceParameter"/>s
    /// of all <see cref="DeviceIO"/>s of a given number within a <see cref="DeviceDriverBase"/>.
    /// </summary>
    internal sealed class ChannelConnectionController
    {
        /// <summary>
        /// Shared by every channel added here; its function IDs come from the factory passed to the
        /// constructor.
        /// </summary>
        private readonly ParameterRangeController controller;

        private readonly object syncRoot = new object();

        /// <summary>
        /// Keeps the exact collection connected for each channel, so removal disconnects the stored
        /// set rather than extracting the parameters again.
        /// </summary>
        private readonly Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>>
            connectedParameters = new Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>>();

        public ChannelConnectionController(NetManager netManager, Profiler profiler,
            FunctionIdFactory functionIdFactory)
        {
            this.controller = new ParameterRangeController(netManager, profiler, functionIdFactory);
        }

        public void AddChannel(DeviceIO channel)
        {
            Debug.Assert(channel != null);
            // Extraction runs outside the lock; only the duplicate check, the map update and the
            // connection are serialised.
            var parameters = channel.ExtractNetParameters();
            lock (this.syncRoot)
            {
                // A channel may be added only once; a second add throws before anything is
                // connected.
                if (connectedParameters.ContainsKey(channel))
                {
                    throw new ArgumentException("Channel has previously been added already.", nameof(channel));
                }
                connectedParameters[channel] = parameters;
                controller.ConnectParameters(channel.ParameterisedNetDomain, parameters);
            }
        }

        public bool RemoveChannel(DeviceIO channel)
        {
            Debug.Assert(channel != null);
            lock (this.syncRoot)
            {
                if (!connectedParameters.TryGetValue(channel, out var parameters))
                {
                    return false;
                }
                // Disconnects before forgetting the entry; a channel that was never added returns
                // false with no side effects.
                controller.DisconnectParameters(parameters);
                connectedParameters.Remove(channel);
            }
            return true;
        }
    }
}
