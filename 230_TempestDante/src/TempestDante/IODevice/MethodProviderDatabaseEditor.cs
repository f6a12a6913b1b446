/*
 * Immutable pair holding a routingChannel and a channelDriver, compared, hashed and printed member
 * by member.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
  using PRIRORA.TempestDante.IODevice;
  internal sealed class MethodProviderDatabaseEditor<T0, T1>
  {
    public MethodProviderDatabaseEditor(T0 outputID, T1 firstLog)
    {
      this.outputID = outputID;
      this.firstLog = firstLog;
    }

    public T0 routingChannel
    {
      get { return this.outputID; }
    }

    public T1 channelDriver
    {
      get { return this.firstLog; }
    }

    public override bool Equals(object value)
    {
      MethodProviderDatabaseEditor<T0, T1> e = value as MethodProviderDatabaseEditor<T0, T1>;
      // Returns true only for another instance of this exact closed type whose two elements are
      // equal by their default comparers; null or any other type gives false.
      return e != null && EqualityComparer<T0>.Default.Equals(this.outputID, e.outputID) && EqualityComparer<T1>.Default.Equals(this.firstLog, e.firstLog);
    }

    public override int GetHashCode()
    {
      // Built from the same default comparers as Equals, so any two equal pairs share a hash code;
      // null elements contribute 0.
      return (unchecked(1491576540 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.outputID)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.firstLog);
    }

    public override string ToString()
    {
      // Prints as { routingChannel = x, channelDriver = y }, with a null element left blank.
      return string.Format((IFormatProvider)null, "{{ routingChannel = {0}, channelDriver = {1} }}", (object)this.outputID?.ToString(), (object)this.firstLog?.ToString());
    }
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 outputID;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 firstLog;
  }
}
