using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
/// <summary>
/// Immutable value pair that compares by both fields and hashes the same two, so it can be used as
/// a key.
/// </summary>
sealed class DatabaseInfo<TFirst, TSecond>
{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TFirst wrapperLength;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
private readonly TSecond wrapperAvailable;

[DebuggerHidden]
public DatabaseInfo(TFirst wrapperLength, TSecond wrapperAvailable)
{
	this.wrapperLength = wrapperLength;
	this.wrapperAvailable = wrapperAvailable;
}

public TFirst slave => this.wrapperLength;

public TSecond index => this.wrapperAvailable;

[DebuggerHidden]
public override bool Equals(Object value)
{
	DatabaseInfo<TFirst, TSecond> tuple = value as DatabaseInfo<TFirst, TSecond>;
	// Returns false on null or another type. Null fields compare equal to null through the default
	// comparer.
	return tuple != null
		   && EqualityComparer<TFirst>.Default.Equals(wrapperLength, tuple.wrapperLength)
		   && EqualityComparer<TSecond>.Default.Equals(wrapperAvailable, tuple.wrapperAvailable);
}

[DebuggerHidden]
public override Int32 GetHashCode()
{
	// The multiply-add chain makes the hash order-sensitive. Overflow wraps because the arithmetic
	// is unchecked.
	return ((unchecked(-718961387 * -1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(wrapperLength)) * -1521134295)
		   + EqualityComparer<TSecond>.Default.GetHashCode(wrapperAvailable);
}

[DebuggerHidden]
public override String ToString()
{
	// Null fields print as empty text. The doubled braces give literal braces.
	return String.Format(null, "{{ slave = {0}, index = {1} }}", this.wrapperLength?.ToString(), this.wrapperAvailable?.ToString());
}
}
}
