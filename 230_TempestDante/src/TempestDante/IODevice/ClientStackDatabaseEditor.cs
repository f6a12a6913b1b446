/*
 * Immutable pair of two values with value equality, a combined hash and readable text, exposed
 * through the channelParamIdAndParamDriver and renraTroParamIdAttribute properties.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
  using PRIRORA.TempestDante.IODevice;
  internal sealed class ClientStackDatabaseEditor<T0, T1>
  {
    public ClientStackDatabaseEditor(T0 outputID, T1 firstLog)
    {
      this.outputID = outputID;
      this.firstLog = firstLog;
    }

    public T0 channelParamIdAndParamDriver
    {
      get { return this.outputID; }
    }

    public T1 renraTroParamIdAttribute
    {
      get { return this.firstLog; }
    }

    public override bool Equals(object value)
    {
      // The as cast yields null for any other type, including pairs with other type arguments, so
      // those never compare equal. Each element is compared with its type's default comparer, so
      // two null elements match.
      ClientStackDatabaseEditor<T0, T1> e = value as ClientStackDatabaseEditor<T0, T1>;
      return e != null && EqualityComparer<T0>.Default.Equals(this.outputID, e.outputID) && EqualityComparer<T1>.Default.Equals(this.firstLog, e.firstLog);
    }

    public override int GetHashCode()
    {
      // Uses the same comparers as Equals, so equal pairs always hash alike; a null element adds
      // 0.
      return (unchecked(-2106197627 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.outputID)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.firstLog);
    }

    public override string ToString()
    {
      return string.Format((IFormatProvider)null, "{{ channelParamIdAndParamDriver = {0}, renraTroParamIdAttribute = {1} }}", (object)this.outputID?.ToString(), (object)this.firstLog?.ToString());
    }
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 outputID;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 firstLog;
  }
}
