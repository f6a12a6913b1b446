namespace Blacklight {
   using PRIRORA.Blacklight;
   using PRIRORA.NetworkTypes.IODevice;
   using System;
   using System.Collections.Generic;

   /// <summary> BL-port configuration facade. </summary>
   internal abstract class GroupSettings : ISpecifiesConfiguredDeviceTypes {
      Dictionary<uint, BlacklightDeviceType> ISpecifiesConfiguredDeviceTypes.DeviceTypeByPortNumber {
         get {
            // Every access throws; concrete subclasses must provide the mapping through other
            // members.
            throw new NotSupportedException();
         }
      }

      /// <summary> Raised when the device types by port number change. </summary>
      public abstract event EventHandler DeviceTypesByPortNumberChanged;
   }
}
