namespace Blacklight {
   using System.Collections.Generic;
   using PRIRORA.BulkIO;
   using System.Linq;
   using PRIRORA.Blacklight;
   using PRIRORA.NetworkTypes;
   using PRIRORA.UtilsLib;

   /// <summary> Represents a tdm scheme that connects MADI connectors to slots in blocks of 64 channels. </summary>
   internal class ConfigSite : TemplateQueue {
      /// <summary> The number of audio channels supported by BL. </summary>
      readonly ushort blacklightChannelCount;

      /// <summary> The index of the start slot of the range of TDM slots used for configuration. </summary>
      readonly int  startSlot;

      /// <summary> The number of MADI connectors connected, at 64 channels each. </summary>
      readonly int connectedConnectorCount;

      /// <summary> Initializes a new instance of the Blacklight.ConfigSite class. </summary>
      /// <param name="connectorCount"> Port index. </param>
      /// <param name="sampleRate"> Sample rate. </param>
      public ConfigSite(int connectorCount, SampleRate sampleRate) {
         blacklightChannelCount  = sampleRate.BlacklightConnectionChannelCount();
         // The starting slot is the connector count times the Blacklight channel count, so 2 at
         // 128 channels starts at slot 256.
         startSlot = connectorCount*blacklightChannelCount;
         // Connectors are filled in fixed 64-channel blocks; 128 channels gives 2 connectors, and
         // any remainder below 64 is dropped.
         connectedConnectorCount = blacklightChannelCount/64;
      }

      /// <summary> Creates the configuration for the given connectors. </summary>
      /// <param name="madiConnectors"> The given connectors. </param>
      public override void ClearProjectAndReplaceDomain(IEnumerable<MadiConnector> madiConnectors) {
         PriroraAssert.Assert(madiConnectors != null);
         var connectorsAsArray = madiConnectors.ToArray();
         var tdmSlotIndex = startSlot;
         // Each taken connector gets 64 consecutive slots following the previous block.
         foreach (var madiConnector in connectorsAsArray.Take(connectedConnectorCount)) {
            madiConnector.ConfigureConnectionsToTdmSlots(64, tdmSlotIndex);
            tdmSlotIndex += 64;
         }
         // The remaining connectors are disconnected so they keep no slots from a previous layout.
         foreach (var madiConnector in connectorsAsArray.Skip(connectedConnectorCount)) {
            madiConnector.DisconnectFromTdmSlots();
         }
      }

      /// <summary> Creates a string presentation of this object </summary> 
      /// <returns> A string that represents the object. </returns>
      public override string ToString() {
         return $"TdmConfiguration [BL chan count: {blacklightChannelCount}][start slot: {startSlot}][connected MADI ports: {connectedConnectorCount}]";
      }
   }
}
