/*
 * Immutable two-value record exposing transparentIdentifier2 and paramVersionActionHistory. Its
 * value-based Equals and GetHashCode agree, so instances behave as keys in hashed collections.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
  using PRIRORA.TempestDante.IODevice;
  internal sealed class PluginEventArgsDatabaseEditor<T0, T1>
  {
    public PluginEventArgsDatabaseEditor(T0 outputID, T1 firstLog)
    {
      this.outputID = outputID;
      this.firstLog = firstLog;
    }

    public T0 transparentIdentifier2
    {
      get { return this.outputID; }
    }

    public T1 paramVersionActionHistory
    {
      get { return this.firstLog; }
    }

    public override bool Equals(object value)
    {
      PluginEventArgsDatabaseEditor<T0, T1> e = value as PluginEventArgsDatabaseEditor<T0, T1>;
      // The as cast rejects null and other types; the elements are then checked in order, and the
      // second is compared only if the first matches.
      return e != null && EqualityComparer<T0>.Default.Equals(this.outputID, e.outputID) && EqualityComparer<T1>.Default.Equals(this.firstLog, e.firstLog);
    }

    public override int GetHashCode()
    {
      return (unchecked(-1413259768 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.outputID)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.firstLog);
    }

    public override string ToString()
    {
      // The ?. guards stop a null element from throwing; string.Format renders the null result as
      // empty text and the doubled braces as literal ones.
      return string.Format((IFormatProvider)null, "{{ <>h__TransparentIdentifier2 = {0}, paramVersionActionHistory = {1} }}", (object)this.outputID?.ToString(), (object)this.firstLog?.ToString());
    }
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 outputID;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 firstLog;
  }
}
