using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
/// <summary>
/// Immutable value pair. Equality and hash both cover both fields, so instances can be dictionary
/// keys or set members.
/// </summary>
sealed class PathProvider<TFirst, TSecond>
{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TFirst wrapperLength;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TSecond wrapperAvailable;

[DebuggerHidden]
public PathProvider(TFirst wrapperLength, TSecond wrapperAvailable)
{
	this.wrapperLength = wrapperLength;
	this.wrapperAvailable = wrapperAvailable;
}

public TFirst curMatrix => this.wrapperLength;

public TSecond curSnapshot => this.wrapperAvailable;

[DebuggerHidden]
public override bool Equals(Object value)
{
	PathProvider<TFirst, TSecond> tuple = value as PathProvider<TFirst, TSecond>;
	// A null or foreign-type argument gives false. The default comparers treat two null fields as
	// equal.
	return tuple != null
		   && EqualityComparer<TFirst>.Default.Equals(wrapperLength, tuple.wrapperLength)
		   && EqualityComparer<TSecond>.Default.Equals(wrapperAvailable, tuple.wrapperAvailable);
}

[DebuggerHidden]
public override Int32 GetHashCode()
{
	// Order-sensitive hash combine. The seed differs per class, but equality still also requires
	// the same type.
	return ((unchecked(1808120591 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(wrapperLength)) * -1521134295)
		   + EqualityComparer<TSecond>.Default.GetHashCode(wrapperAvailable);
}

[DebuggerHidden]
public override String ToString()
{
	// Null fields print as empty text rather than throwing. The doubled braces produce literal
	// braces.
	return String.Format(null, "{{ curMatrix = {0}, curSnapshot = {1} }}", this.wrapperLength?.ToString(), this.wrapperAvailable?.ToString());
}
}
}
