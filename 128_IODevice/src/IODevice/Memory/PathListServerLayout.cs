/*
 * Declares a contract exposing two read-only values, a uint and a ushort.
 */
namespace PRIRORA.IODevice.Memory
{
   using System;
   using Utils;
   using PRIRORA.IODevice;
   using PRIRORA.Severity;

   public interface PathListServerLayout
   {
      uint FreePlugin { get; }
      ushort DisposeDeployment { get; }
   }
}
