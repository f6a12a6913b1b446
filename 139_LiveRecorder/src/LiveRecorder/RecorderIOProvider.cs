/*
 * Adapts a sub-host and a device IO collection to the recorder IO interface, so a recorder reads
 * network domains without handling device IO objects. Both references are supplied at construction
 * and never replaced. Every interface member is implemented explicitly, so callers reach them only
 * through an IProvidesRecorderIO reference. Inputs and outputs are projected to each entry's NetIO
 * domain.
 */
namespace LiveRecorder
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using PRIRORA.IODevice;
   using PRIRORA.SolraLor.Domains;
   using PRIRORA.RehearseMode;

   internal class RecorderIOProvider : HardwareObject, IProvidesRecorderIO, IDisposable
   {
      #region members
      private readonly SubHost audioSubHost;
      private readonly DeviceIOCollection inputsOutputs;
      #endregion

      #region constructors
      public RecorderIOProvider(SubHost audioSubHost, DeviceIOCollection inputsOutputs)
      {
         this.audioSubHost = audioSubHost;
         this.inputsOutputs = inputsOutputs;
      }
      #endregion
      #region IProvidesRecorderIO interface
      SubHost IProvidesRecorderIO.AudioSubHost
      {
         get
         {
            return this.audioSubHost;
         }
      }

      IEnumerable<Domain> IProvidesRecorderIO.Inputs
      {
         get
         {
            // Deferred query: it re-reads the collection's current inputs each time it is
            // enumerated, not once at construction.
            return
               from deviceInput in this.inputsOutputs.Inputs
               select deviceInput.NetIO;
         }
      }

      IEnumerable<Domain> IProvidesRecorderIO.Outputs
      {
         get
         {
            return
               from deviceOutput in this.inputsOutputs.Outputs
               select deviceOutput.NetIO;
         }
      }

      Domain IProvidesRecorderIO.GetInput(ushort index)
      {
         DeviceIO io = inputsOutputs.GetInput(index);

         // A null entry from the collection is passed on as null instead of being dereferenced, so
         // callers must check the result.
         if(io == null)
         {
            return null;
         }
         else
         {
            return io.NetIO;
         }
      }

      Domain IProvidesRecorderIO.GetOutput(ushort index)
      {
         DeviceIO io = inputsOutputs.GetOutput(index);

         // Same null handling as GetInput, applied to the output side.
         if(io == null)
         {
            return null;
         }
         else
         {
            return io.NetIO;
         }
      }
      #endregion
   }
}
