/*
 * Keeps, for each IO channel, the parameter set taken from it when it was added, and connects or
 * disconnects that set through one ParameterRangeController it owns. AddChannel rejects a channel
 * it already holds, records the set and then connects it. RemoveChannel looks up the recorded set,
 * so disconnection uses the same collection that was connected rather than a fresh extraction. The
 * dictionary and the controller are only changed while holding syncRoot.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;

namespace PRIRORA.IODevice.GenericControl
{
    // Connects the parameters of individual IO channels to a parameter range controller.
    internal sealed class ChannelParameterController
    {
        private readonly ParameterRangeController parameterController;
        private readonly object syncRoot = new object();
        private readonly Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>> channelParameters = new Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>>();

        public ChannelParameterController(NetManager netManager, Profiler profiler, FunctionIdFactory functionIdFactory)
        {
            this.parameterController = new ParameterRangeController(netManager, profiler, functionIdFactory);
        }

        public void AddChannel(DeviceIO channel)
        {
            // The extraction runs before the lock is taken, so it still runs when the channel is
            // then rejected as a duplicate.
            var extractNetParameters = channel.ExtractNetParameters();

            lock (this.syncRoot)
            {
                if (channelParameters.ContainsKey(channel))
                {
                    throw new ArgumentException("Channel has previously been added already.", "channel");
                }
                // The channel is recorded before it is connected, so it stays recorded if
                // ConnectParameters throws.
                channelParameters[channel] = extractNetParameters;
                parameterController.ConnectParameters(channel.ParameterisedNetDomain, extractNetParameters);
            }
        }

        public bool RemoveChannel(DeviceIO channel)
        {
            lock (this.syncRoot)
            {
                ReadOnlyDistinctCollection<Parameter> netParameters;

                if (!channelParameters.TryGetValue(channel, out netParameters))
                {
                    // An unknown channel disconnects nothing and reports false.
                    return false;
                }
                parameterController.DisconnectParameters(netParameters);
                channelParameters.Remove(channel);
            }
            return true;
        }
    }
}
