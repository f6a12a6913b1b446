namespace Blacklight {
   using System.Collections.Generic;
   using System.Diagnostics;

   /// <summary> A reference set. </summary>
   /// <typeparam name="T0"> Generic type parameter 0. </typeparam>
   /// <typeparam name="T1"> Generic type parameter 1. </typeparam>
   internal sealed class ReferenceSet<T0, T1> {
      /// <summary> The device type. </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      readonly T0 deviceTypeValue;

      /// <summary> The ports. </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      readonly T1 portsValue;

      /// <summary> A ReferenceSet object. </summary>
      /// <param name="deviceType"> The device type. </param>
      /// <param name="ports"> The ports. </param>
      [DebuggerHidden]
      public ReferenceSet(T0 deviceType, T1 ports) {
         // Both values are stored as given; nulls are accepted and carried through Equals,
         // GetHashCode and ToString.
         this.deviceTypeValue  = deviceType;
         this.portsValue       = ports;
      }

      /// <summary> Type of the device. </summary>
      /// <value> The type of the device. </value>
      public T0 deviceType => deviceTypeValue;
      
      /// <summary> Gets the ports. </summary>
      /// <value> The ports. </value>
      public T1 ports => portsValue;

      /// <summary> Determines whether the specified object is equal to the current object. </summary>
      /// <param name="value"> The object to compare with the current object. </param>
      /// <returns>
      /// true if the specified object  is equal to the current object; otherwise, false.
      /// </returns>
      [DebuggerHidden]
      public override bool Equals(object value) {
         // Exact type match through "as"; an instance of a different generic instantiation is
         // never equal, even with equal members.
         var o = value as ReferenceSet<T0, T1>;
         // Members are compared with their default comparers, so two sets with null in the same
         // place compare equal.
         return o != null && EqualityComparer<T0>.Default.Equals(deviceTypeValue, o.deviceTypeValue) && EqualityComparer<T1>.Default.Equals(portsValue, o.portsValue);
      }
      
      /// <summary> Returns a hash code for this instance. </summary>
      /// <returns> A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
      [DebuggerHidden]
      public override int GetHashCode() => ((unchecked(338916648 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(deviceTypeValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(portsValue));

      /// <summary> Returns a string that represents the current object. </summary>
      /// <returns> A string that represents the current object. </returns>
      [DebuggerHidden]
      public override string ToString() => $"{{ deviceType = {deviceTypeValue?.ToString()}, ports = {portsValue?.ToString()} }}";
   }
}
