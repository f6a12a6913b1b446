/*
 * Gathers a device driver's output channels from its audio and extension sub-hosts and caches them
 * in two arrays when the provider is built. One array holds every collected output. The other
 * holds the same outputs in the same order, cut down to the number of receive channels the routing
 * device reports. Both arrays are fixed at construction, so later changes to the driver's
 * collections are not seen through the properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
	public class OutputAudioChannelDriversProvider : IProvidesAudioChannelDrivers
	{
		private readonly DanteDeviceIO[] m_channels;
		private readonly DanteDeviceIO[] m_routingMappedAudioChannels;

		/// <summary>
		/// Both lists are read from the driver once, here; the properties only hand back these
		/// arrays.
		/// </summary>
		internal OutputAudioChannelDriversProvider( DanteDeviceDriver driver )
		{
			m_channels = GetChannels( driver );
			m_routingMappedAudioChannels = GetRoutingMappedAudioChannels( driver );
		}

		private DanteDeviceIO[] GetChannels( DanteDeviceDriver driver )
		{
			var channelsList = new List<DanteDeviceIO>();
			// Audio sub-host outputs go in before extension outputs, so any trimming drops
			// extension channels first. Only DanteDeviceIO entries are kept.
			DeviceIOCollection outputDeviceIOCollection = driver.GetDeviceIOCollection(SubHostId.Audio);
			if( outputDeviceIOCollection != null )
			{
				IEnumerable<DanteDeviceIO> outputs = outputDeviceIOCollection.Outputs.OfType<DanteDeviceIO>();
				channelsList.AddRange( outputs );
			}
			DeviceIOCollection outputExtensionIOCollection = driver.GetDeviceIOCollection( SubHostId.Rensavia );
			if( outputExtensionIOCollection != null )
			{
				IEnumerable<DanteDeviceIO> outputs = outputExtensionIOCollection.Outputs.OfType<DanteDeviceIO>();
				channelsList.AddRange( outputs );
			}
			return channelsList.ToArray();
		}

		private DanteDeviceIO[] GetRoutingMappedAudioChannels( DanteDeviceDriver driver )
		{
			var channelsList = new List<DanteDeviceIO>();
			DeviceIOCollection outputDeviceIOCollection = driver.GetDeviceIOCollection(SubHostId.Audio);
			if( outputDeviceIOCollection != null )
			{
				IEnumerable<DanteDeviceIO> outputs = outputDeviceIOCollection.Outputs.OfType<DanteDeviceIO>();
				channelsList.AddRange( outputs );
			}
			DeviceIOCollection outputExtensionIOCollection = driver.GetDeviceIOCollection(SubHostId.Rensavia);
			if( outputExtensionIOCollection != null )
			{
				IEnumerable<DanteDeviceIO> outputs = outputExtensionIOCollection.Outputs.OfType<DanteDeviceIO>();
				channelsList.AddRange( outputs );
			}
			// With no routing device the full list is returned. Otherwise only the leading
			// channels are kept when the receive count is smaller: 6 outputs and 4 receive
			// channels give the first 4. An empty list is never trimmed, because no count is below
			// zero.
			if( driver.DanteRoutingDeviceHost?.RoutingDevice != null )
			{
				var channelsCount = driver.DanteRoutingDeviceHost.RoutingDevice.DeviceRxChannels.AllChannels.Count();
				if( channelsCount < channelsList.Count )
				{
					return channelsList.GetRange(0, channelsCount).ToArray();
				}
			}
			return channelsList.ToArray();
		}

		/// <inheritdoc />
		public IEnumerable<DanteDeviceIO> AllChannels => m_channels;

		/// <inheritdoc />
		public IEnumerable<DanteDeviceIO> RoutingMappedChannels => m_routingMappedAudioChannels;

		/// <inheritdoc />
		public void Dispose()
		{
			// The protected overload does nothing here; it is virtual so a subclass can release
			// its own resources.
			Dispose( true );
		}

		/// <summary>
		/// Called when object is disposed.
		/// </summary>
		/// <param name="canDisposeManagedResources">Whether the object should be disposed.</param>
		protected virtual void Dispose( bool canDisposeManagedResources )
		{
		}
	}
}
