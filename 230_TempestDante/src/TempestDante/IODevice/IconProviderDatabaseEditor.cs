/*
 * Read-only pair exposed as transparentIdentifier1 and paramDrivers, with member-wise equality and
 * hashing.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
  using PRIRORA.TempestDante.IODevice;
  internal sealed class IconProviderDatabaseEditor<T0, T1>
  {
    public IconProviderDatabaseEditor(T0 outputID, T1 firstLog)
    {
      this.outputID = outputID;
      this.firstLog = firstLog;
    }

    public T0 transparentIdentifier1
    {
      get { return this.outputID; }
    }

    public T1 paramDrivers
    {
      get { return this.firstLog; }
    }

    public override bool Equals(object value)
    {
      IconProviderDatabaseEditor<T0, T1> e = value as IconProviderDatabaseEditor<T0, T1>;
      // Only an instance of this exact closed type can match, and then only if both elements are
      // equal by their default comparers.
      return e != null && EqualityComparer<T0>.Default.Equals(this.outputID, e.outputID) && EqualityComparer<T1>.Default.Equals(this.firstLog, e.firstLog);
    }

    public override int GetHashCode()
    {
      // Uses the same comparers as Equals, so equal pairs always hash alike; a null element
      // contributes 0.
      return (unchecked(1580477706 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.outputID)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.firstLog);
    }

    public override string ToString()
    {
      // The ?. guards keep a null element from throwing, and string.Format prints the null result
      // as empty text; doubled braces become literal braces.
      return string.Format((IFormatProvider)null, "{{ <>h__TransparentIdentifier1 = {0}, paramDrivers = {1} }}", (object)this.outputID?.ToString(), (object)this.firstLog?.ToString());
    }
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 outputID;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 firstLog;
  }
}
