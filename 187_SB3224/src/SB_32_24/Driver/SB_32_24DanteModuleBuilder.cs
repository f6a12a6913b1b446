/*
 * Creates Dante module IO for a source device IO builder and chooses the module type from the
 * number it is given.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Defines a builder for the SB 32.24 device modules
	/// </summary>
	internal sealed class SB_32_24DanteModuleBuilder : SourceDeviceIOBuilder<DanteDeviceIO>
	{
		public SB_32_24DanteModuleBuilder() { }

		protected override DanteDeviceIO BuildOne( Slot slot, int number )
		{
			// Only number 2 gets DanteModuleWithSrc; every other number, including 1, gets a plain
			// DanteModule.
			if ( number == 2 )
				return new DanteModuleWithSrc( slot, number );
			return new DanteModule( slot, number );
		}
	}
}
