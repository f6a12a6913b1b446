/*
 * Registers parameter control for a batch of DSP destinations. After asserting that the sequence
 * and every element are non-null, it asks each ProcessScope for its provider through
 * ClearAssembly. It then adds that provider to the shared destination registry, and a destination
 * with no provider is skipped.
 */
using System.Collections.Generic;
using PRIRORA.AudioServer.Common;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.DspIO;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace AudioServer
{
   internal static class OutlineInfo
   {
      public static void OrderResource(this IEnumerable<ProcessScope> dests)
      {
         #region Preconditions
         PriroraAssert.Assert(dests != null, 
                          "dests != null");
         PriroraAssert.Assert(PriroraAssert.ForAll(dests, 
                                           dest => dest != null), 
                          "PriroraAssert.ForAll(dests, dest => dest != null)");
         #endregion
         ParameterControlRegistry<IDspDest> registry = 
            DspAudioParameterControllersLookup.DspDestParameterControlRegistry;
         // Registration uses the ProcessScope itself as the IDspDest key.
         foreach (ProcessScope cProcessScope in dests)
         {
            IProvidesParameterControl provider = 
               cProcessScope.ClearAssembly();
            if (provider != null)
            {
               registry.Register
                  (cProcessScope, provider);
            }
         }
      }
   }
}
