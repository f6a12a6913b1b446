namespace Blacklight {
   using PRIRORA.NetworkTypes;
   using PRIRORA.IODevice;
   using PRIRORA.NetworkTypes.Redundancy;
   using PRIRORA.NetworkTypes.IODevice;
   using PRIRORA.Blacklight;
   using System.Linq;
   using System;
   using PRIRORA.UtilsLib;

   static internal class MenuInfo {
      private const int portsPerPair = 2;

      /// <summary>
      /// Computed once at type load, so every later index mapping uses this value even if the
      /// source changes.
      /// </summary>
      static readonly int primaryPortCount = AssignerRegularity.Max.Max(); // number of primary ports (non-redundant ports)

      /// <summary> Get BL port index, under redundant configuration, as required to query the NM. </summary>
      /// <param name="portIndex"> Index of non-BL port. </param>
      /// <returns> Blacklight port index. </returns>
      private static int ToBlacklightPortIndex(int portIndex) {
         // Even indices map to the first half, 0,2,4 to 0,1,2; odd indices go past the primary
         // ports. With 4 primary ports, index 1 maps to 4 and index 3 to 5.
         return portIndex%2 == 0 ? portIndex/2 : (portIndex + 1)/2 + primaryPortCount - 1;
      }

      /// <summary> Gets the redundant BlacklightPortDriver associated with the specified port. </summary>
      /// <param name="eventArgs"> Resource event arguments holding the port index and redundancy rank. </param>
      /// <returns> Returns the corresponding BlacklightPortDriver object. </returns>
      public static BlacklightPortDriver SortStore(RedundantEnvironmentResourceEventArgs eventArgs) {
         PriroraAssert.Assert(eventArgs != null, nameof(eventArgs) + " != null");

         // The redundancy rank selects the environment side; the index is converted first because
         // the registry expects Blacklight port numbering.
         return BlacklightPortDriversRegistry.GetPortByGlobalIndex(eventArgs.EnvironmentRedundancyRank, ToBlacklightPortIndex(eventArgs.Index));
      }

      /// <summary> Value indicating whether redundancy is disabled. </summary>
      /// <param name="blacklightPortDriversManager"> The blacklight port drivers manager. </param>
      /// <returns> True if redundancy is not enabled. </returns>
      public static bool DisconnectEditor(this BlacklightPortDriversManager blacklightPortDriversManager) {
         PriroraAssert.Assert(blacklightPortDriversManager != null, nameof(blacklightPortDriversManager) + " != null");

         return !blacklightPortDriversManager.IsRedundancyEnabled;
      }

      /// <summary> Returns the other BlacklightPortDriver object of the pair the specified port belongs to. </summary>
      /// <param name="blacklightPortDriversManager"> The blacklight port drivers manager. </param>
      /// <param name="port"> The port. </param>
      /// <returns> The port with the same index in range and redundancy rank but another global index; null if there is none. </returns>
      public static BlacklightPortDriver BatchBuildServer(this BlacklightPortDriversManager blacklightPortDriversManager, BlacklightPortDriver port) {
         PriroraAssert.Assert(blacklightPortDriversManager != null, nameof(blacklightPortDriversManager) + " != null");
         PriroraAssert.Assert(port != null, nameof(port) + " != null");

         // The partner shares range index and redundancy rank but differs in global index; the
         // first match wins and null is returned if none exists.
         return blacklightPortDriversManager.AllBlacklightPortDrivers.FirstOrDefault(blacklightPortDriver => blacklightPortDriver.IndexInRange == port.IndexInRange && blacklightPortDriver.DspCoreRedundancyRank == port.DspCoreRedundancyRank && blacklightPortDriver.GlobalIndex != port.GlobalIndex);
      }

      /// <summary> Gets the device type for the redundant port of the specified port. </summary>
      /// <param name="blacklightPortDriversManager"> The blacklight port drivers manager. </param>
      /// <param name="port"> The port. </param>
      /// <returns> The backup port device type. </returns>
      public static BlacklightDeviceType SaveReference(this BlacklightPortDriversManager blacklightPortDriversManager, BlacklightPortDriver port) {
         PriroraAssert.Assert(blacklightPortDriversManager != null, nameof(blacklightPortDriversManager) + " != null");
         PriroraAssert.Assert(port != null, nameof(port) + " != null");

         // A primary port reports its own configured type; an unset type falls back to the default
         // value.
         if (port is PrimaryBlacklightPortDriver primaryBlacklightPortDriver)
         {
            return primaryBlacklightPortDriver.ConfiguredDeviceType ?? default(BlacklightDeviceType);
         }
         // Without redundancy there is no partner to ask, so the default type is returned.
         if (blacklightPortDriversManager.DisconnectEditor()) {
            return default(BlacklightDeviceType);
         }
         // Only a primary partner carries a configured device type; any other partner, or none,
         // yields the default.
         if (blacklightPortDriversManager.BatchBuildServer(port) is PrimaryBlacklightPortDriver blacklightPortDriver)
         {
            return (blacklightPortDriver).ConfiguredDeviceType ?? default(BlacklightDeviceType);
         }
         return default(BlacklightDeviceType);
      }
   }
}
