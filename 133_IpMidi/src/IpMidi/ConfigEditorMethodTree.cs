 /*
  * Holds an immutable pair made of an input driver value and an io value, and compares, hashes and
  * prints instances by those two values. The constructor stores both arguments once, and the two
  * properties only read them back. Equals, GetHashCode and ToString each combine both fields,
  * using the default comparer for each type argument, so any two instances with equal members are
  * equal and hash alike.
  */
 using System;
 using System.Collections.Generic;

 using System.Diagnostics;

 using PRIRORA.IODevice;
 using PRIRORA.SolraLor;
 using PRIRORA.NetworkTypes;

 namespace IpMidi
 {
     sealed class ConfigEditorMethodTree<T0, T1>
     {
         [DebuggerBrowsable(DebuggerBrowsableState.Never)]
         private readonly T0 inputDriver;
         [DebuggerBrowsable(DebuggerBrowsableState.Never)]
         private readonly T1 ioValue;

         [DebuggerHidden]
         public ConfigEditorMethodTree(T0 inputDriver, T1 io)
         {
             this.inputDriver = inputDriver;
             this.ioValue = io;
         }

         public T0 InputDriver
         {
             get
             {
                 return this.inputDriver;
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
             // False for null and for any other type, including this class closed over different
             // type arguments; members are compared in order, and the second check is skipped once
             // the first fails.
             return value is ConfigEditorMethodTree<T0, T1> other && EqualityComparer<T0>.Default.Equals(this.inputDriver, other.inputDriver) && EqualityComparer<T1>.Default.Equals(this.ioValue, other.ioValue);
         }

         [DebuggerHidden]
         public override int GetHashCode()
         {
             // The running value is multiplied by a fixed factor before each member hash is added,
             // so member order matters: swapping the two values generally changes the result.
             return (unchecked(170354296 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.inputDriver))) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.ioValue);
         }

         [DebuggerHidden]
         public override string ToString()
         {
             // Doubled braces print literal braces; a null member turns into a null argument
             // through ?. and prints as empty text.
             return string.Format((IFormatProvider)null, "{{ InputDriver = {0}, io = {1} }}", new object[2]
             {
                 (object) this.inputDriver?.ToString(),
                 (object) this.ioValue?.ToString()
             });
         }
     }

}
