/*
 * Abstract BlockOfMemory built with null and zero base arguments, whose change handler always
 * returns 1.
 */
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
   internal abstract class PaneSettingsSymbolSite: BlockOfMemory
   {
      protected PaneSettingsSymbolSite(): base(null, 0)
      {
      }

      public override ushort HandleMemoryChanged(MemoryWindow memoryWindow, uint localAddress)
      {
         return 1;
      }

      public abstract override ushort MaxWords { get; }
   }
}
