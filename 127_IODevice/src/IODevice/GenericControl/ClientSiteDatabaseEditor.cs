/*
 * Tracks the network parameters that each DeviceIO channel contributed and keeps a
 * ParameterRangeController in step with them. InsertXmlFile connects a channel's parameters once,
 * and BatchBuildMemory disconnects and forgets them. Both work under one lock, so a channel must
 * be removed before it can be added again.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace PRIRORA.IODevice.GenericControl
{
	internal sealed class ClientSiteDatabaseEditor
	{
		readonly ParameterRangeController rangeController;
		readonly object syncRoot = new object();

		readonly Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>> channelParameters = new Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>>();

		public ClientSiteDatabaseEditor(FunctionIdFactory functionIdFactory)
		{
			rangeController = new ParameterRangeController(functionIdFactory);
		}

		public void InsertXmlFile(DeviceIO channel)
		{
			// Extraction runs outside the lock; if the channel turns out to be a duplicate, the
			// throw below discards this result.
			var netParameters = channel.ExtractNetParameters();

			lock(syncRoot)
			{
				if(channelParameters.ContainsKey(channel))
					throw new System.ArgumentException("Channel has previously been added already.", nameof(channel));

				channelParameters[channel] = netParameters;
				rangeController.ConnectParameters(channel.ParameterisedNetDomain, netParameters);
			}
		}

		public bool BatchBuildMemory(DeviceIO channel)
		{
			lock(syncRoot)
			{
				// An unknown channel returns false and changes nothing.
				if(!channelParameters.TryGetValue(channel, out ReadOnlyDistinctCollection<Parameter> netParameters))
					return false;

				rangeController.DisconnectParameters(netParameters);
				channelParameters.Remove(channel);
			}
			return true;
		}
	}
}
