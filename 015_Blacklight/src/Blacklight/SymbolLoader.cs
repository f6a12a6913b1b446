/*
 * Abstract base for Blacklight environment access, whose explicit SampleRateStatus implementation
 * throws NotSupportedException whenever it is read through IBlacklightEnvironment.
 */
namespace Blacklight {
   using PRIRORA.Blacklight;
   using PRIRORA.IODevice;
   using System;

   /// <summary> Blacklight environment access. </summary>
   internal abstract class SymbolLoader : IBlacklightEnvironment {
      protected SymbolLoader() {
      }

      SampleRateStatus IBlacklightEnvironment.SampleRateStatus {
         get {
            // Reads through the interface fail here instead of returning null.
            throw new NotSupportedException();
         }
      }
   }
}
