/*
 * Creates the Dante device IO for a slot: BuildOne returns a DanteModuleWithSrc for number 2 and a
 * plain DanteModule for any other number.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
  internal sealed class ServerManagerDirectoryManager : SourceDeviceIOBuilder<DanteDeviceIO>
  {
    public ServerManagerDirectoryManager()
    {
    }

    protected override DanteDeviceIO BuildOne(Slot slot, int number)
    {
      // Only number 2 gets DanteModuleWithSrc. For example, numbers 1 and 3 both yield
      // DanteModule.
      if (number == 2)
        return new DanteModuleWithSrc(slot, number);
      return new DanteModule(slot, number);
    }
  }
}
