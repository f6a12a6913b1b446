/*
 * Settable container holding a presence flag and four single-precision readings, with no logic or
 * validation.
 */
using System;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
	internal class ResourceLoader
	{
		public ResourceLoader()
		{
		}

		public Boolean SfpPresent { get; set; }

		public Single RxPwr { get; set; }

		public Single TxPwr { get; set; }

		public Single Temp { get; set; }

		public Single Vcc { get; set; }
	}
}
