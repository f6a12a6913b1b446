/*
 * Creates Dante module IO objects, picking the concrete class by module number.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24 ;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_32_24.Driver
{
	internal sealed class DanteModuleBuilder : SourceDeviceIOBuilder< DanteDeviceIO>
	{
		public DanteModuleBuilder()
		{
		}
		
		protected override DanteDeviceIO BuildOne(Slot slot, int number)
		{
			// Only number 2 gets DanteModuleWithSrc; any other number, such as 1 or 3, gets
			// DanteModule.
			if(number == 2)
				return new DanteModuleWithSrc(slot, number);
			else
				return new DanteModule(slot, number);
		}
	}
}
