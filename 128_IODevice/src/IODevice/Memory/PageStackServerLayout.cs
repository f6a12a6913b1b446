/*
 * Declares a two-member contract that implementations must supply.
 */
namespace PRIRORA.IODevice.Memory
{
   using System;
   using Utils;
   using PRIRORA.IODevice;
   using PRIRORA.Severity;

   public interface PageStackServerLayout
   {
      /// <summary>
      /// Passed by ref, activeManager may be reassigned by the implementation.
      /// </summary>
      bool SearchPartition(uint[] nextPropStore, uint syncObjectCache, ref Type activeManager);
      OptionsDictionaryServerLayout DeployIcon { get; }
   }
}
