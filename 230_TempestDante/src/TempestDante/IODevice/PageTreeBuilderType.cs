/*
 * Abstract base implementing IProvidesAudioChannelDrivers and IDisposable. Both channel properties
 * are implemented explicitly and throw NotSupportedException when read through the interface,
 * while Dispose is left abstract, so each derived class must supply its own cleanup.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;


namespace PRIRORA.TempestDante.IODevice
{
	internal abstract class PageTreeBuilderType
		: IProvidesAudioChannelDrivers, IDisposable
	{
		#region IProvidesAudioChannelDrivers implementation

		#region Properties

		IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.AllChannels
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.RoutingMappedChannels
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		#endregion // Properties

		#endregion // IProvidesAudioChannelDrivers implementation

		protected PageTreeBuilderType()
		{
		}

		#region IDisposable Members

		public abstract void Dispose();

		#endregion // IDisposable Members
	}
}
