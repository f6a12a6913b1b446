/*
 * Records which network parameters each channel contributed, so they can be connected to a shared
 * range controller and later disconnected. AddChannel extracts a channel's parameters, stores them
 * and connects them under the channel's parameterised net domain. RemoveChannel disconnects the
 * stored set and forgets the channel. One lock guards the map and the controller calls together.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice.GenericControl
{
    sealed class ChannelParameterConnector
    {
        readonly object syncRoot = new object();
        readonly ParameterRangeController parameterRangeController;
        /// <summary>
        /// Holds the exact collection given to ConnectParameters, so RemoveChannel disconnects that
        /// same set.
        /// </summary>
        readonly Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>> channelParameters =
            new Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>>();

        public ChannelParameterConnector(FunctionIdFactory functionIdFactory) =>
            parameterRangeController = new ParameterRangeController(functionIdFactory);

        public void AddChannel(DeviceIO channel)
        {
            var parameters = channel.ExtractNetParameters();

            lock (syncRoot)
            {
                // Adding the same channel a second time throws and keeps the first registration.
                if (channelParameters.ContainsKey(channel))
                    throw new ArgumentException("Channel has previously been added already.", nameof(channel));

                channelParameters[channel] = parameters;

                parameterRangeController.ConnectParameters(channel.ParameterisedNetDomain, parameters);
            }
        }

        public bool RemoveChannel(DeviceIO channel)
        {
            lock (syncRoot)
            {
                if (!channelParameters.TryGetValue(channel, out var parameters))
                    return false;

                parameterRangeController.DisconnectParameters(parameters);
                channelParameters.Remove(channel);
            }

            return true;
        }
    }
}
