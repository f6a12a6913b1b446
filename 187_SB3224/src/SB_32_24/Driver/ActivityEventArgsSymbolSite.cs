using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;


namespace SB_32_24.Driver
{
	/// <summary>
	/// Constructs DanteModule objects, the second one with sample rate conversion.
	/// </summary>
	internal sealed class ActivityEventArgsSymbolSite : SourceDeviceIOBuilder<DanteDeviceIO>
	{
		/// <summary>
		/// Only module number 2 gets sample rate conversion; with a count of 3, modules 1 and 3 are
		/// plain.
		/// </summary>
		protected override DanteDeviceIO BuildOne(Slot slot, int number)
		{ return ((number == 2) ? (DanteDeviceIO)(new DanteModuleWithSrc(slot, number)) : new DanteModule(slot, number)); }
	}
}
