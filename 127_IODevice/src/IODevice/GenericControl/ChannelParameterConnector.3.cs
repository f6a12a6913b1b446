/*
 * Keeps, for each added channel, the network parameters taken from it and hands them to a
 * ParameterRangeController built from the given FunctionIdFactory. AddChannel connects them and
 * RemoveChannel disconnects the same stored collection. A single lock covers both the dictionary
 * and the controller calls, so the map and the controller's connections change together.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;

namespace PRIRORA.IODevice.GenericControl
{
    internal sealed class ChannelParameterConnector
    {
        private readonly ParameterRangeController parameterRangeController;
        private readonly object syncRoot = new object();
        private readonly Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>> channelParameters = new Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>>();

        public ChannelParameterConnector(FunctionIdFactory functionIdFactory)
        {
            parameterRangeController = new ParameterRangeController(functionIdFactory);
        }

        public void AddChannel(DeviceIO channel)
        {
            // This runs before the lock is taken, so a duplicate channel is still extracted before
            // the check below throws.
            var parameters = channel.ExtractNetParameters();

            lock (syncRoot)
            {
                if (channelParameters.ContainsKey(channel))
                {
                    throw new ArgumentException("Channel has previously been added already.", "channel");
                }

                // The collection stored here is the one RemoveChannel later passes to
                // DisconnectParameters, so removal undoes exactly what was connected.
                channelParameters[channel] = parameters;
                parameterRangeController.ConnectParameters(channel.ParameterisedNetDomain, parameters);
            }
        }

        public bool RemoveChannel(DeviceIO channel)
        {
            lock (syncRoot)
            {
                if (!channelParameters.TryGetValue(channel, out var dataChannelParameters))
                {
                    // Unknown channels, including ones already removed, return false and leave the
                    // controller untouched.
                    return false;
                }

                parameterRangeController.DisconnectParameters(dataChannelParameters);
                channelParameters.Remove(channel);
            }

            return true;
        }
    }
}
