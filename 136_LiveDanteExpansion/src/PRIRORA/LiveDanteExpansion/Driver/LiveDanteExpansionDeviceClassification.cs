/*
 * Singleton classification for Live Dante Expansion devices. It gives the base its class name,
 * three model identifiers that mark matching hardware, and a default device name. The checker
 * compares devices against this same instance, and the factory is built with it.
 */
using System.Collections.Generic;
using SolteRen;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.LiveDanteExpansion.Driver
{
	public sealed class LiveDanteExpansionDeviceClassification : PriroraDeviceClassification
	{
		private LiveDanteExpansionDeviceClassification() : base("Live Dante Expansion")
		{
		}
		private static readonly Id64 firstModelId = new Id64(new byte[]
		{
			0,
			0,
			0,
			0,
			6,
			45,
			2,
			3
		});
		private static readonly Id64 secondModelId = new Id64(new byte[]
		{
			0,
			0,
			0,
			0,
			6,
			45,
			2,
			1
		});
		private static readonly Id64 thirdModelId = new Id64(new byte[]
		{
			0,
			0,
			0,
			0,
			6,
			45,
			3,
			65
		});
		private static readonly LiveDanteExpansionDeviceClassification instance = new LiveDanteExpansionDeviceClassification();
		public static LiveDanteExpansionDeviceClassification Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// Yields the three ids lazily in a fixed order. Each enumeration starts again from the
		/// first.
		/// </summary>
		public override IEnumerable<Id64> ModelIds
		{
			get
			{
				yield return firstModelId;
				yield return secondModelId;
				yield return thirdModelId;
			}
		}
		public override string DefaultName
		{
			get
			{
				return "PRIRORA-Live-Dante";
			}
		}
	}
}
