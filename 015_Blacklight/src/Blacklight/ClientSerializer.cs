namespace Blacklight {
   using PRIRORA.Blacklight;
   using PRIRORA.NetworkTypes.IODevice;
   using System.Collections.Generic;
   using System.Linq;
   using System.ComponentModel.Composition;

   /// <summary> Looks up the handler for a Blacklight device type. </summary>
   [Export]
   [PartCreationPolicy(CreationPolicy.Shared)]
   internal sealed class ClientSerializer {
      /// <summary> The handlers by device type. </summary>
      private readonly Dictionary<BlacklightDeviceType, IHandlesBlacklightDeviceType> handlersByDeviceType;

      /// <summary> Initializes a new instance of the Blacklight.ClientSerializer class. </summary>
      /// <param name="blacklightDeviceHandlers">Handlers for BL device types.</param>
      [ImportingConstructor]
      private ClientSerializer([ImportMany] IEnumerable<IHandlesBlacklightDeviceType> blacklightDeviceHandlers) {
         // ToDictionary throws if two handlers claim the same device type, so composition fails on
         // duplicates.
         handlersByDeviceType = blacklightDeviceHandlers.ToDictionary(h => h.HandledDeviceType, h => h);
      }

      /// <summary> Gets the plug-in that handles the given device type.. </summary>
      /// <param name="deviceType"> Type of the device. </param>
      /// <returns> The plug-in that handles the given device type. </returns>
      public IHandlesBlacklightDeviceType ReplaceDomain(BlacklightDeviceType deviceType) {
         IHandlesBlacklightDeviceType result;
         // An unknown device type yields null instead of throwing; callers must check.
         if (!handlersByDeviceType.TryGetValue(deviceType, out result)) {
            return null;
         }
         return result;
      }
   }
}
