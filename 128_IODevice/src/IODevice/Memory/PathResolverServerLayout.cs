/*
 * Declares a contract of three bool-returning methods, each taking a uint first.
 */
namespace PRIRORA.IODevice.Memory
{
   using System;
   using Utils;
   using PRIRORA.IODevice;
   using PRIRORA.Severity;

   public interface PathResolverServerLayout
   {
      bool GenerateDockingPane(uint nextPropStore, ushort syncObjectCache);
      /// <summary>
      /// Overload accepting an array of ushort values instead of one.
      /// </summary>
      bool GenerateDockingPane(uint nextPropStore, ushort[] syncObjectCache);
      bool DisableWindow(uint nextPropStore, string syncObjectCache, ushort activeManager, MemoryProviderServerLayout wrapperDisposed);
   }
}
