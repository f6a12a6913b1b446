using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
/// <summary>
/// Immutable value pair whose equality and hash cover both fields, so it can serve as a dictionary
/// or set key.
/// </summary>
sealed class PathTable<TFirst, TSecond>
{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TFirst wrapperLength;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TSecond wrapperAvailable;

[DebuggerHidden]
public PathTable(TFirst wrapperLength, TSecond wrapperAvailable)
{
	this.wrapperLength = wrapperLength;
	this.wrapperAvailable = wrapperAvailable;
}

public TFirst curTypeInfo => this.wrapperLength;

public TSecond curListIndex => this.wrapperAvailable;

[DebuggerHidden]
public override bool Equals(Object value)
{
	PathTable<TFirst, TSecond> tuple = value as PathTable<TFirst, TSecond>;
	// Null or another type yields false. The default comparers let fields be null.
	return tuple != null
		   && EqualityComparer<TFirst>.Default.Equals(wrapperLength, tuple.wrapperLength)
		   && EqualityComparer<TSecond>.Default.Equals(wrapperAvailable, tuple.wrapperAvailable);
}

[DebuggerHidden]
public override Int32 GetHashCode()
{
	// Order-sensitive multiply-add hash. Unchecked arithmetic wraps large values.
	return ((unchecked(-1596570994 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(wrapperLength)) * -1521134295)
		   + EqualityComparer<TSecond>.Default.GetHashCode(wrapperAvailable);
}

[DebuggerHidden]
public override String ToString()
{
	// Null fields print as empty text. The doubled braces are literal braces.
	return String.Format(null, "{{ curTypeInfo = {0}, curListIndex = {1} }}", this.wrapperLength?.ToString(), this.wrapperAvailable?.ToString());
}
}
}
