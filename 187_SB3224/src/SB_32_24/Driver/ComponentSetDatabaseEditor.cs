using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice;


namespace SB_32_24.Driver
{
    /// <summary>
    ///     Factory for building a card driver conforming to these behaviours: AudioDeviceIO
    /// </summary>
    internal sealed class DanteModuleBuilder: SourceDeviceIOBuilder<DanteDeviceIO>
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public DanteModuleBuilder()
        {
        }


        /// <summary>
        /// Module number 2 is built as the variant with sample-rate conversion. Every other number
        /// gives a plain module.
        /// </summary>
        protected override DanteDeviceIO BuildOne(Slot slot, int number)
        {
			if (number == 2)
			{
				return new DanteModuleWithSrc(slot, number);}
			
			return new DanteModule(slot, number);
        }
    }
}
