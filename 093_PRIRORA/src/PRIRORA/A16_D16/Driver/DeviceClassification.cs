/*
 * Describes the "A16.D16" device classification: one model identifier built from a fixed
 * eight-byte array, plus a default name.
 */
using System.Collections.Generic;
using SolteRen;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.A16_D16.Driver
{
	public sealed class DeviceClassification : PriroraDeviceClassification
	{
		public DeviceClassification() : base("A16.D16") { }

		private static readonly Id64 modelId = new Id64(new byte[]
		{
			0x0,
			0x0,
			0x0,
			0x0,
			0x0,
			0xab,
			0x17,
			0x99
		});

		public override IEnumerable<Id64> ModelIds
		{
			get
			{
				// ModelIds yields exactly one identifier, the same static instance on every
				// enumeration.
				yield return modelId;
			}
		}

		public override string DefaultName
		{
			get
			{
				return "PRIRORA-NetIO-SBa16d16";
			}
		}
	}
}
