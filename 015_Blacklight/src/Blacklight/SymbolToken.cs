namespace Blacklight {
   using System;
   using System.Collections.Generic;
   using System.ComponentModel.Composition;
   using PRIRORA.BulkIO;
   using System.Linq;
   using PRIRORA.Blacklight;
   using PRIRORA.NetworkTypes;
   using PRIRORA.UtilsLib;
   using PRIRORA.UtilsLib.Platform.Composition;
   using PRIRORA.IODevice;

   /// <summary> TDM scheme that connects MADI connectors to consecutive slots, starting at the slot given by the first connector's index. </summary>
   internal class SymbolToken : TemplateQueue {
      /// <summary> The number of MADI connectors that are connected to TDM slots. </summary>
      readonly int  connectedConnectorCount;

      /// <summary> The audio channels per MADI connection. </summary>
      readonly ushort madiChannelCount;

      /// <summary> Initializes a new instance of the Blacklight.SymbolToken class. </summary>
      /// <param name="sampleRate"> The sample rate. </param>
      public SymbolToken(SampleRate sampleRate){
         madiChannelCount      = sampleRate.MadiConnectionChannelCount();
         // Whole connectors only: integer division drops any remainder of Blacklight channels that
         // cannot fill a full MADI connection.
         connectedConnectorCount  = sampleRate.BlacklightConnectionChannelCount()/ madiChannelCount;
      }

      /// <summary> Creates the configuration for the given connectors. </summary>
      /// <param name="madiConnectors"> The given connectors. </param>
      public override void ClearProjectAndReplaceDomain(IEnumerable<MadiConnector> madiConnectors) {
         PriroraAssert.Assert(madiConnectors != null);
         var connectorsAsArray = madiConnectors.ToArray();
         // Slots start at the first connector's own index times the MADI channel count, so
         // connector 2 at 64 channels starts at slot 128. An empty sequence throws here from
         // First().
         var tdmSlotIndex = connectorsAsArray.First().Index*madiChannelCount;
         // Connectors beyond the count that fits are never given slots; each one taken gets a
         // contiguous block right after the previous one.
         foreach (var madiConnector in connectorsAsArray.Take(connectedConnectorCount)) {
            madiConnector.ConfigureConnectionsToTdmSlots(madiChannelCount, tdmSlotIndex);
            tdmSlotIndex += madiChannelCount;
         }
         // Every connector past the count is disconnected, so stale slot connections from an
         // earlier scheme do not survive.
         foreach (var madiConnector in connectorsAsArray.Skip(connectedConnectorCount)) {
            madiConnector.DisconnectFromTdmSlots();
         }
      }
   }
}
