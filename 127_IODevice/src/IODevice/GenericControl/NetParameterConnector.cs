/*
 * Records which net parameters each device channel connected to a parameter range controller, so
 * that the same set can be disconnected later. AddChannel extracts the parameters before taking
 * the lock, then stores and connects them. RemoveChannel disconnects the stored set and forgets
 * the channel. All access to the dictionary and the controller goes through one lock object.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Connects the net parameters of device channels to a parameter range controller.
    /// </summary>
    internal sealed class NetParameterConnector
    {
        private readonly ParameterRangeController rangeController;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Keeps the exact collection passed to ConnectParameters, so removal disconnects those
        /// parameters rather than extracting them again.
        /// </summary>
        private readonly Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>> channelParameters = new Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>>();

        public NetParameterConnector(FunctionIdFactory functionIdFactory)
        {
            rangeController = new ParameterRangeController(functionIdFactory);
        }
        public void AddChannel(DeviceIO channel)
        {
            var parameters = channel.ExtractNetParameters();
            lock (syncRoot)
            {
                // A duplicate channel throws before anything is stored or connected.
                if (channelParameters.ContainsKey(channel)) throw new ArgumentException("Channel has previously been added already.", "channel");
                channelParameters[channel] = parameters;
                rangeController.ConnectParameters(channel.ParameterisedNetDomain, parameters);
            }
        }
        public bool RemoveChannel(DeviceIO channel)
        {
            lock (syncRoot)
            {
                ReadOnlyDistinctCollection<Parameter> parameters;
                // An unknown channel returns false without touching the controller.
                if (!channelParameters.TryGetValue(channel, out parameters)) return false;
                rangeController.DisconnectParameters(parameters);
                channelParameters.Remove(channel);
            }
            return true;
        }
    }
}
