/*
 * Keeps track of the parameters that each device channel contributes, and keeps a range controller
 * linked to those parameters. AddChannel extracts the channel's net parameters and stores them
 * under that channel. It then connects them to the controller within the channel's parameterised
 * domain. RemoveChannel disconnects the stored set and forgets the channel. Both changes happen
 * under one lock, so the dictionary and the controller stay in step.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{

    internal sealed class ChannelParameterRegistry
    {

        private readonly ParameterRangeController parameterRangeController;
        private readonly object syncRoot = new object();
        private readonly Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>> channelParameters = new Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>>();

        public ChannelParameterRegistry(FunctionIdFactory functionIdFactory)
        {

            parameterRangeController = new ParameterRangeController(functionIdFactory);

        }

        public void AddChannel(DeviceIO channel)
        {

            // Extraction runs before the lock is taken, so adding a duplicate channel still
            // extracts its parameters before the exception is thrown.
            ReadOnlyDistinctCollection<Parameter> parameters = channel.ExtractNetParameters();

            lock (syncRoot)
            {

                if (channelParameters.ContainsKey(channel))
                {

                    throw new ArgumentException("Channel has previously been added already.", nameof(channel));

                }

                channelParameters[channel] = parameters;
                parameterRangeController.ConnectParameters(channel.ParameterisedNetDomain, parameters);

            }

        }

        public bool RemoveChannel(DeviceIO channel)
        {

            lock (syncRoot)
            {

                if (!channelParameters.TryGetValue(channel, out ReadOnlyDistinctCollection<Parameter> parameters))
                {

                    return false;

                }

                // This disconnects the set that was stored when the channel was added, not a
                // freshly extracted one, so it matches exactly what was connected.
                parameterRangeController.DisconnectParameters(parameters);
                channelParameters.Remove(channel);

            }

            return true;

        }

    }

}
