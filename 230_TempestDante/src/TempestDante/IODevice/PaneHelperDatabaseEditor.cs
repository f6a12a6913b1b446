/*
 * Read-only holder for two values, deviceParamIdAndParamDriver and renraTroParamIdAttribute. Its
 * equality, hash and text come from the values rather than from the instance.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
  using PRIRORA.TempestDante.IODevice;
  internal sealed class PaneHelperDatabaseEditor<T0, T1>
  {
    public PaneHelperDatabaseEditor(T0 outputID, T1 firstLog)
    {
      this.outputID = outputID;
      this.firstLog = firstLog;
    }

    public T0 deviceParamIdAndParamDriver
    {
      get { return this.outputID; }
    }

    public T1 renraTroParamIdAttribute
    {
      get { return this.firstLog; }
    }

    public override bool Equals(object value)
    {
      PaneHelperDatabaseEditor<T0, T1> e = value as PaneHelperDatabaseEditor<T0, T1>;
      // Both elements must match under EqualityComparer<T>.Default, and two nulls in the same
      // position count as equal. A null argument or a different pair type fails the as cast.
      return e != null && EqualityComparer<T0>.Default.Equals(this.outputID, e.outputID) && EqualityComparer<T1>.Default.Equals(this.firstLog, e.firstLog);
    }

    public override int GetHashCode()
    {
      // The first element's hash is multiplied again before the second is added, so swapping the
      // two values normally changes the hash.
      return (unchecked(-1814385066 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.outputID)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.firstLog);
    }

    public override string ToString()
    {
      return string.Format((IFormatProvider)null, "{{ deviceParamIdAndParamDriver = {0}, renraTroParamIdAttribute = {1} }}", (object)this.outputID?.ToString(), (object)this.firstLog?.ToString());
    }
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 outputID;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 firstLog;
  }
}
