/*
 * Immutable pair of signalLevelParameter and slotNumber with value equality, a matching hash code
 * and readable text.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
  using PRIRORA.TempestDante.IODevice;
  internal sealed class ToolbarManagerDatabaseEditor<T0, T1>
  {
    public ToolbarManagerDatabaseEditor(T0 outputID, T1 firstLog)
    {
      this.outputID = outputID;
      this.firstLog = firstLog;
    }

    public T0 signalLevelParameter
    {
      get { return this.outputID; }
    }

    public T1 slotNumber
    {
      get { return this.firstLog; }
    }

    public override bool Equals(object value)
    {
      ToolbarManagerDatabaseEditor<T0, T1> e = value as ToolbarManagerDatabaseEditor<T0, T1>;
      // Fails for null or any other type through the as cast. Otherwise each element is compared
      // with EqualityComparer<T>.Default, which uses IEquatable<T> when the type implements it.
      return e != null && EqualityComparer<T0>.Default.Equals(this.outputID, e.outputID) && EqualityComparer<T1>.Default.Equals(this.firstLog, e.firstLog);
    }

    public override int GetHashCode()
    {
      // Equal pairs hash alike because the same default comparers are used; the seed and
      // multiplier are fixed constants.
      return (unchecked(-936846134 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.outputID)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.firstLog);
    }

    public override string ToString()
    {
      // Output reads { signalLevelParameter = a, slotNumber = b }, and a null element appears as
      // nothing.
      return string.Format((IFormatProvider)null, "{{ signalLevelParameter = {0}, slotNumber = {1} }}", (object)this.outputID?.ToString(), (object)this.firstLog?.ToString());
    }
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 outputID;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 firstLog;
  }
}
