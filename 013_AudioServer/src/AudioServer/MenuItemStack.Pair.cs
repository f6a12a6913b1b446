using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
/// <summary>
/// Immutable pair that compares by value. It is sealed, so Equals needs no exact-type check, and
/// both fields feed Equals and GetHashCode, so instances can serve as dictionary keys.
/// </summary>
sealed class MenuItemStack<TFirst, TSecond>
{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TFirst wrapperLength;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TSecond wrapperAvailable;

[DebuggerHidden]
public MenuItemStack(TFirst wrapperLength, TSecond wrapperAvailable)
{
	this.wrapperLength = wrapperLength;
	this.wrapperAvailable = wrapperAvailable;
}

public TFirst MatrixChan => this.wrapperLength;

public TSecond DesiredDisplayNum => this.wrapperAvailable;

[DebuggerHidden]
public override bool Equals(Object value)
{
	MenuItemStack<TFirst, TSecond> tuple = value as MenuItemStack<TFirst, TSecond>;
	// A null or any other type is unequal. EqualityComparer.Default handles null fields, so two
	// pairs of nulls compare equal.
	return tuple != null
		   && EqualityComparer<TFirst>.Default.Equals(wrapperLength, tuple.wrapperLength)
		   && EqualityComparer<TSecond>.Default.Equals(wrapperAvailable, tuple.wrapperAvailable);
}

[DebuggerHidden]
public override Int32 GetHashCode()
{
	// Seed-and-multiply hash combine with unchecked wraparound. Field order matters, so (a, b) and
	// (b, a) usually hash differently.
	return ((unchecked(1582038501 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(wrapperLength)) * -1521134295)
		   + EqualityComparer<TSecond>.Default.GetHashCode(wrapperAvailable);
}

[DebuggerHidden]
public override String ToString()
{
	// The doubled braces print literal braces. A null field prints as empty text, so ToString
	// never throws.
	return String.Format(null, "{{ MatrixChan = {0}, DesiredDisplayNum = {1} }}", this.wrapperLength?.ToString(), this.wrapperAvailable?.ToString());
}
}
}
