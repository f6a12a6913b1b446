using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
/// <summary>
/// Immutable pair compared by value. Equal pairs always give equal hash codes, so it can be used as
/// a key.
/// </summary>
sealed class StubFactory<TFirst, TSecond>
{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TFirst wrapperLength;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TSecond wrapperAvailable;

[DebuggerHidden]
public StubFactory(TFirst wrapperLength, TSecond wrapperAvailable)
{
	this.wrapperLength = wrapperLength;
	this.wrapperAvailable = wrapperAvailable;
}

public TFirst curPreviousOutputs => this.wrapperLength;

public TSecond matrixNum => this.wrapperAvailable;

[DebuggerHidden]
public override bool Equals(Object value)
{
	StubFactory<TFirst, TSecond> tuple = value as StubFactory<TFirst, TSecond>;
	// Returns false for null or any other type. Fields are compared with EqualityComparer.Default,
	// so null fields are allowed.
	return tuple != null
		   && EqualityComparer<TFirst>.Default.Equals(wrapperLength, tuple.wrapperLength)
		   && EqualityComparer<TSecond>.Default.Equals(wrapperAvailable, tuple.wrapperAvailable);
}

[DebuggerHidden]
public override Int32 GetHashCode()
{
	// Each step multiplies the running hash before adding the next field, so swapping the two
	// values changes the result. Overflow wraps and does not throw.
	return ((unchecked(814135468 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(wrapperLength)) * -1521134295)
		   + EqualityComparer<TSecond>.Default.GetHashCode(wrapperAvailable);
}

[DebuggerHidden]
public override String ToString()
{
	// A null field prints as an empty slot. The doubled braces are escapes that print literal
	// braces.
	return String.Format(null, "{{ curPreviousOutputs = {0}, matrixNum = {1} }}", this.wrapperLength?.ToString(), this.wrapperAvailable?.ToString());
}
}
}
