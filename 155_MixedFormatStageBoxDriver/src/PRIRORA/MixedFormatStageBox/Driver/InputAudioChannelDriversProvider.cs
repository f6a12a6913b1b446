/*
 * Gathers a device driver's input channels from its audio and extension sub-hosts and caches them
 * in two arrays when the provider is built. One array holds every collected input. The other holds
 * the same inputs in the same order, cut down to the number of transmit channels the routing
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
	/// <summary>
	/// Provides input audio channel drivers.
	/// </summary>
	public class InputAudioChannelDriversProvider : IProvidesAudioChannelDrivers
	{
		private readonly DanteDeviceIO[] m_channels;
		private readonly DanteDeviceIO[] m_routingMappedAudioChannels;

		/// <summary>
		/// Both lists are read from the driver once, here; the properties only hand back these
		/// arrays.
		/// </summary>
		internal InputAudioChannelDriversProvider( DanteDeviceDriver driver )
		{
			m_channels = GetChannels( driver );
			m_routingMappedAudioChannels = GetRoutingMappedAudioChannels( driver );
		}

		private DanteDeviceIO[] GetChannels( DanteDeviceDriver driver )
		{
			var channelsList = new List<DanteDeviceIO>();
			// Audio sub-host inputs go in before extension inputs, and only DanteDeviceIO entries
			// are kept. A sub-host with no collection adds nothing.
			DeviceIOCollection inputDeviceIOCollection = driver.GetDeviceIOCollection(SubHostId.Audio);
			if( inputDeviceIOCollection != null )
			{
				IEnumerable<DanteDeviceIO> inputs = inputDeviceIOCollection.Inputs.OfType<DanteDeviceIO>();
				channelsList.AddRange( inputs );
			}
			DeviceIOCollection inputExtensionIOCollection = driver.GetDeviceIOCollection( SubHostId.Rensavia );
			if( inputExtensionIOCollection != null )
			{
				IEnumerable<DanteDeviceIO> inputs = inputExtensionIOCollection.Inputs.OfType<DanteDeviceIO>();
				channelsList.AddRange( inputs );
			}
			return channelsList.ToArray();
		}

		private DanteDeviceIO[] GetRoutingMappedAudioChannels( DanteDeviceDriver driver )
		{
			var channelsList = new List<DanteDeviceIO>();
			DeviceIOCollection inputDeviceIOCollection = driver.GetDeviceIOCollection(SubHostId.Audio);
			if( inputDeviceIOCollection != null )
			{
				IEnumerable<DanteDeviceIO> inputs = inputDeviceIOCollection.Inputs.OfType<DanteDeviceIO>();
				channelsList.AddRange( inputs );
			}
			DeviceIOCollection inputExtensionIOCollection = driver.GetDeviceIOCollection(SubHostId.Rensavia);
			if( inputExtensionIOCollection != null )
			{
				IEnumerable<DanteDeviceIO> inputs = inputExtensionIOCollection.Inputs.OfType<DanteDeviceIO>();
				channelsList.AddRange( inputs );
			}
			// With no routing device, or no collected inputs, the full list is returned. Otherwise
			// only the leading channels are kept when the transmit count is smaller: 10 inputs and
			// 8 transmit channels give the first 8, while 10 or more channels keep all 10.
			if( channelsList.Count > 0 )
			{
				RoutingDevice routingDevice = driver.DanteRoutingDeviceHost?.RoutingDevice;
				if( routingDevice != null )
				{
					var channelsCount = routingDevice.DeviceTxChannels.AllChannels.Count();
					if( channelsCount < channelsList.Count )
					{
						return channelsList.GetRange(0, channelsCount).ToArray();
					}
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
