/*
 * Represents one single-channel audio input of a slot, optionally bound to a Dante transmit
 * channel, whose name comes from a browsing channel. Two factories build a numbered array of these
 * per slot. One takes a bare count and sets no routing channel. The other takes a DeviceTxChannels
 * set and binds each entry to its transmit channel. Setting BrowsingChannel regenerates the name
 * at once.
 */
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using Channel = SolteRen.Browsing.Channel;

namespace PRIRORA.TempestDante.IODevice
{
	internal sealed class ConnectionSerializerMemoryResolver : DanteDeviceIO, ITransmittedChannel
	{
		#region Class members
		private static readonly SeverityTraceSource TraceSource =
			new SeverityTraceSource("TempestDante.IODevice.GenericDanteDeviceOutput");
		#endregion


		#region Instance members
		/// <summary>
		/// Instances come only from the factories below, and routingChannel defaults to null for
		/// the count-based one.
		/// </summary>
		private ConnectionSerializerMemoryResolver(
			Slot slot, int number, TxChannel routingChannel = null)
			: base(new DeviceIODomainsBuilder(slot, number, 1, IoStyle.Input, Signals.Audio, 1))
		{
			RoutingChannel = routingChannel;
		}

		public override SeverityTraceSource Trace
		{
			get { return TraceSource; }
		}

		public Channel BrowsingChannel
		{
			get { return _browsingChannel; }

			set
			{
				_browsingChannel = value;
				RefreshName();
			}
		}

		public void RefreshName()
		{
			GenerateNameFromChannel(_browsingChannel);
		}

		private Channel _browsingChannel;
		#endregion


		#region Static members
		public static ConnectionSerializerMemoryResolver[] EditToolboxAndJoinDirectory(
			Slot slot, int channelCount)
		{
			// Numbering starts at 1, so a channelCount of 3 yields instances 1, 2 and 3, and 0
			// yields an empty array. A negative count makes Enumerable.Range throw.
			return
				Enumerable.Range(1, channelCount)
					.Select(
						instance_number => new ConnectionSerializerMemoryResolver(slot, instance_number))
					.ToArray();
		}


		public static ConnectionSerializerMemoryResolver[] EditToolboxAndJoinDirectory(
			Slot slot, DeviceTxChannels txChannels)
		{
			return
				txChannels.AllChannels
					.Select((channel, index) => new ConnectionSerializerMemoryResolver(slot, index + 1, channel))
					.ToArray();
		}
		#endregion
	}
}
