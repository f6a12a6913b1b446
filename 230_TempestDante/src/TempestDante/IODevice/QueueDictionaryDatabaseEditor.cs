/*
 * Immutable pair of grp and componentId with member-wise equality, hashing and text, usable for
 * grouping or removing duplicates by both values at once.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
  using PRIRORA.TempestDante.IODevice;
  internal sealed class QueueDictionaryDatabaseEditor<T0, T1>
  {
    public QueueDictionaryDatabaseEditor(T0 outputID, T1 firstLog)
    {
      this.outputID = outputID;
      this.firstLog = firstLog;
    }

    public T0 grp
    {
      get { return this.outputID; }
    }

    public T1 componentId
    {
      get { return this.firstLog; }
    }

    public override bool Equals(object value)
    {
      QueueDictionaryDatabaseEditor<T0, T1> e = value as QueueDictionaryDatabaseEditor<T0, T1>;
      // Equal when both grp and componentId match by their types' default comparers, so string
      // elements match ordinally and case-sensitively.
      return e != null && EqualityComparer<T0>.Default.Equals(this.outputID, e.outputID) && EqualityComparer<T1>.Default.Equals(this.firstLog, e.firstLog);
    }

    public override int GetHashCode()
    {
      // Reuses those comparers, so equal instances hash the same; a null grp or componentId adds
      // 0.
      return (unchecked(992558743 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.outputID)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.firstLog);
    }

    public override string ToString()
    {
      return string.Format((IFormatProvider)null, "{{ grp = {0}, componentId = {1} }}", (object)this.outputID?.ToString(), (object)this.firstLog?.ToString());
    }
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 outputID;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 firstLog;
  }
}
