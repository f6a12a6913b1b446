using System;
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
	/// <summary>
	/// Represents a link between a set of <see cref="DeviceIO"/> objects and the <see cref="Parameter"/> objects they
	/// represent.
	/// </summary>
	internal sealed class DeviceIOLink
	{
		/// <summary>
		/// Guards channelParameters and the range controller calls made with it.
		/// </summary>
		private readonly object syncRoot = new object();

		// Stores the net parameters of each channel so they need not be looked up again.
		private readonly Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>> channelParameters = new Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>>();

		private readonly ParameterRangeController rangeController;

		/// <summary>
		/// Initializes a new instance of the 'DeviceIOLink' class.
		/// </summary>
		/// <param name="functionIdFactory">Specifies the function id factory used by the range controller.</param>
		public DeviceIOLink(FunctionIdFactory functionIdFactory)
		{
			rangeController = new ParameterRangeController(functionIdFactory);
		}

		/// <summary>
		/// Adds the channel and connects its net parameters.
		/// </summary>
		/// <param name="channel">Specifies the channel.</param>
		public void AddChannel(DeviceIO channel)
		{
			// Parameters are read outside the lock and stored, so removal disconnects the same set
			// even if the channel reports different ones later.
			ReadOnlyDistinctCollection<Parameter> parameters = channel.ExtractNetParameters();
			lock (syncRoot)
			{
				// Adding the same channel twice throws instead of connecting its parameters a
				// second time.
				if (channelParameters.ContainsKey(channel))
				{
					throw new ArgumentException("Channel has previously been added already.", "channel");
				}
				channelParameters[channel] = parameters;
				// Stored before connecting, within the same lock, so a remove on another thread
				// sees both or neither.
				rangeController.ConnectParameters(channel.ParameterisedNetDomain, parameters);
			}
		}

		/// <summary>
		/// Removes the channel and disconnects its net parameters.
		/// </summary>
		/// <param name="channel">Specifies the channel.</param>
		/// <returns>true if the channel was removed; otherwise false.</returns>
		public bool RemoveChannel(DeviceIO channel)
		{
			lock (syncRoot)
			{
				ReadOnlyDistinctCollection<Parameter> parameters;
				// Unknown channels return false rather than throw, so removal can be repeated.
				if (!channelParameters.TryGetValue(channel, out parameters))
				{
					return false;
				}
				// Disconnects before forgetting the channel, using the stored set.
				rangeController.DisconnectParameters(parameters);
				channelParameters.Remove(channel);
			}
			return true;
		}
	}
}
