/*
 * Abstract ISpecifiesConfiguredDeviceTypes whose DeviceTypeByPortNumber, reached only through the
 * interface, always throws NotSupportedException.
 */
using System;
using System.Collections.Generic;

using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{

	internal abstract class WindowCollection : ISpecifiesConfiguredDeviceTypes
	{

		Dictionary<uint, BlacklightDeviceType> ISpecifiesConfiguredDeviceTypes.DeviceTypeByPortNumber {
			get {
				throw new System.NotSupportedException();
			}
		}

	}

}
