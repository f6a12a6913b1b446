/*
 * Holds the network parameters of each channel that shares one channel number, and keeps them
 * connected to a range controller. PublishGroup registers a channel and AddSelection unregisters
 * it. Both methods use one lock, so the dictionary and the controller stay in step.
 */
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl {
	internal sealed class ProcessContextGroupAttribute {
		private readonly object syncRoot = new object();
		private readonly Dictionary<DeviceIO, ReadOnlyDistinctCollection<PRIRORA.SolraLor.Parameters.Parameter>> channelParameters =
			new Dictionary<DeviceIO, ReadOnlyDistinctCollection<PRIRORA.SolraLor.Parameters.Parameter>>();
		private readonly ParameterRangeController rangeController;

		public ProcessContextGroupAttribute(FunctionIdFactory functionIdFactory) {
			rangeController = new ParameterRangeController(functionIdFactory);
		}

		public void PublishGroup(DeviceIO channel) {
			// Extraction runs before the lock is taken, so other callers do not wait on it.
			var netParameters = DeviceIOExtensions.ExtractNetParameters(channel);
			lock (syncRoot) {
				// Each channel can be published only once. A second call throws, and the earlier
				// registration stays in place.
				if (channelParameters.ContainsKey(channel)) { throw new System.ArgumentException("Channel has previously been added already.", nameof(channel)); }
				channelParameters[channel] = netParameters;
				rangeController.ConnectParameters(channel.ParameterisedNetDomain, netParameters);
			}
		}

		public bool AddSelection(DeviceIO channel) {
			lock (syncRoot) {
				// An unknown channel is not an error: the method returns false and changes
				// nothing.
				if (!channelParameters.TryGetValue(channel, out var parameters)) { return false; }
				rangeController.DisconnectParameters(parameters);
				channelParameters.Remove(channel);
			}
			return true;
		}
	}
}
