 /*
  * Holds an immutable pair of an output driver value and an io value, with equality, hashing and
  * text output all based on those two values. Both fields are assigned once in the constructor and
  * exposed through read-only properties. Each override works on the pair as a whole, and the
  * default comparer for each type argument decides member equality and member hashes, so equal
  * pairs always produce the same hash.
  */
 using System;
 using System.Collections.Generic;

 using System.Diagnostics;

 using PRIRORA.IODevice;
 using PRIRORA.SolraLor;
 using PRIRORA.NetworkTypes;

 namespace IpMidi
 {
     sealed class ConfigScopeMethodTree<T0, T1>
     {
         [DebuggerBrowsable(DebuggerBrowsableState.Never)]
         private readonly T0 outputDriver;
         [DebuggerBrowsable(DebuggerBrowsableState.Never)]
         private readonly T1 ioValue;

         [DebuggerHidden]
         public ConfigScopeMethodTree(T0 outputDriver, T1 io)
         {
             this.outputDriver = outputDriver;
             this.ioValue = io;
         }

         public T0 OutputDriver
         {
             get
             {
                 return this.outputDriver;
             }
         }

         public T1 io
         {
             get
             {
                 return this.ioValue;
             }
         }

         [DebuggerHidden]
         public override bool Equals(object value)
         {
             // Fails for null or any object not of exactly this closed generic type; the io
             // comparison runs only when the output drivers already match.
             return value is ConfigScopeMethodTree<T0, T1> other && EqualityComparer<T0>.Default.Equals(this.outputDriver, other.outputDriver) && EqualityComparer<T1>.Default.Equals(this.ioValue, other.ioValue);
         }

         [DebuggerHidden]
         public override int GetHashCode()
         {
             // The seed differs from the one in the input-driver pair, but the fold is the same:
             // multiply by the constant, then add each member hash in declaration order.
             return (unchecked(-177864083 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.outputDriver))) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.ioValue);
         }

         [DebuggerHidden]
         public override string ToString()
         {
             // A member that is null yields a null argument through ?. and shows as nothing
             // between the equals sign and the comma.
             return string.Format((IFormatProvider) null, "{{ OutputDriver = {0}, io = {1} }}", new object[2]
             {
                 (object) this.outputDriver?.ToString(),
                 (object) this.ioValue?.ToString()
             });
         }
     }

 }
