using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
/// <summary>
/// Immutable triple compared by value. Each of the three fields takes part in both equality and
/// hash, so instances can serve as keys.
/// </summary>
sealed class XmlFileManager<TFirst, TSecond, TThird>
{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TFirst wrapperLength;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TSecond wrapperAvailable;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TThird nextHandler;

[DebuggerHidden]
public XmlFileManager(TFirst wrapperLength, TSecond wrapperAvailable, TThird nextHandler)
{
	this.wrapperLength = wrapperLength;
	this.wrapperAvailable = wrapperAvailable;
	this.nextHandler = nextHandler;
}

public TFirst curRegular => this.wrapperLength;

public TSecond curPath => this.wrapperAvailable;

public TThird curInUse => this.nextHandler;

[DebuggerHidden]
public override bool Equals(Object value)
{
	XmlFileManager<TFirst, TSecond, TThird> tuple = value as XmlFileManager<TFirst, TSecond, TThird>;
	// Compares the first, second and third fields in turn, stopping at the first mismatch. Null or
	// another type returns false.
	return tuple != null
		   && EqualityComparer<TFirst>.Default.Equals(wrapperLength, tuple.wrapperLength)
		   && EqualityComparer<TSecond>.Default.Equals(wrapperAvailable, tuple.wrapperAvailable)
		   && EqualityComparer<TThird>.Default.Equals(nextHandler, tuple.nextHandler);
}

[DebuggerHidden]
public override Int32 GetHashCode()
{
	// After each field the running value is multiplied again before the next is added, so
	// reordering fields changes the hash. Overflow wraps.
	return (((unchecked(399922239 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(wrapperLength)) *
			 -1521134295) + EqualityComparer<TSecond>.Default.GetHashCode(wrapperAvailable)) * -1521134295
		   + EqualityComparer<TThird>.Default.GetHashCode(nextHandler);
}

[DebuggerHidden]
public override String ToString()
{
	// Prints all three fields, with a null field shown as empty text. The doubled braces produce
	// literal braces.
	return String.Format(null, "{{ curRegular = {0}, curPath = {1}, curInUse = {2} }}", this.wrapperLength?.ToString(), this.wrapperAvailable?.ToString(),
		this.nextHandler?.ToString());
}
}
}
