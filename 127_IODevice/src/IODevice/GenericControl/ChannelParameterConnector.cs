/*
 * Keeps, under one lock, a map from each channel to the net parameters extracted from it, and
 * keeps a ParameterRangeController in step with that map. AddChannel connects the parameters under
 * the channel's ParameterisedNetDomain. RemoveChannel disconnects the collection recorded at add
 * time and then drops the entry.
 */
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    internal sealed class ChannelParameterConnector
    {
        public ChannelParameterConnector(FunctionIdFactory functionIdFactory)
        {
            this.parameterRangeController = new ParameterRangeController(functionIdFactory);
        }

        public void AddChannel(DeviceIO channel)
        {
            // Extraction runs before the lock is taken, so a channel that is rejected as a
            // duplicate has still been extracted once.
            var add = channel.ExtractNetParameters();

            lock (this.syncObject)
            {
                if (this.channelParameters.ContainsKey(channel))
                {
                    // Rejecting a second add keeps exactly one recorded collection per channel,
                    // which RemoveChannel depends on.
                    throw new System.ArgumentException("Channel has previously been added already.", nameof(channel));
                }

                this.channelParameters.Add(channel, add);
                this.parameterRangeController.ConnectParameters(channel.ParameterisedNetDomain, add);
            }
        }
        public bool RemoveChannel(DeviceIO channel)
        {
            lock (this.syncObject)
            {
                if (!this.channelParameters.TryGetValue(channel, out var remove))
                {
                    return false;
                }

                // The stored collection is disconnected rather than a fresh extraction, so exactly
                // the parameters that were connected get released.
                this.parameterRangeController.DisconnectParameters(remove);
                this.channelParameters.Remove(channel);
            }
            return true;
        }

        private readonly object syncObject = new object();
        private readonly ParameterRangeController parameterRangeController;
        private readonly Dictionary<DeviceIO, ReadOnlyDistinctCollection<PRIRORA.SolraLor.Parameters.Parameter>> channelParameters = new Dictionary<DeviceIO, ReadOnlyDistinctCollection<PRIRORA.SolraLor.Parameters.Parameter>>();
    }
}
