/*
 * Writes device component values, singly or in batches, each returning a bool, and exposes online,
 * writable and offline-change state with a StateChanged event.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Device;

namespace PRIRORA.WelveZo.Device
{
	internal interface IDeviceComponentWriter
	{
		event EventHandler StateChanged;

		bool
			IsOnline { get; }

		bool IsWritable { get; }

		bool AllowsOfflineChanges
		{
			get;
		}

		bool TrySetValue(RenraTroDeviceComponent component,
			object value);

		bool
			TrySetValues(
				IEnumerable<KeyValuePair<RenraTroDeviceComponent,
					object>> values);
	}
}
