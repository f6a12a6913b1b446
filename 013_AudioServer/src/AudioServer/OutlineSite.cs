using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
/// <summary>
/// Immutable value pair. It is safe as a hash key because equality and hash use the same two
/// fields.
/// </summary>
sealed class OutlineSite<TFirst, TSecond>
{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TFirst wrapperLength;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TSecond wrapperAvailable;

[DebuggerHidden]
public OutlineSite(TFirst wrapperLength, TSecond wrapperAvailable)
{
	this.wrapperLength = wrapperLength;
	this.wrapperAvailable = wrapperAvailable;
}

public TFirst parameterControllers => this.wrapperLength;

public TSecond index => this.wrapperAvailable;

[DebuggerHidden]
public override bool Equals(Object value)
{
	OutlineSite<TFirst, TSecond> tuple = value as OutlineSite<TFirst, TSecond>;
	// Returns false for null or a different type. Null fields are compared safely through the
	// default comparer.
	return tuple != null
		   && EqualityComparer<TFirst>.Default.Equals(wrapperLength, tuple.wrapperLength)
		   && EqualityComparer<TSecond>.Default.Equals(wrapperAvailable, tuple.wrapperAvailable);
}

[DebuggerHidden]
public override Int32 GetHashCode()
{
	// Order-sensitive combine: the seed is times a constant, plus the first hash, times the
	// constant again, plus the second hash. It wraps on overflow.
	return ((unchecked(-96785590 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(wrapperLength)) * -1521134295)
		   + EqualityComparer<TSecond>.Default.GetHashCode(wrapperAvailable);
}

[DebuggerHidden]
public override String ToString()
{
	// Null fields print as empty text. The escaped braces print as literal braces.
	return String.Format(null, "{{ parameterControllers = {0}, index = {1} }}", this.wrapperLength?.ToString(), this.wrapperAvailable?.ToString());
}
}
}
